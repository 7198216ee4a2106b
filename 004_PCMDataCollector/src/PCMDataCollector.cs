using Newtonsoft.Json.Linq;
using PCM.Context.Entity;
using PCMDataCollector.Common.AppSetting;
using PCMDataCollector.Common.DataProcess;
using PCMDataCollector.Common.Enums;
using PCMDataCollector.Common.Models;
using PCMDataCollector.Common.PcmSampleDataRepository;
using PCMDataCollector.Common.TimeServices;
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace PCMDataCollector
{
    public interface IDateTimeProvider
    {
        DateTime Now { get; }
    }
   
   
    public interface IPcmSampleDataRepository
    {
        string clientID { get; set; }

        /// <summary>
        /// Sample keys are timestamps, so the result is a set of DateTime values and never holds
        /// duplicates.
        /// </summary>
        HashSet<DateTime> FindExistingRecords(IEnumerable<DateTime> primaryKeys);

        void UpdateExistingRecords(IEnumerable<DateTime> primaryKeys);

        void RecyclePcmSampleData(DateTime lastestDateTime);

        void BulkInsertPcmSampleData(IEnumerable<PcmSampleData> pcmSampleData);

        List<PCMDataClass> QueryTimeRangePcmSampleData(DateTime start_time, DateTime end_time);

        void SetLastQueryTime(DateTime lastTime);
        /// <summary>
        /// The return is nullable, so callers must handle the case where no last query time is
        /// available.
        /// </summary>
        DateTime? GetLastQueryTime();
    }
    
      
  
}
