/*
 * Gives the current local time, read anew from DateTime.Now on each access, behind
 * IDateTimeProvider.
 */
using System;

namespace PCMDataCollector.Common.TimeServices
{
    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime Now => DateTime.Now;
    }
}
