/*
 * Gathers the fixed strings of the collector manager. It holds compile-time constants for named
 * mutexes, WMI queries and namespace parts, {0} format strings and log texts. It also holds five
 * static readonly paths, which need Path.Combine or Path.DirectorySeparatorChar at run time. Many
 * texts start or end with a space or punctuation, so a value can sit between two of them.
 */
using System.IO;
using DateCollection.Common;

namespace DataCollectionManager
{
    /// <summary>
    /// Texts, names, queries and paths that CollectorManager uses.
    /// </summary>
    internal static class MessageResource
    {
        // Named mutexes: data store reads, and collector start/stop.
        internal const string dataStoreQueryMutexName = "IxvevoTelemetryDataStoreQuery";
        /// <summary>
        /// A named mutex is one kernel object for every process that opens the same name, so two
        /// clients starting or stopping at once wait on the same lock.
        /// </summary>
        internal const string startStopMutexName = "IxvevoTelemetryCollectorStartStop";
        /// <summary>
        /// Given to FileUtil as the clientID, it names the PCM start-status file
        /// PCM_DefaultClient.started in the data folder.
        /// </summary>
        internal const string DefaultClientID = "DefaultClient";

        // WMI: the battery device, its hardware ids and the id of a battery with EC power data.
        internal const string BatteryDeviceQuery = "SELECT * FROM Win32_PnPEntity WHERE PNPClass='Battery'";
        /// <summary>
        /// In Win32_PnPEntity this property is an array of strings, since a device can report
        /// several hardware ids.
        /// </summary>
        internal const string BatteryDeviceProperties = "HardwareID";
        /// <summary>
        /// A verbatim string, so the backslash is a literal character and not an escape.
        /// </summary>
        internal const string BatteryDeviceHardwareID_Azalea = @"ACPI\IXV0C0A";
        internal const string LocalServerName = ".";
        /// <summary>
        /// Formatted with LocalServerName, {0} becomes a dot and the path reads \\.\root\WMI, the
        /// WMI namespace of the local machine.
        /// </summary>
        internal const string LocalWMIBase = @"\\{0}\root\WMI";
        /// <summary>
        /// The authority prefix that WMI connection options take before a domain name for NTLM
        /// logon.
        /// </summary>
        internal const string RemoteSchema = "ntlmdomain:";
        /// <summary>
        /// A WQL event query that matches every BIOSDataStoreEvent instance the namespace raises.
        /// </summary>
        internal const string LocalWMIStoreEvent = "SELECT * FROM BIOSDataStoreEvent";
        internal const string carbonPrifix = "103C_5336AN";

        // Data files, and the modules that must come from this publisher.
        internal static readonly string supportedListFilePath = Path.Combine(FileUtil.DataFolder, "supportedCollector");
        internal static readonly string carbonSupportedIndictorFilePath = Path.Combine(FileUtil.DataFolder, "carbonSupport");
        /// <summary>
        /// Each name starts with the directory separator so it can be appended straight to a folder
        /// path that has no trailing separator: folder X gives X\DateCollection.Common.dll on
        /// Windows.
        /// </summary>
        internal static readonly string DependedDateCollectAssemblyVerify = Path.DirectorySeparatorChar + "DateCollection.Common.dll";
        internal static readonly string PCMAssemblyVerification = Path.DirectorySeparatorChar + "PCMDataCollector.dll";
        internal static readonly string WmiAssemblyVerification = Path.DirectorySeparatorChar + "Stubs.dll";

        /// <summary>
        /// These three take the collector or data type in the {0} slot of string.Format, e.g.
        /// Collector type PCM is not registered.
        /// </summary>
        internal const string unsupportedCollectorType = "Collector type {0} is not registered.";
        internal const string unsupportedDataType = "Data type {0} belongs to no collector.";
        internal const string unregisteredDataType = "No callback is registered for data type {0}.";

        internal const string LibraryVersion = "DataCollectionManager version ";
        internal const string AdminPermission = "Running with administrator permission.";
        internal const string NoAdminPermission = "Running without administrator permission.";
        internal const string NoAdminPermissionToCollect = "No administrator permission to start or stop collecting.";
        internal const string BatteryDeviceSupportECPM = "The battery device supports ECPM.";
        internal const string BatteryDeviceNotSupportECPM = "The battery device does not support ECPM.";

        /// <summary>
        /// Joined around a name: CollectorIsSupported + PCM + SuffixSupported reads The EC supports
        /// collector PCM.
        /// </summary>
        internal const string CollectorIsSupported = "The EC supports collector ";
        internal const string SuffixSupported = ".";
        internal const string NoCollectorIsSupported = "No collector is supported.";
        internal const string CPMSupportStatusCompletedNoSupported = "The EC reports its supported collectors as complete with none supported.";
        internal const string SupportedIndicatorFileExisting = "The supported collector list file exists; loading it.";
        internal const string DeviceDataProbablyNULLCarbonORCPM = "A battery device has no hardware id.";
        internal const string ExceptionMessageCarbonCPM = "Battery device query failed: ";
        internal const string ECPMVersionVerifySucceed = "A driver that supports ECPM sampling is present.";
        internal const string DriverDataProbablyNULLCarbonORCPM = "A driver entry has no instance name.";
        internal const string Error_VerifyECPMversion = "Driver query failed: ";
        internal const string ECPMDriverVersionTypeNotSupportFeature = "No driver that supports ECPM sampling was found.";

