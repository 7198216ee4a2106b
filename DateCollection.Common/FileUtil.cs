using System;
using System.IO;
using System.Linq;

namespace DateCollection.Common
{
    /// <summary>
    /// The data folder and the per-client start-status files kept in it: a client that started a
    /// collector holds a status file until it stops.
    /// </summary>
    public static class FileUtil
    {
        public static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVEVO", "TelemetryDataCollector");

        private const string StartStatusExtension = ".started";

        public static void AddStartStatus(string clientID, CollectorType collectorType)
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(StartStatusFile(clientID, collectorType), DateTime.Now.ToString("o"));
        }

        public static void RemoveStartStatus(string clientID, CollectorType collectorType)
        {
            File.Delete(StartStatusFile(clientID, collectorType));
        }

        /// <summary>
        /// True when no other client holds a start status for the collector.
        /// </summary>
        public static bool IsTheLastOneStatus(string clientID, CollectorType collectorType)
        {
            if (!Directory.Exists(DataFolder))
            {
                return true;
            }

            string ownFile = StartStatusFile(clientID, collectorType);
            return Directory.GetFiles(DataFolder, collectorType + "_*" + StartStatusExtension).All(file => file == ownFile);
        }

        private static string StartStatusFile(string clientID, CollectorType collectorType)
        {
            return Path.Combine(DataFolder, collectorType + "_" + clientID + StartStatusExtension);
        }
    }
}
