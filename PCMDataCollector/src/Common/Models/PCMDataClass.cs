using System;
using PCMDataCollector.Common.Enums;

namespace PCMDataCollector.Common.Models
{
    /// <summary>
    /// A stored PCM sample as a query returns it.
    /// </summary>
    public class PCMDataClass
    {
        public DateTime SampleTime { get; set; }

        public PowerState PowerState { get; set; }

        /// <summary>
        /// mW.
        /// </summary>
        public ushort Power { get; set; }
    }
}
