/*
 * Keeps one client's PCM samples and its last query time in one JSON file in the data folder.
 * Reads go through Load, which rebuilds the whole store from disk on each call. Writes go through
 * Change, which loads, edits and rewrites the whole file. Both hold one lock. Inserts do not check
 * keys, so callers that want unique sample times must filter first, for example with
 * FindExistingRecords.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DateCollection.Common;
using Newtonsoft.Json;
using PCM.Context.Entity;
using PCMDataCollector.Common.AppSetting;
using PCMDataCollector.Common.Models;

namespace PCMDataCollector
{
    /// <summary>
    /// The PCM samples of one client, in one JSON file in the data folder.
    /// </summary>
    public class PcmSampleDataRepository : IPcmSampleDataRepository
    {
        /// <summary>
        /// Static, so every instance shares it whatever its client ID; it orders file access within
        /// this process only.
        /// </summary>
        private static readonly object _fileLock = new object();

        public PcmSampleDataRepository(string clientID)
        {
            this.clientID = clientID;
        }

        public string clientID { get; set; }

        /// <summary>
        /// Example: client ID "A" gives DataFolder/PcmSampleData_A.json; a null ID gives
        /// PcmSampleData_.json.
        /// </summary>
        private string FilePath => Path.Combine(FileUtil.DataFolder, "PcmSampleData_" + clientID + ".json");

        public HashSet<DateTime> FindExistingRecords(IEnumerable<DateTime> primaryKeys)
        {
            // Example: stored {t1, t2} and input {t2, t3, t2} give {t2}; duplicate input keys
            // collapse into one.
            HashSet<DateTime> stored = new HashSet<DateTime>(Load().Samples.Select(sample => sample.SampleTime));
            return new HashSet<DateTime>(primaryKeys.Where(stored.Contains));
        }

        public void UpdateExistingRecords(IEnumerable<DateTime> primaryKeys)
        {
            // Copied into a set so the input is enumerated once, before the lock, and each lookup
            // is a hash test.
            HashSet<DateTime> keys = new HashSet<DateTime>(primaryKeys);
            Change(store =>
            {
                foreach (PcmSampleData sample in store.Samples.Where(sample => keys.Contains(sample.SampleTime)))
                {
                    // Keys that are not stored are ignored; the file is rewritten even when
                    // nothing matched.
                    sample.UpdateTime = DateTime.Now;
                }
            });
        }

        /// <summary>
        /// Removes the samples older than the retention before lastestDateTime.
        /// </summary>
        public void RecyclePcmSampleData(DateTime lastestDateTime)
        {
            // Example: with 7 retention days, the cut is lastestDateTime minus 7 days; a sample
            // exactly at the cut stays, since the test is strict.
            DateTime oldestKept = lastestDateTime.AddDays(-PcmSettings.RetentionDays);
            Change(store => store.Samples.RemoveAll(sample => sample.SampleTime < oldestKept));
        }

        public void BulkInsertPcmSampleData(IEnumerable<PcmSampleData> pcmSampleData)
        {
            // Enumerated before the lock; samples are appended as given, duplicates included.
            List<PcmSampleData> samples = pcmSampleData.ToList();
            Change(store => store.Samples.AddRange(samples));
        }

        public List<PCMDataClass> QueryTimeRangePcmSampleData(DateTime start_time, DateTime end_time)
        {
            // Both ends are inclusive and the result is sorted by time, so MinValue to MaxValue
            // returns every sample.
            return Load().Samples
                .Where(sample => sample.SampleTime >= start_time && sample.SampleTime <= end_time)
                .OrderBy(sample => sample.SampleTime)
                .Select(sample => new PCMDataClass { SampleTime = sample.SampleTime, PowerState = sample.PowerState, Power = sample.Power })
                .ToList();
        }

        public void SetLastQueryTime(DateTime lastTime)
        {
            Change(store => store.LastQueryTime = lastTime);
        }

        public DateTime? GetLastQueryTime()
        {
            // Null until SetLastQueryTime has been written to this client's file.
            return Load().LastQueryTime;
        }

        private SampleStore Load()
        {
            lock (_fileLock)
            {
                // A missing file counts as an empty store; reading under the lock avoids seeing a
                // file that another thread's Change is half-way through writing.
                return File.Exists(FilePath) ? JsonConvert.DeserializeObject<SampleStore>(File.ReadAllText(FilePath)) : new SampleStore();
            }
        }

        private void Change(Action<SampleStore> change)
        {
            lock (_fileLock)
            {
                // Load takes the same lock again, which C# allows on the same thread; the read,
                // edit and write stay one step, so two concurrent changes cannot overwrite each
                // other.
                SampleStore store = Load();
                change(store);
                // The folder may not exist before the first write.
                Directory.CreateDirectory(FileUtil.DataFolder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(store, Formatting.Indented));
            }
        }

        /// <summary>
        /// The shape of the JSON file: the last query time plus the samples.
        /// </summary>
        private class SampleStore
        {
            public DateTime? LastQueryTime { get; set; }

            public List<PcmSampleData> Samples { get; set; } = new List<PcmSampleData>();
        }
    }
}
