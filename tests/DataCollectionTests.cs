/*
 * End-to-end tests of CollectorManager against variants of the machine file in tests/machines. A
 * run goes through detecting the supported collectors from the EC or from a saved list file,
 * starting, receiving PCM samples in a registered callback, and stopping. Start state is tracked
 * both in EC register 13 and in a "PCM_<client>.started" file per client, so several managers with
 * different client IDs can share one machine. The data store mutex named here is the same one
 * TestMachine.Use waits on before it empties the data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using DataCollectionManager;
using DateCollection.Common;
using Xunit;

namespace Tests
{
    public class DataCollectionTests
    {
        /// <summary>
        /// GetSupportedCollectorTypes saves the detected list to this file.
        /// </summary>
        private static readonly string SupportedListFile = Path.Combine(FileUtil.DataFolder, "supportedCollector");
        /// <summary>
        /// The first sample time in the machine's data store, given in UTC; received sample times
        /// are compared in local time.
        /// </summary>
        private static readonly DateTime FirstSample = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc).ToLocalTime();

        private static int StartFlag()
        {
            // Register 13 reads 1 while any client is started and 0 once the last one has stopped.
            return (int)TestMachine.Read()["ec"]["registers"]["13"];
        }

        private static bool HoldsStartStatus(string clientID)
        {
            return File.Exists(Path.Combine(FileUtil.DataFolder, "PCM_" + clientID + ".started"));
        }

        /// <summary>
        /// The callback may run on another thread, so the list is filled before the event is set,
        /// and it is complete for the first delivery once Wait returns.
        /// </summary>
        private static List<PcmDataElement> CollectOnce(CollectorManager manager)
        {
            List<PcmDataElement> received = new List<PcmDataElement>();
            ManualResetEventSlim callbackRan = new ManualResetEventSlim();
            manager.RegisterCallback(CollectorType.PCM, elements =>
            {
                received.AddRange(elements.Cast<PcmDataElement>());
                callbackRan.Set();
            });

            // StartCollecting returns 1 when collection started, 0 when nothing could start and -1
            // on failure, as the other tests show.
            Assert.Equal(1, manager.StartCollecting());
            Assert.True(callbackRan.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(manager.StopCollecting());
            return received;
        }

        [Fact]
        public void WholeRunDetectsStartsDeliversTheDataStoreAndStops()
        {
            TestMachine.Use();
            CollectorManager manager = new CollectorManager("A");

            Assert.Equal(CollectorType.PCM, Assert.Single(manager.GetSupportedCollectorTypes()));
            Assert.True(File.Exists(SupportedListFile));

            List<PcmDataElement> received = CollectOnce(manager);

            Assert.Equal(new[] { FirstSample, FirstSample.AddMinutes(1), FirstSample.AddMinutes(2) }, received.Select(sample => sample.SampleTime));
            // The three samples are one minute apart; only the third has power state 1.
            Assert.Equal(new byte[] { 0, 0, 1 }, received.Select(sample => sample.PowerState));
            Assert.Equal(new ushort[] { 8500, 9200, 1200 }, received.Select(sample => sample.Power));
            Assert.Equal(0, StartFlag());
            // Register 12 must read 60 after the run.
            Assert.Equal(60, (int)TestMachine.Read()["ec"]["registers"]["12"]);
            // This log line shows the samples came through the data store event path.
            Assert.Contains("Data store event arrived.", File.ReadAllText(Logger.LogFilePath));
        }

        [Fact]
        public void EcMaskWithoutThePcmBitSupportsNoCollector()
        {
            // "no-pcm-bit" is merged over the shipped file; without the bit, nothing is supported
            // and StartCollecting returns 0.
            TestMachine.Use("no-pcm-bit");
            CollectorManager manager = new CollectorManager("A");

            Assert.Empty(manager.GetSupportedCollectorTypes());
            Assert.Equal(0, manager.StartCollecting());
        }

        [Fact]
        public void EcStatus255SavesAnEmptyList()
        {
            TestMachine.Use("status-255");
            CollectorManager manager = new CollectorManager("A");

            Assert.Empty(manager.GetSupportedCollectorTypes());
            // An EC status of 255 still saves the list, just an empty one, and register 10 reads
            // 255 afterwards.
            Assert.True(File.Exists(SupportedListFile));
            Assert.Equal(255, (int)TestMachine.Read()["ec"]["registers"]["10"]);
        }

        [Fact]
        public void SavedListTakesPriorityOverTheEc()
        {
            TestMachine.Use("no-pcm-bit");
            Directory.CreateDirectory(FileUtil.DataFolder);
            // The empty carbonSupport file is written next to the list; with both in place, the
            // saved list wins over an EC that lacks the bit.
            File.WriteAllText(Path.Combine(FileUtil.DataFolder, "carbonSupport"), string.Empty);
            using (FileStream file = File.Create(SupportedListFile))
            {
                new BinaryFormatter().Serialize(file, new List<CollectorType> { CollectorType.PCM });
            }

            Assert.Equal(CollectorType.PCM, Assert.Single(new CollectorManager("A").GetSupportedCollectorTypes()));
        }

        [Fact]
        public void SavedListOfAnotherTypeIsRefused()
        {
            TestMachine.Use();
            CollectorManager manager = new CollectorManager("A");
            string otherList = Path.Combine(FileUtil.DataFolder, "otherList");
            using (FileStream file = File.Create(otherList))
            {
                new BinaryFormatter().Serialize(file, new List<string> { "PCM" });
            }

            // A List<string> deserializes, but not as the List<CollectorType> the loader expects,
            // so it throws instead of returning a wrong list.
            Assert.Throws<SerializationException>(() => manager.LoadSupportedCollectorTypesFromFile(otherList));
        }

        [Fact]
        public void StartFailsWhenTheBatteryLostItsHardwareId()
        {
            TestMachine.Use("no-hardware-id");
            CollectorManager manager = new CollectorManager("A");

            Assert.Equal(CollectorType.PCM, Assert.Single(manager.GetSupportedCollectorTypes()));
            // The collector is still detected, but starting without the battery's hardware ID
            // fails with -1.
            Assert.Equal(-1, manager.StartCollecting());
        }

        [Fact]
        public void StartRefusesAMissingVerifiedModule()
        {
            TestMachine.Use();
            CollectorManager manager = new CollectorManager("A");
            string module = Path.Combine(TestMachine.BinFolder, "PCMDataCollector.dll");

            // With the module moved away, it fails verification and StartCollecting returns 0;
            // finally puts it back for the later tests.
            File.Move(module, module + ".moved");
            try
            {
                Assert.Equal(0, manager.StartCollecting());
            }
            finally
            {
                File.Move(module + ".moved", module);
            }
        }

        [Fact]
        public void OnlyTheLastStartedClientStopsTheEc()
        {
            TestMachine.Use();
            CountdownEvent reads = new CountdownEvent(2);
            CollectorManager first = new CollectorManager("A");
            // Only the first manager has a callback; the test waits for two deliveries to it
            // before stopping anything.
            first.RegisterCallback(CollectorType.PCM, elements => reads.Signal());
            Assert.Equal(1, first.StartCollecting());
            CollectorManager second = new CollectorManager("B");
            Assert.Equal(1, second.StartCollecting());
            Assert.True(reads.Wait(TimeSpan.FromSeconds(10)));

            Assert.True(first.StopCollecting());
            // B is still started, so stopping A removes only A's status file and leaves the EC
            // flag at 1.
            Assert.Equal(1, StartFlag());
            Assert.False(HoldsStartStatus("A"));
            Assert.True(HoldsStartStatus("B"));

            Assert.True(second.StopCollecting());
            Assert.Equal(0, StartFlag());
            Assert.False(HoldsStartStatus("B"));
        }

        [Fact]
        public void DataStoreReadReleasesItsMutexWhenTheCallbackThrows()
        {
            TestMachine.Use();
            CollectorManager manager = new CollectorManager("A");
            ManualResetEventSlim callbackRan = new ManualResetEventSlim();
            manager.RegisterCallback(CollectorType.PCM, elements =>
            {
                callbackRan.Set();
                // The callback throws after signalling, to show that the data store read still
                // releases its mutex.
                throw new InvalidOperationException();
            });

            Assert.Equal(1, manager.StartCollecting());
            Assert.True(callbackRan.Wait(TimeSpan.FromSeconds(10)));
            using (Mutex dataStoreQuery = new Mutex(false, "IxvevoTelemetryDataStoreQuery"))
            {
                // The mutex is named and so shared with the manager; taking it within five seconds
                // proves it was released.
                Assert.True(dataStoreQuery.WaitOne(TimeSpan.FromSeconds(5)));
                dataStoreQuery.ReleaseMutex();
            }
            Assert.True(manager.StopCollecting());
        }

        [Fact]
        public void ParsingSkipsShortAndFlagRecordsAndStopsAtTheEndMarker()
        {
            TestMachine.Use("data-store-records");

            List<PcmDataElement> received = CollectOnce(new CollectorManager("A"));

            // The record file holds short and flag records and an end marker, and only two real
            // samples come before that marker.
            Assert.Equal(new[] { FirstSample, FirstSample.AddMinutes(1) }, received.Select(sample => sample.SampleTime));
        }

        [Fact]
        public void OnLowBatteryStartReadsTheDataStoreAtOnce()
        {
            TestMachine.Use("on-battery");
            CollectorManager manager = new CollectorManager("A");
            int startThread = Thread.CurrentThread.ManagedThreadId;
            bool starting = true, readDuringStart = false;
            CountdownEvent reads = new CountdownEvent(2);
            manager.RegisterCallback(CollectorType.PCM, elements =>
            {
                // starting turns false only after StartCollecting returns, so this is true only if
                // a read ran on the starting thread inside that call.
                readDuringStart |= starting && Thread.CurrentThread.ManagedThreadId == startThread;
                reads.Signal();
            });

            Assert.Equal(1, manager.StartCollecting());
            starting = false;
            // The other read is the data store event's.
            Assert.True(reads.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(manager.StopCollecting());

            Assert.True(readDuringStart);
        }

        [Theory]
        [InlineData("PCMDataCollector.dll", true)]
        [InlineData("Newtonsoft.Json.dll", false)]
        [InlineData("machine.json", false)]
        [InlineData("Missing.dll", false)]
        public void OnlyThePublishersOwnAssembliesPassVerification(string file, bool verified)
        {
            // Only the collector module passes; a third-party DLL, a JSON file and a missing file
            // all fail.
            Assert.Equal(verified, SecurityUtil.VerifyExternalLib(new FileInfo(Path.Combine(TestMachine.BinFolder, file))));
        }
    }
}
