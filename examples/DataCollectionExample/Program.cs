/*
 * Builds a CollectorManager for the client ID given as the first argument, or "ExampleClient"
 * without one, and prints its supported collector types. A PCM callback prints each delivered
 * sample and sets an event. After StartCollecting, the code waits up to five seconds for that
 * event, then calls StopCollecting. Last, it reads the same client's JSON store straight through
 * PcmSampleDataRepository.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DataCollectionManager;
using DateCollection.Common;
using PCMDataCollector;
using PCMDataCollector.Common.Enums;
using PCMDataCollector.Common.Models;

namespace DataCollectionExample
{
    /// <summary>
    /// Does what a telemetry client of CollectorManager does: detect, register a PCM callback,
    /// start, wait for data, stop, and list what was stored for the client.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string clientID = args.Length > 0 ? args[0] : "ExampleClient";
            ManualResetEvent callbackRan = new ManualResetEvent(false);

            CollectorManager manager = new CollectorManager(clientID);
            Console.WriteLine("Supported collectors: " + string.Join(", ", manager.GetSupportedCollectorTypes()));

            manager.RegisterCallback(CollectorType.PCM, elements =>
            {
                foreach (PcmDataElement sample in elements)
                {
                    Console.WriteLine("Callback sample: " + sample.SampleTime + ", " + (PowerState)sample.PowerState + ", " + sample.Power + " mW");
                }
                callbackRan.Set();
            });

            Console.WriteLine("StartCollecting: " + manager.StartCollecting());
            // The wait result is ignored, so StopCollecting runs after five seconds even if no
            // callback came.
            callbackRan.WaitOne(TimeSpan.FromSeconds(5));
            Console.WriteLine("StopCollecting: " + manager.StopCollecting());

            // The full DateTime range with inclusive ends returns every stored sample for this
            // client, sorted by time.
            foreach (PCMDataClass sample in new PcmSampleDataRepository(clientID).QueryTimeRangePcmSampleData(DateTime.MinValue, DateTime.MaxValue))
            {
                Console.WriteLine("Stored sample: " + sample.SampleTime + ", " + sample.PowerState + ", " + sample.Power + " mW");
            }
        }
    }
}
