/*
 * Tests for PcmDataCollector and PcmSampleDataRepository on the store of client "A", each on a
 * fresh machine and data folder from TestMachine.Use. They check that inserting skips sample times
 * already present, that recycling keeps samples inside the retention period, that time-range
 * queries include both bounds, and that the last query time survives into a new repository
 * instance. StoredTimes reads the whole range back so each test can compare the full store
 * contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DateCollection.Common;
using PCM.Context.Entity;
using PCMDataCollector;
using PCMDataCollector.Common.Enums;
using Xunit;

namespace Tests
{
    public class PcmCollectorTests
    {
        private static readonly DateTime Noon = new DateTime(2026, 12, 1, 12, 0, 0);

        private static PcmDataElement Sample(DateTime time)
        {
            // Only the time varies, so duplicates can be told apart by SampleTime alone.
            return new PcmDataElement { SampleTime = time, PowerState = 0, Power = 5000 };
        }

        private static List<DateTime> StoredTimes(PcmSampleDataRepository repository)
        {
            return repository.QueryTimeRangePcmSampleData(DateTime.MinValue, DateTime.MaxValue).Select(sample => sample.SampleTime).ToList();
        }

        [Fact]
        public void RepeatedSampleTimeIsUpdatedNotStoredTwice()
        {
            TestMachine.Use();
            PcmSampleDataRepository repository = new PcmSampleDataRepository("A");
            PcmDataCollector collector = new PcmDataCollector(repository);

            collector.InsertDataSync(new List<PcmDataElement> { Sample(Noon), Sample(Noon.AddMinutes(1)) });
            // Minute 1 is already stored and minute 2 appears twice in this batch.
            List<IDataElement> added = collector.InsertDataSync(new List<PcmDataElement> { Sample(Noon.AddMinutes(1)), Sample(Noon.AddMinutes(2)), Sample(Noon.AddMinutes(2)) });

            // Only samples that are new to the store are returned: minute 1 is updated in place
            // and minute 2 is returned once.
            Assert.Equal(new[] { Noon.AddMinutes(2) }, added.Cast<PcmDataElement>().Select(sample => sample.SampleTime));
            Assert.Equal(new[] { Noon, Noon.AddMinutes(1), Noon.AddMinutes(2) }, StoredTimes(repository));
        }

        [Fact]
        public void RecyclingDropsOnlySamplesOlderThanTheRetention()
        {
            TestMachine.Use();
            PcmSampleDataRepository repository = new PcmSampleDataRepository("A");
            repository.BulkInsertPcmSampleData(new[] { Noon.AddDays(-31), Noon.AddDays(-30), Noon }
                .Select(time => new PcmSampleData { SampleTime = time, PowerState = PowerState.Active, Power = 1 }));

            // With Noon as now, the sample 31 days old is dropped and the one exactly 30 days old
            // is kept.
            repository.RecyclePcmSampleData(Noon);

            Assert.Equal(new[] { Noon.AddDays(-30), Noon }, StoredTimes(repository));
        }

        [Fact]
        public void TimeRangeQueryReturnsJustTheSamplesInside()
        {
            TestMachine.Use();
            PcmSampleDataRepository repository = new PcmSampleDataRepository("A");
            repository.BulkInsertPcmSampleData(Enumerable.Range(0, 5)
                .Select(minute => new PcmSampleData { SampleTime = Noon.AddMinutes(minute), PowerState = PowerState.Suspended, Power = (ushort)minute }));

            var inside = repository.QueryTimeRangePcmSampleData(Noon.AddMinutes(1), Noon.AddMinutes(3));

            // Both bounds are inclusive, so minutes 1 and 3 come back along with minute 2.
            Assert.Equal(new ushort[] { 1, 2, 3 }, inside.Select(sample => sample.Power));
            Assert.All(inside, sample => Assert.Equal(PowerState.Suspended, sample.PowerState));
        }

        [Fact]
        public void LastQueryTimeIsNullUntilSet()
        {
            TestMachine.Use();
            PcmSampleDataRepository repository = new PcmSampleDataRepository("A");

            Assert.Null(repository.GetLastQueryTime());
            repository.SetLastQueryTime(Noon);
            // A new repository for the same client reads the stored time, so the value outlives
            // the instance that set it.
            Assert.Equal(Noon, new PcmSampleDataRepository("A").GetLastQueryTime());
        }
    }
}