        /// <summary>
        /// NoCollectorMsg + PCM + NoCollectorSupport + PCM reads Cannot start collector PCM: the EC
        /// does not support PCM; NoCollectorToStopMsg pairs the same way.
        /// </summary>
        internal const string NoCollectorMsg = "Cannot start collector ";
        internal const string NoCollectorToStopMsg = "Cannot stop collector ";
        internal const string NoCollectorSupport = ": the EC does not support ";
        /// <summary>
        /// Prefix and suffix pairs that read Collector PCM has already started and Collector PCM
        /// has not started.
        /// </summary>
        internal const string CollectorStartedPrefix = "Collector ";
        internal const string CollectorHasStarted = " has already started.";
        internal const string CollectorStoppedPrefix = "Collector ";
        internal const string CollectorHasStopped = " has not started.";
        internal const string CollectorFailToStart = "Stopping the previous collection failed; collectors not started.";
        internal const string StopSampling = "Stop sampling of collector ";
        internal const string FileValidationFailed = "A module failed publisher verification; collecting not started.";
        internal const string FileValiationSucceed = "All modules passed publisher verification.";
        internal const string FailToGetMutex = "Failed to get the start/stop mutex.";
        internal const string StartCollectDataFinished = "Started collecting data.";
        internal const string StartCollectDataFailed = "Failed to start collecting data.";
        internal const string ReleaseMutexDone = "Released the start/stop mutex.";
        internal const string StartCollectOverallException = "Start collecting failed: ";
        internal const string StopCollectDataSucceed = "Stopped collecting data.";
        internal const string StopCollectDataFailed = "Failed to stop collecting data.";
        internal const string StopCollectOverallException = "Stop collecting failed: ";
        /// <summary>
        /// UpdateStartStatus + client id + UpdateStartStatusFileNotExisting fits the case where
        /// FileUtil.IsTheLastOneStatus is false, because another client still holds a start-status
        /// file for the collector.
        /// </summary>
        internal const string UpdateStartStatus = "Removed the start status of client ";
        internal const string UpdateStartStatusFileNotExisting = "; other clients still collect, so the EC keeps sampling.";

        internal const string WMIMethodInvokeFailed = "EC register write failed.";
        /// <summary>
        /// Joined as EC register write, the value written, EchoAfterECRetried, then the value read
        /// back.
        /// </summary>
        internal const string ECPortDataNotMatch = "EC register write ";
        internal const string EchoAfterECRetried = " read back as ";
        internal const string ECPortSuccessShootValue = "EC register written: ";
        internal const string WriteECPMRetried = "Retrying the EC configuration write.";
        internal const string ExecWmiMethodsSuccess = "EC configuration written.";
        internal const string ExecWmiMethodsFailed = "EC configuration write failed after all retries.";

        internal const string OfflineToStartECPM1Sampling = "On battery: checking the charge and scheduling data store reads.";
        internal const string OnlineToStopECPM1Sampling = "On AC power: no scheduled data store reads.";
        internal const string SystemWakeUp = "System resumed.";
        internal const string PowerStatusChanged = "Power status changed.";
        internal const string SystemSuspend = "System suspends.";
        /// <summary>
        /// For status Low and 12 percent, LowBattery + status + BatteryAndPercent + percent +
        /// BatteryRemainDone reads Low battery, charge status Low, 12% remaining: reading the data
        /// store.
        /// </summary>
        internal const string LowBattery = "Low battery, charge status ";
        internal const string BatteryAndPercent = ", ";
        internal const string BatteryRemainDone = "% remaining: reading the data store.";
        internal const string AliveNoticeTimerEvent = "Alive notice timer: reading the data store.";
        internal const string DataStoreReadFailed = "Reading the data store failed.";
        internal const string WMIMightLostEventHappens = "No data store event for a long time; reading the data store.";

        internal const string ExceptionDetail = " Detail: ";
        internal const string ExceptionEventWatcherClose = "Closing the data store event watcher failed: ";
        internal const string ExceptionEventWatcherStart = "Starting the data store event watcher failed: ";
        internal const string WmiEventArrived = "Data store event arrived.";
        internal const string ESFDataTrefRead = "The battery keeps its ECPM data itself; the data store is not read.";
        /// <summary>
        /// The status byte value goes between these two texts.
        /// </summary>
        internal const string ECStatusFailedToRead = "Data store status byte ";
        internal const string ECStatusByteIssue = " does not report data; retrying.";
        internal const string WmiMethodFailedToRead = "Data store read failed.";
        internal const string ExceptionWmiDataQuery = "Data store read failed: ";
        internal const string WmiDataQueryFailed = "No data read from the data store.";
        /// <summary>
        /// These three end in offset and a space, ready for the record's byte offset in the data
        /// store.
        /// </summary>
        internal const string CPMStateLength = "CPM state record at offset ";
        internal const string CPMStateHasReported = "CPM state reported at offset ";
        internal const string UnexpectedCPMStateReported = "Unexpected CPM state in a forced read at offset ";
        internal const string ErrorFailToReadMemoryStreamThenIgnored = "Parsing the data store failed, data ignored: ";
        internal const string ReadMemoryStreamDone = "Parsed the data store.";
        internal const string ErrorFailToGetMutex = "Failed to get the data store mutex.";
        internal const string InvokePCMInsertionCallback = "Stored the PCM samples; invoking the PCM callback.";
        internal const string CPMInsertionNotificationDone = "Data store records stored and reported.";
        internal const string BIOSQueryOverallException = "Reading the data store failed: ";
    }
}
