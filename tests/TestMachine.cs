using System;
using System.IO;
using System.Threading;
using DateCollection.Common;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Points the stand-ins at a fresh copy of the shipped machine file, with the changes of a
    /// file in tests/machines merged over it, and empties the data folder.
    /// </summary>
    internal static class TestMachine
    {
        internal static readonly string BinFolder = Path.GetDirectoryName(typeof(TestMachine).Assembly.Location);

        internal static string Use(string changes = null, Action<JObject> change = null)
        {
            JObject machine = JObject.Parse(File.ReadAllText(Path.Combine(BinFolder, "machine.json")));
            if (changes != null)
            {
                machine.Merge(JObject.Parse(File.ReadAllText(Path.Combine(BinFolder, "machines", changes + ".json"))),
                    new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            }
            change?.Invoke(machine);

            string path = Path.Combine(Path.GetTempPath(), "stub-machine-" + Guid.NewGuid() + ".json");
            File.WriteAllText(path, machine.ToString());
            Environment.SetEnvironmentVariable("STUB_MACHINE", path);

            // A data store read of an earlier test may still be writing to the data folder; it
            // holds CollectorManager's data store mutex until it is done.
            using (Mutex dataStoreQuery = new Mutex(false, "IxvevoTelemetryDataStoreQuery"))
            {
                bool owned = dataStoreQuery.WaitOne(TimeSpan.FromSeconds(10));
                if (Directory.Exists(FileUtil.DataFolder))
                {
                    Directory.Delete(FileUtil.DataFolder, true);
                }
                if (owned)
                {
                    dataStoreQuery.ReleaseMutex();
                }
            }
            return path;
        }

        internal static JObject Read()
        {
            return JObject.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("STUB_MACHINE")));
        }
    }
}
