using System;
using PCMDataCollector.Common.Enums;

namespace PCM.Context.Entity
{
    /// <summary>
    /// One stored PCM sample; SampleTime is its key.
    /// </summary>
    public class PcmSampleData
    {
        public DateTime SampleTime { get; set; }

        public PowerState PowerState { get; set; }

        /// <summary>
        /// mW.
        /// </summary>
        public ushort Power { get; set; }

        /// <summary>
        /// When the data store last delivered this sample again; null until it does.
        /// </summary>
        public DateTime? UpdateTime { get; set; }
    }
}
