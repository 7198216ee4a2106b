/*
 * Drives the embedded controller's PCM power sampling and turns data-store records into stored
 * power samples for one client. Start and stop go through the assigned EC write delegate, and
 * isStarted and the client's start status change only after a successful write. ParseBinaryData
 * decodes sample bodies into elements. InsertDataSync then deduplicates those elements by sample
 * time against the repository, inserts the new ones, recycles old data relative to the newest
 * sample and records the query time.
 */
using Newtonsoft.Json.Linq;
using PCM.Context.Entity;
using PCMDataCollector.Common.AppSetting;
using PCMDataCollector.Common.DataProcess;
using PCMDataCollector.Common.Enums;
using PCMDataCollector.Common.Models;
using PCMDataCollector.Common.TimeServices;
using System;
using System.Collections.Generic;
using System.Linq;
using DateCollection.Common;
using System.Runtime.Remoting.Messaging;

namespace PCMDataCollector
{
    /// <summary>
    /// Source of the current time; the collector stamps the last query time from it.
    /// </summary>
    public interface IDateTimeProvider
    {
        DateTime Now { get; }
    }
   
   
    /// <summary>
    /// Storage of one client's PCM samples, keyed by sample time; clientID also names the client in
    /// the start status records.
    /// </summary>
    public interface IPcmSampleDataRepository
    {
        string clientID { get; set; }

        HashSet<DateTime> FindExistingRecords(IEnumerable<DateTime> primaryKeys);

        void UpdateExistingRecords(IEnumerable<DateTime> primaryKeys);

        void RecyclePcmSampleData(DateTime lastestDateTime);

        void BulkInsertPcmSampleData(IEnumerable<PcmSampleData> pcmSampleData);

        List<PCMDataClass> QueryTimeRangePcmSampleData(DateTime start_time, DateTime end_time);

        void SetLastQueryTime(DateTime lastTime);
        DateTime? GetLastQueryTime();
    }

    /// <summary>
    /// One EC register write of the collector's configuration.
    /// </summary>
    public class ECPM1Config
    {
        public uint offset;
        public uint value;

        public ECPM1Config(uint offset, uint value)
        {
            this.offset = offset;
            this.value = value;
        }
    }

    /// <summary>
    /// The PCM collector: starts and stops EC power sampling, decodes the data store's PCM
    /// records and stores the samples of one client.
    /// </summary>
    public class PcmDataCollector : IDataCollector
    {
        // EC registers of the PCM sampler: the sampling period in seconds and the start flag.
        private const uint ECSamplingRateOffset = 0x0C;
        private const uint ECStartFlagOffset = 0x0D;
        private const uint ECStart = 1;
        private const uint ECStop = 0;

        private readonly IPcmSampleDataRepository _repository;
        /// <summary>
        /// Defaults to DateTimeProvider and cannot be replaced, since the constructor takes no
        /// clock.
        /// </summary>
        private readonly IDateTimeProvider _dateTimeProvider = new DateTimeProvider();
        /// <summary>
        /// Serializes InsertDataSync so that the check for existing times and the insert of new
        /// ones do not interleave across calls.
        /// </summary>
        private readonly object _insertLock = new object();

        /// <summary>
        /// Written to the sampling-rate register on each start, so a change takes effect only at
        /// the next start.
        /// </summary>
        public uint ecSamplingRate = PcmSettings.SamplingRate;

        /// <summary>
        /// Writes EC configuration; the owner of the EC connection assigns it.
        /// </summary>
        public Func<List<ECPM1Config>, bool> ExecuteECPM1WriteWMI;

        public PcmDataCollector(IPcmSampleDataRepository repository)
        {
            _repository = repository;
        }

        public bool isStarted { get; private set; }

        /// <summary>
        /// ExecuteECPM1WriteWMI must be assigned first. The rate goes in the same list ahead of the
        /// start flag; on a failed write, isStarted and the status record stay as they were.
        /// </summary>
        public bool ExecuteECStartOperation()
        {
            List<ECPM1Config> startConfig = new List<ECPM1Config>
            {
                new ECPM1Config(ECSamplingRateOffset, ecSamplingRate),
                new ECPM1Config(ECStartFlagOffset, ECStart)
            };
            if (!ExecuteECPM1WriteWMI(startConfig))
            {
                return false;
            }

            isStarted = true;
            FileUtil.AddStartStatus(_repository.clientID, CollectorType.PCM);
            return true;
        }

        public bool ExecuteECStopOperation()
        {
            // Only the start flag is cleared; the sampling-rate register keeps its last written
            // value.
            if (!ExecuteECPM1WriteWMI(new List<ECPM1Config> { new ECPM1Config(ECStartFlagOffset, ECStop) }))
            {
                return false;
            }

            isStarted = false;
            FileUtil.RemoveStartStatus(_repository.clientID, CollectorType.PCM);
            return true;
        }

        /// <summary>
        /// A PCMSAMPLE body becomes one element; a CPMSTATUS body is only logged.
        /// </summary>
        public bool ParseBinaryData(byte[] data, int dataLength, DataType dataType, ref List<IDataElement> dataElements)
        {
            // Every other data type is treated as a sample body.
            if (dataType == DataType.CPMSTATUS)
            {
                Logger.Instance.WriteLog(ErrorLevel.INFORMATION, "CPM status record: " + BitConverter.ToString(data, 0, dataLength));
                return true;
            }

            PcmDataElement element = PcmSampleDecoder.Decode(data, dataLength);
            // A null decode result is reported as a failure and adds nothing to dataElements.
            if (element == null)
            {
                Logger.Instance.WriteLog(ErrorLevel.WARNING, "PCM sample record of " + dataLength + " bytes is shorter than " + PcmSampleDecoder.SampleLength + " bytes, ignored");
                return false;
            }

            dataElements.Add(element);
            return true;
        }

        /// <summary>
        /// Samples already stored are updated, the others inserted once; samples older than the
        /// retention before the newest one are recycled. Returns the newly stored samples.
        /// </summary>
        public List<IDataElement> InsertDataSync(List<PcmDataElement> pcmDataElements)
        {
            lock (_insertLock)
            {
                // Example: input times t1, t1, t2 with t2 already stored gives existing {t2}; t2
                // is updated, and only the first t1 is inserted and returned.
                HashSet<DateTime> existing = _repository.FindExistingRecords(pcmDataElements.Select(element => element.SampleTime));
                _repository.UpdateExistingRecords(existing);

                // GroupBy keeps the first element of each time repeated within the batch, so each
                // new time is inserted once.
                List<PcmDataElement> newElements = pcmDataElements
                    .Where(element => !existing.Contains(element.SampleTime))
                    .GroupBy(element => element.SampleTime)
                    .Select(group => group.First())
                    .ToList();
                _repository.BulkInsertPcmSampleData(newElements.Select(element => new PcmSampleData
                {
                    SampleTime = element.SampleTime,
                    PowerState = (PowerState)element.PowerState,
                    Power = element.Power
                }));

                // Max throws on an empty sequence, so recycling is skipped for an empty batch; the
                // last query time is still set.
                if (pcmDataElements.Count > 0)
                {
                    _repository.RecyclePcmSampleData(pcmDataElements.Max(element => element.SampleTime));
                }
                _repository.SetLastQueryTime(_dateTimeProvider.Now);

                return newElements.Cast<IDataElement>().ToList();
            }
        }
    }
    
      
  
}
