/*
 * Decides which collectors this machine supports from a cached list file, a battery hardware ID, a
 * driver instance name or an EC query over WMI, registers the PCM collector, and starts or stops
 * EC sampling under a system-wide mutex. While collecting, a WMI event watcher, power-mode events
 * and three timers all lead to the same read: dataQueryForBios fetches a block from the data store
 * over WMI, parseDataQuery splits it into type-length-value records, and the PCM collector parses,
 * inserts and reports the samples through BulkDataVisitor. The supported-type list, the timers and
 * the watcher are instance state shared by these paths. StartCollecting attaches the event sources
 * only after the EC has started, and StopCollecting detaches them before it stops the EC.
 */
using Microsoft.Win32;
using PCMDataCollector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Security.Principal;
using DateCollection.Common;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace DataCollectionManager
{
    public class CollectorManager : ICollectorManager, IDisposable
    {
        /// <summary>
        /// Filled by DetectSupportedCollectorType from the list file or the EC; StartCollecting and
        /// StopCollecting require every CollectorType value to be in it, and
        /// GetSupportedCollectorTypes re-runs detection while it is empty.
        /// </summary>
        private List<CollectorType> _supportedCollectorTypes;
        // WMI interface
        private WmiInterface _wmiInterface;

        /// <summary>
        /// Attempt count shared by the EC write-and-verify loop and the data-store read loop.
        /// </summary>
        private uint _retryCounter = 7;
        private ManagementEventWatcher _wmiEventWatcher;
        private ManagementScope _wmiEventScope;
        /// <summary>
        /// ECPM Scheduled timer
        /// </summary>
        private System.Timers.Timer _ecpmScheduleTimer;
        /// <summary>
        /// Fires when no WMI data-store event has restarted it for 305 sampling periods; it is
        /// built in ConnectEventHandlersforBatteryEvent.
        /// </summary>
        private System.Timers.Timer _ecpmWmiMightLostTimer;
        /// <summary>
        /// Runs AliveTimerEvent once, 90 seconds after a start. The handler stops it but keeps the
        /// object, so later starts don't re-arm it until stopAliveNoticeTimer clears the field.
        /// </summary>
        private System.Timers.Timer _ecpmWmiNoticeTimer;

        /// <summary>
        /// Seconds between EC samples. The constructor copies it from the PCM collector, and
        /// ConnectEventHandlersforBatteryEvent scales it into the might-lost timer interval.
        /// </summary>
        public uint _wmiNoticeMightLostSamplingRate = 60;  //unit second

        /// <summary>
        /// ECPM Scheduled timer interval unit :second
        /// </summary>
        const int RETRY_TIMER = 900;
        /// <summary>
        /// Seconds before the single alive-notice read after a start.
        /// </summary>
        const int ALIVE_NOTICE_INTERVAL = 90;

        /// <summary>
        /// Named mutexes are system-wide, so these serialize data-store reads and start/stop across
        /// all processes that use the same names; the two are separate, so a read never waits on a
        /// start or stop.
        /// </summary>
        string dataStoreQueryMutexName = MessageResource.dataStoreQueryMutexName;
        string startStopMutexName = MessageResource.startStopMutexName;
        string _clientID = MessageResource.DefaultClientID;
        private bool _IsBatterySupportECPM;
        private bool _IsAdmin;

        const string supportedCollectorIndicatorFilePath = @"C:\ProgramData\IXVEVO\TelemetryDataCollector\supportedCollector";
        const string carbonSupportedIndictorFilePath = @"C:\ProgramData\IXVEVO\TelemetryDataCollector\carbonSupport";
        const string carbonPrifix = @"103C_5336AN";

        /// <summary>
        /// Order matters: the client ID reaches the logger before anything is logged, the role
        /// check runs before detection, and the PCM collector is registered only after the
        /// supported list is known. When PCM isn't supported, DataCollectorFactory.GetCollector
        /// throws ArgumentException for it.
        /// </summary>
        public CollectorManager(string clientID)
        {
            _clientID = clientID;
            Logger.Instance.SetClientID(clientID);
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.LibraryVersion + currentAssembly.GetName().Version.ToString());
            //get all supported collector
            _supportedCollectorTypes = new List<CollectorType>();

            _wmiInterface = new WmiInterface();

            // The admin role is checked once here; StartCollecting and StopCollecting reuse the
            // cached result.
            using (WindowsIdentity wid = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal wp = new WindowsPrincipal(wid);
                _IsAdmin = wp.IsInRole(WindowsBuiltInRole.Administrator);
            }

            // Non-admin callers on an ECPM-capable battery stop here with no detection and no
            // collector registered; StartCollecting and StopCollecting refuse with the same test.
            if (!_IsAdmin && _IsBatterySupportECPM)
            {
                return;
            }

            DetectSupportedCollectorType();
            

            if (_supportedCollectorTypes.Contains(CollectorType.PCM))
            {
                PcmDataCollector pcmDataCollectorInstance = new PcmDataCollector(new PcmSampleDataRepository(clientID));
                // The collector calls back into QueryWmiMethodsToECValueSharedMemory to write and
                // verify its EC configuration.
                pcmDataCollectorInstance.ExecuteECPM1WriteWMI = this.QueryWmiMethodsToECValueSharedMemory;
                // Replaces the 60-second default before any timer is built from it.
                this._wmiNoticeMightLostSamplingRate = pcmDataCollectorInstance.ecSamplingRate;
                DataCollectorFactory.RegisterCollector(CollectorType.PCM, pcmDataCollectorInstance);
            }

            Logger.Instance.WriteLog(ErrorLevel.INFORMATION, _IsBatterySupportECPM ? MessageResource.BatteryDeviceSupportECPM : MessageResource.BatteryDeviceNotSupportECPM);
            Logger.Instance.WriteLog(ErrorLevel.INFORMATION, _IsAdmin ? MessageResource.AdminPermission : MessageResource.NoAdminPermission);
        }

        public void Dispose()
        {
            // Dispose only stops collection, so the early returns of StopCollecting (missing
            // rights, unsupported type) apply here too.
            StopCollecting();
        }


        /// <summary>
        /// FileMode.Create truncates any existing file, so the file holds exactly the last saved
        /// list. An empty list is also written, to record that detection found nothing.
        /// </summary>
        public void SaveSupportedCollectorTypesToFile(string filePath)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                binaryFormatter.Serialize(fileStream, _supportedCollectorTypes);
            }
        }


        public void LoadSupportedCollectorTypesFromFile(string filePath)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            // The binder below limits which types the stream may name. Any other type makes
            // Deserialize throw SerializationException, which is not caught by
            // DetectSupportedCollectorType or the constructor.
            binaryFormatter.Binder = new SupportedCollectorTypesBinder();
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Replaces the in-memory list rather than appending to it.
                _supportedCollectorTypes = (List<CollectorType>)binaryFormatter.Deserialize(fileStream);
            }
        }

        /// <summary>
        /// Only allows the supported collector list to be read back from file
        /// </summary>
        private sealed class SupportedCollectorTypesBinder : SerializationBinder
        {
            /// <summary>
            /// assemblyName is ignored, so the stream's types resolve to the CollectorType loaded
            /// here whatever assembly version wrote them.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(CollectorType).FullName)
                {
                    return typeof(CollectorType);
                }

                // A serialized List<CollectorType> names its element inside double brackets as the
                // element's full type name followed by a comma and assembly details; matching the
                // prefix up to that comma accepts any assembly qualifier.
                if (typeName.StartsWith("System.Collections.Generic.List`1[[" + typeof(CollectorType).FullName + ",", StringComparison.Ordinal))
                {
                    return typeof(List<CollectorType>);
                }

                throw new SerializationException(typeName);
            }
        }

        /// <summary>
        /// Writes a request into the EC with the same write call
        /// QueryWmiMethodsToECValueSharedMemory uses, then reads a status byte back. Only status 7
        /// or 255 ends with the list being saved, so any other status leaves no file and the next
        /// detection queries the EC again.
        /// </summary>
        private void ReadSupportedCollectorByWmi()
        {
            // Query supported collectors from
            byte[] valueInArray = new byte[130];
            valueInArray[0] = Convert.ToByte(10);
            valueInArray[1] = 1;
            valueInArray[2] = Convert.ToByte(7);

            byte[] tmpBufferOut;
            // The result of this write is not checked; the read-back below decides the outcome.
            _wmiInterface.ExecuteWmiMethod(2u, 69u, 130u, SizeOut.SizeOutNone, valueInArray, out tmpBufferOut);

            // Read supported collectors from ec back
            byte[] valueInArray2 = new byte[2];
            valueInArray2[0] = Convert.ToByte(10);
            valueInArray2[1] = 1;
            byte[] valueOutArray;
            if (_wmiInterface.ExecuteWmiMethod(1u, 69u, 2u, SizeOut.SizeOutBufferSize128, valueInArray2, out valueOutArray))
            {

                int cpmStatus = System.Convert.ToInt32(valueOutArray[0]);
                // Only this status goes on to read the byte that holds the support bits.
                if (cpmStatus == 7)
                {
                    //load supported collectors
                    valueInArray2[0] = Convert.ToByte(11);
                    valueInArray2[1] = 1;

                    byte[] tmpValueOutArray;
                    if (_wmiInterface.ExecuteWmiMethod(1u, 69u, 2u, SizeOut.SizeOutBufferSize128, valueInArray2, out tmpValueOutArray))
                    {

                        // BitArray numbers bits from the least significant, so tmps[i] is bit i of
                        // the returned byte; for example 0x05 marks the CollectorType values 0 and
                        // 2 as supported.
                        BitArray arr = new BitArray(new byte[] { tmpValueOutArray[0] });
                        bool[] tmps = new bool[8]; // lastest collector type bit: 1, second collector: 2, 3rd collector 4
                        arr.CopyTo(tmps, 0);

                        // update supported collectors
                        foreach (CollectorType myCode in Enum.GetValues(typeof(CollectorType)))
                        {
                            // The enum value is used as the bit index, so every CollectorType
                            // value must lie in 0 to 7 or this lookup throws
                            // IndexOutOfRangeException.
                            if (tmps[(int)myCode])
                            {
                                _supportedCollectorTypes.Add(myCode);
                                Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.CollectorIsSupported + Enum.GetName(typeof(CollectorType), myCode) + MessageResource.SuffixSupported);
                            }
                        }

                        // Saving here lets later runs load the list from file instead of querying
                        // the EC.
                        SaveSupportedCollectorTypesToFile(MessageResource.supportedListFilePath);
                    }
                }

                //indicate the overall status has been identified
                if (cpmStatus == 255)
                {
                    Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.CPMSupportStatusCompletedNoSupported);
                    // The list is saved as it stands, so later runs load it from file and skip the
                    // EC query until the file is removed.
                    SaveSupportedCollectorTypesToFile(MessageResource.supportedListFilePath);
                }
            }
        }

        /// <summary>
        /// Precedence: a matching battery hardware ID first forces one fresh EC query by deleting
        /// the cached list. After that an existing list file wins, then an EC query if the battery
        /// or driver check passes, and finally an empty list is saved.
        /// </summary>
        private void DetectSupportedCollectorType()
        {
            bool bSupportCarbon = this.detectBIOSData();

            if (bSupportCarbon)
            {
                // The marker makes the deletion below happen only on the first run that sees this
                // battery, so later runs reuse the list that the EC query saves.
                if (!File.Exists(MessageResource.carbonSupportedIndictorFilePath))
                {
                    // The file only acts as a marker that the carbon check ran.
                    File.Create(MessageResource.carbonSupportedIndictorFilePath).Dispose();

                    //remove legacy file, create it again later after readSupportedCollectorByWmi()
                    File.Delete(MessageResource.supportedListFilePath);
                }
            }

            if (File.Exists(MessageResource.supportedListFilePath))
            {
                Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.SupportedIndicatorFileExisting);
                //load supported collector from file
                LoadSupportedCollectorTypesFromFile(MessageResource.supportedListFilePath);
            }
            else if (bSupportCarbon || this.ExistSupportedCollectorIndicatorFortCPM())
            {
                // Read supported collector from EC
                //save to file in readSupportedCollectorByWmi()
                ReadSupportedCollectorByWmi();
            }
            else
            {
                //write for empty support size 0, no CPM there for all collector , then create an empty file
                SaveSupportedCollectorTypesToFile(MessageResource.supportedListFilePath);
            }

            if (_supportedCollectorTypes.Count == 0)
            {
                Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.NoCollectorIsSupported);
            }
        }

        /// <summary>
        /// Monitor Battery status
        /// </summary>
        private void DetectandMonitoringPowerStatusChange()
        {
            // PowerStatus is read fresh on each call.
            PowerStatus pwr = System.Windows.Forms.SystemInformation.PowerStatus;

            // On battery, StartRetryWriteECPM reads the data store at once if the charge is low,
            // and the retry timer is only created here; startRetryResetEcSchedule or
            // ResetECMightLostSamplingScheduleTimer starts it. On AC power the timer is torn down,
            // so the periodic low-battery checks run only while unplugged. An unknown line status
            // changes nothing.
            if (pwr.PowerLineStatus == PowerLineStatus.Offline)
            {
                Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.OfflineToStartECPM1Sampling);
                StartRetryWriteECPM();
                //write ec every 15 min
                PrepareRetryWritePCMSampling();
            }
            else if (pwr.PowerLineStatus == PowerLineStatus.Online)
            {
                Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.OnlineToStopECPM1Sampling);
                removeRetryWritePCMSampling();
            }
        }

        /// <summary>
        /// SystemEvents raises this on its own thread, so it can run at the same time as timer and
        /// WMI callbacks. Only StatusChange acts; Resume and Suspend are only logged.
        /// </summary>
        private void PowerModeChangedHandler(object sender, PowerModeChangedEventArgs e)
        {

            switch (e.Mode)
            {

                case PowerModes.Resume:
                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.SystemWakeUp);
                    break;
                case PowerModes.StatusChange:
                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.PowerStatusChanged);

                    DetectandMonitoringPowerStatusChange();
                    // Restarts the retry timer if the step above left one in place; after a switch
                    // to AC power the field is null and this does nothing.
                    startRetryResetEcSchedule();

                    break;
                case PowerModes.Suspend:
                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.SystemSuspend);
                    break;
            }
        }

        //Detect BIOSData data from battery support ECPM BIOS data
        private bool detectBIOSData()
        {
            // Returns true at the first battery device whose hardware-ID array contains the
            // resource's ID as a substring. Devices without the property are logged and skipped,
            // and any exception is logged and treated as no match.
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(MessageResource.BatteryDeviceQuery);
                foreach (ManagementObject device in searcher.Get())
                {
                    if (device.Properties[MessageResource.BatteryDeviceProperties] != null && device.Properties[MessageResource.BatteryDeviceProperties].Value != null)
                    {
                        // Multi-string WMI properties come back as string[], which is the shape
                        // this cast expects.
                        string[] hardwareIds = (string[])device.Properties[MessageResource.BatteryDeviceProperties].Value;
                        foreach (string id in hardwareIds)
                        {
                            if (id.Contains(MessageResource.BatteryDeviceHardwareID_Azalea))
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.DeviceDataProbablyNULLCarbonORCPM);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.ExceptionMessageCarbonCPM + ex.Message);
            }

            return false;
        }

        //"Available drivers to set the default ECPM sample data"
        private bool ExistSupportedCollectorIndicatorFortCPM()
        {

            // Only ManagementException is caught here; other exceptions reach the caller. The
            // first instance name containing the prefix returns true.
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher(@"SELECT * FROM driver_table");

                foreach (ManagementObject result in query.Get())
                {
                    object instanceName = result[@"instancename"];
                    if (instanceName != null)
                    {
                        if (instanceName.ToString().Contains(MessageResource.carbonPrifix))
                        {
                            Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.ECPMVersionVerifySucceed);
                            return true;
                        }
                    }
                    else
                    {
                        Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.DriverDataProbablyNULLCarbonORCPM);
                    }
                }
            }
            catch (ManagementException ex)
            {
                Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.Error_VerifyECPMversion + ex.Message);
            }

            // Reached both when nothing matched and after a caught exception.
            Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.ECPMDriverVersionTypeNotSupportFeature);

            return false;
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers that modify it change what StartCollecting
        /// checks. While the list is empty, every call re-runs detection, including its WMI
        /// queries.
        /// </summary>
        public List<CollectorType> GetSupportedCollectorTypes()
        {
            //in case clients calls this function before calling startCollecting()
            if (_supportedCollectorTypes.Count == 0)
            {
                this.DetectSupportedCollectorType();
            }

            return _supportedCollectorTypes;
        }

        /// <summary>
        /// Checks the three dependent modules in the executing assembly's folder and returns false
        /// at the first one SecurityUtil rejects. The resource names are appended straight to the
        /// folder path without Path.Combine, so each must carry its own leading separator.
        /// </summary>
        private bool VerifyExternalLibrary()
        {
            int successCount = 0;
            string currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string[] arrVerifiedModuleList = { MessageResource.DependedDateCollectAssemblyVerify, MessageResource.PCMAssemblyVerification, MessageResource.WmiAssemblyVerification };
            foreach (string moduleFileName in arrVerifiedModuleList)
            {
                if (!SecurityUtil.VerifyExternalLib(new FileInfo(currentFolder + moduleFileName)))
                {
                    return false;
                }
                else
                {
                    successCount++;
                }
            }

            // Because of the early return, this is true whenever the loop completes.
            return (arrVerifiedModuleList.Length == successCount);
        }

        /// <summary>
        /// Stops every registered collector first so the EC starts from a stopped state, then
        /// starts each one in dictionary order. It returns false at the first failure, leaving
        /// earlier collectors running for the caller's ExecuteECStop to undo.
        /// </summary>
        private bool StartCollectors()
        {
            //stop any previous collection at first
            if (!ExecuteECStop())
            {
                Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.CollectorFailToStart);
                return false;
            }

            //fire PCM init notice
            foreach(KeyValuePair<CollectorType,IDataCollector> pair in DataCollectorFactory.GetCollectors())
            {
                if(!pair.Value.ExecuteECStartOperation())
                {
                    return false;
                }
            }
            
            return true;
        }

        private bool ExecuteECStop()
        {
            // Returns false at the first collector that fails to stop, leaving the rest running;
            // with no collector registered it returns true.
            foreach (KeyValuePair<CollectorType, IDataCollector> pair in DataCollectorFactory.GetCollectors())
            {
                Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.StopSampling + Enum.GetName(typeof(CollectorType), pair.Key) + MessageResource.SuffixSupported);

                if (!pair.Value.ExecuteECStopOperation())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Passed to the PCM collector as its EC writer. Each pass writes every config entry as
        /// offset, write flag and value in a 130-byte buffer, then reads that offset back. A failed
        /// write or a differing read-back ends the pass, and the next pass starts again from the
        /// first entry. Up to _retryCounter (7) passes run, and an empty list succeeds on the first
        /// pass.
        /// </summary>
        private bool QueryWmiMethodsToECValueSharedMemory(List<ECPM1Config> pcmSampleDataArray)
        {
            bool ret = false;

            for (uint retry = 0; retry < _retryCounter; retry++)
            {
                bool resultFailOver = true;

                foreach (ECPM1Config configElement in pcmSampleDataArray)
                {
                    byte[] valueInArray = new byte[130];

                    valueInArray[0] = Convert.ToByte(configElement.offset);

                    //Extern Buffer Offset:1, Size:1 byte
                    valueInArray[1] = 1;    //indicate this command is write
                    
                    valueInArray[2] = Convert.ToByte(configElement.value);

                    byte[] tmpBufferOut;
                    if (!_wmiInterface.ExecuteWmiMethod(2u, 69u, 130u, SizeOut.SizeOutNone, valueInArray, out tmpBufferOut))
                    {
                        resultFailOver = false;
                        Logger.Instance.WriteLog(ErrorLevel.DEBUG, MessageResource.WMIMethodInvokeFailed);
                        break;
                    }

                    byte[] valueInArray2 = new byte[2];
                    valueInArray2[0] = Convert.ToByte(configElement.offset);
                    valueInArray2[1] = 1;
                    byte[] valueOutArray;
                    // A failed read call is not counted as a mismatch; only a successful read that
                    // returns a different byte fails the pass.
                    if (_wmiInterface.ExecuteWmiMethod(1u, 69u, 2u, SizeOut.SizeOutBufferSize128, valueInArray2, out valueOutArray) && valueOutArray[0] != valueInArray[2])
                    {
                        resultFailOver = false;
                        Logger.Instance.WriteLog(ErrorLevel.DEBUG, MessageResource.ECPortDataNotMatch + BitConverter.ToString(valueInArray, 0, 3) + MessageResource.EchoAfterECRetried + BitConverter.ToString(valueOutArray, 0, 1));
                        break;
                    }

                    if (resultFailOver)
                    {
                        Logger.Instance.WriteLog(ErrorLevel.DEBUG, MessageResource.ECPortSuccessShootValue + BitConverter.ToString(valueInArray, 0, 3));
                    }
                }

                // For example, if entry 3 of 5 mismatches on pass 1, entries 1 and 2 are written
                // again on pass 2.
                if (resultFailOver)
                {
                    ret = true;
                    break;
                }
                else
                {
                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.WriteECPMRetried);
                }
            }

            if (ret)
            {
                Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.ExecWmiMethodsSuccess);
            }
            else
            {
                Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.ExecWmiMethodsFailed);
            }

            return ret;
        }

        /// <summary>
        /// Start data collection
        /// </summary>
        /// <returns></returns>
        public int StartCollecting()
        {
            // Returns 1 when collection starts or a collector is already started. Returns -1 when
            // PCM is supported but no matching battery hardware ID is found. Returns 0 on refusal,
            // an unsupported type, failed verification, a mutex or start failure, or an exception.
            if (!_IsAdmin && _IsBatterySupportECPM)
            {
                Trace.WriteLine(MessageResource.NoAdminPermissionToCollect);
                Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.NoAdminPermissionToCollect);
                return 0;
            }

            // Every CollectorType value must be supported, and the first unsupported one returns
            // 0. The battery check repeats for each value, and the first started collector returns
            // 1 before anything else runs.
            foreach (CollectorType collectorType in Enum.GetValues(typeof(CollectorType)))
            {
                string collectorName = Enum.GetName(typeof(CollectorType), collectorType);
                if (!_supportedCollectorTypes.Contains(collectorType))
                {
                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.NoCollectorMsg + collectorName + MessageResource.NoCollectorSupport + collectorName + MessageResource.SuffixSupported);
                    return 0;
                }

                if(_supportedCollectorTypes.Contains(CollectorType.PCM) && !detectBIOSData())
                {
                    return -1;
                }

                if (DataCollectorFactory.GetCollector(collectorType).isStarted)
                {
                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.CollectorStartedPrefix + collectorName + MessageResource.CollectorHasStarted);
                    return 1;
                }
            }

            try
            {
                // Verification runs before the mutex is taken, so a failed check never holds up
                // other processes.
                if (!VerifyExternalLibrary())
                {
                    Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.FileValidationFailed);
                    return 0;
                }

                // Holding the system-wide start/stop mutex keeps a stop in another process from
                // running in the middle of this start.
                using (Mutex mutexCollect = new Mutex(false, startStopMutexName))
                {
                    if (!mutexCollect.WaitOne())
                    {
                        Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.FailToGetMutex);
                        return 0;
                    }
                    bool ret;
                    try
                    {
                        Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.FileValiationSucceed);

                        //start to collect data
                        ret = StartCollectors();
                        // The watcher and battery handlers are attached only after every collector
                        // has started; on failure the partial start is undone by stopping all
                        // collectors.
                        if (ret)
                        {
                            //keep event context and batter event context
                            createWmiEventWatcherForDataQuery();
                            ConnectEventHandlersforBatteryEvent();
                            Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.StartCollectDataFinished);
                        }
                        else
                        {
                            // previously start collection and enc failed
                            ExecuteECStop();
                            Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.StartCollectDataFailed);
                        }
                    }
                    finally
                    {
                        mutexCollect.ReleaseMutex();
                    }
                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.ReleaseMutexDone);

                    // Armed outside the mutex and even when the start failed; it creates the timer
                    // only when none exists.
                    startAliveNoticeTimer();
                    return ret? 1 : 0;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.StartCollectOverallException + ex.Message + MessageResource.ExceptionDetail + ex.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// Stop data collection
        /// </summary>
        /// <returns></returns>
        public bool StopCollecting()
        {
            // Returns false on refusal, an unsupported type, a mutex or EC stop failure, or an
            // exception. Collectors that aren't started are only logged and don't end the method.
            if (!_IsAdmin && _IsBatterySupportECPM)
            {
                Trace.WriteLine(MessageResource.NoAdminPermissionToCollect);
                return false;
            }

            foreach (CollectorType collectorType in Enum.GetValues(typeof(CollectorType)))
            {
                string collectorName = Enum.GetName(typeof(CollectorType), collectorType);

                if (!_supportedCollectorTypes.Contains(collectorType))
                {

                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.NoCollectorToStopMsg + collectorName + MessageResource.NoCollectorSupport + collectorName + MessageResource.SuffixSupported);
                    return false;
                }

                
                if (!DataCollectorFactory.GetCollector(collectorType).isStarted)
                {
                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.CollectorStoppedPrefix + collectorName + MessageResource.CollectorHasStopped);
                }
            }

            try
            {
                // Local event sources are torn down before the status check, so this instance
                // stops reading data even when the EC stop below is skipped.
                stopAliveNoticeTimer();
                DisconnectEventHandlersforBatteryEvent();
                CloseWmiEventWatcher();

                // When IsTheLastOneStatus returns false, only this client's start status is
                // removed and the method returns true without stopping the EC; the EC stop runs
                // only on the other path.
                if (!DateCollection.Common.FileUtil.IsTheLastOneStatus(_clientID, CollectorType.PCM))
                {
                    DateCollection.Common.FileUtil.RemoveStartStatus(_clientID, CollectorType.PCM);
                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.UpdateStartStatus + _clientID + MessageResource.UpdateStartStatusFileNotExisting);
                    return true;
                }

                // Same system-wide mutex as StartCollecting, so a stop can't run in the middle of
                // a start in another process.
                using (Mutex mutexCollect = new Mutex(false, startStopMutexName))
                {
                    if (!mutexCollect.WaitOne())
                    {
                        Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.FailToGetMutex);
                        return false;
                    }

                    try
                    {
                        // stop collect data
                        bool ret = ExecuteECStop();
                        if (ret)
                        {
                            Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.StopCollectDataSucceed);
                        }
                        else
                        {
                            Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.StopCollectDataFailed);
                        }
                        return ret;
                    }
                    finally
                    {
                        mutexCollect.ReleaseMutex();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.StopCollectOverallException + ex.Message + MessageResource.ExceptionDetail + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Register a callback for output specified feature data and event data
        /// </summary>
        /// <param name="collectorType">CollectorType</param>
        /// <param name="callback">callback function which is called when there's any output for collector</param>

        public void RegisterCallback(CollectorType collectorType, DataCallbackDelegate callback)
        {
            //register callbck for pcm
            if (collectorType == CollectorType.PCM)
            {
                // The same callback receives both PCM samples and CPM status data, and other
                // collector types register nothing. Register before data arrives:
                // BulkDataVisitor.InsertData looks up the PCMSAMPLE callback and throws when none
                // exists.
                DataCollectorFactory.RegisterDelegate(DataType.PCMSAMPLE, callback);
                DataCollectorFactory.RegisterDelegate(DataType.CPMSTATUS, callback);
            }
        }

        /// <summary>
        /// Start retry Sampling request method
        /// </summary>
        private void StartRetryWriteECPM()
        {
            // Reads the data store only while unplugged and when the battery is flagged critical
            // or BatteryLifePercent, a 0-to-1 fraction, is below 0.07 (7 percent); for example
            // 0.05 qualifies and is logged as 5.
            PowerStatus pwr = System.Windows.Forms.SystemInformation.PowerStatus;
            if (pwr.PowerLineStatus == PowerLineStatus.Offline)
            {
                if ((pwr.BatteryChargeStatus & BatteryChargeStatus.Critical) == BatteryChargeStatus.Critical || pwr.BatteryLifePercent < 0.07)
                {

                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.LowBattery + pwr.BatteryChargeStatus.ToString() + MessageResource.BatteryAndPercent + (pwr.BatteryLifePercent * 100).ToString() + MessageResource.BatteryRemainDone);

                    dataQueryForBios(false);
                }
            }
        }

        /// <summary>
        /// Scheduled timer callback method
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread every 900 seconds while the retry timer is started.
            StartRetryWriteECPM();
        }

        /// <summary>
        /// Fires 90 seconds after a start and reads whatever the data store holds, then stops its
        /// own timer, so despite AutoReset it runs once.
        /// </summary>
        private void AliveTimerEvent(Object source, ElapsedEventArgs e)
        {
            Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.AliveNoticeTimerEvent);

            // read data from the data store
            if (!dataQueryForBios(false))
            {
                Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.DataStoreReadFailed);
            }

            // stop the alive notice timer
            _ecpmWmiNoticeTimer.Stop();
        }

        /// <summary>
        /// Runs when no WMI event has restarted this timer for a full interval, and reads the data
        /// store in case an event was missed; the read result is ignored.
        /// </summary>
        private void OnWmiMightLost(Object source, ElapsedEventArgs e)
        {
            Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.WMIMightLostEventHappens);

            // read data from the data store
            dataQueryForBios(false);
        }

        /// <summary>
        /// Start retry sampling timer
        /// </summary>
        private void startRetryResetEcSchedule()
        {
            // Stop followed by Start restarts the countdown from a full 900 seconds; nothing
            // happens while the timer doesn't exist.
            if (_ecpmScheduleTimer != null)
            {
                _ecpmScheduleTimer.Stop();
                _ecpmScheduleTimer.Start();
            }
        }

        /// <summary>
        /// Start might lost checking timer
        /// </summary>
        private void startMightLostSamplingScheduleTimer()
        {
            // Restarting pushes the might-lost read a full interval away; each arriving WMI event
            // does this.
            if (_ecpmWmiMightLostTimer != null)
            {
                _ecpmWmiMightLostTimer.Stop();
                _ecpmWmiMightLostTimer.Start();
            }
        }


        private void ResetECMightLostSamplingScheduleTimer()
        {
            startRetryResetEcSchedule();
            startMightLostSamplingScheduleTimer();
        }

        /// <summary> 
        /// Create the retry timer, its callback is called every 900 seconds
        /// </summary>
        private void PrepareRetryWritePCMSampling()
        {
            // Created stopped; only startRetryResetEcSchedule starts it. RETRY_TIMER * 1000 turns
            // 900 seconds into 900,000 ms, and the null check keeps repeated offline notifications
            // from adding a second timer.
            if (_ecpmScheduleTimer == null)
            {
                _ecpmScheduleTimer = new System.Timers.Timer(RETRY_TIMER * 1000);
                _ecpmScheduleTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
                _ecpmScheduleTimer.AutoReset = true;
            }
        }

        private void removeRetryWritePCMSampling()
        {
            if (_ecpmScheduleTimer != null)
            {
                _ecpmScheduleTimer.Stop();
                // Removing a newly built delegate works because delegate equality compares target
                // and method. Setting the field to null lets the next switch to battery create a
                // fresh timer.
                _ecpmScheduleTimer.Elapsed -= new System.Timers.ElapsedEventHandler(OnTimedEvent);
                _ecpmScheduleTimer.Dispose();
                _ecpmScheduleTimer = null;
            }
        }


        private void startAliveNoticeTimer()
        {
            // Builds and starts the timer only when the field is null; 90 * 1000 gives 90,000 ms.
            if (_ecpmWmiNoticeTimer == null)
            {
                _ecpmWmiNoticeTimer = new System.Timers.Timer(ALIVE_NOTICE_INTERVAL * 1000);
                _ecpmWmiNoticeTimer.Elapsed += new System.Timers.ElapsedEventHandler(AliveTimerEvent);
                _ecpmWmiNoticeTimer.AutoReset = true;
                _ecpmWmiNoticeTimer.Start();
            }
        }
        private void stopAliveNoticeTimer()
        {
            // Clearing the field lets the next StartCollecting arm a new one-shot alive read.
            if (_ecpmWmiNoticeTimer != null)
            {
                _ecpmWmiNoticeTimer.Stop();
                _ecpmWmiNoticeTimer.Elapsed -= new System.Timers.ElapsedEventHandler(AliveTimerEvent);
                _ecpmWmiNoticeTimer.Dispose();
                _ecpmWmiNoticeTimer = null;
            }
        }

        /// <summary>
        /// Connect power mode events and start the WMI might lost checking timer
        /// </summary>
        private void ConnectEventHandlersforBatteryEvent()
        {

            //Add an event handler to the PowerModeChanged event.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(PowerModeChangedHandler);

            //First check the status when event starts, then monitor the event
            DetectandMonitoringPowerStatusChange();

            // start wmi might lost checking
            if (_ecpmWmiMightLostTimer == null)
            {
                // The interval is 305 sampling periods in milliseconds: with the 60-second
                // default, 305 * 60 * 1000 = 18,300,000 ms, about 5 hours 5 minutes. Timer rejects
                // intervals above Int32.MaxValue, so the rate must stay at or below 7,040 seconds.
                _ecpmWmiMightLostTimer = new System.Timers.Timer(305 * _wmiNoticeMightLostSamplingRate * 1000);
                _ecpmWmiMightLostTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnWmiMightLost);
                _ecpmWmiMightLostTimer.AutoReset = true;
            }

            // Starts the might-lost timer and also the retry timer, if the battery check above
            // created one.
            ResetECMightLostSamplingScheduleTimer();


        }

        private void DisconnectEventHandlersforBatteryEvent()
        {
            //Remove the event handler from the PowerModeChanged event.
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(PowerModeChangedHandler);

            //Stop OnTimedEvent
            removeRetryWritePCMSampling();
            // The retry and might-lost timers are disposed and cleared, so the next start builds
            // fresh ones.
            if (_ecpmWmiMightLostTimer != null)
            {
                _ecpmWmiMightLostTimer.Stop();
                _ecpmWmiMightLostTimer.Elapsed -= new System.Timers.ElapsedEventHandler(OnWmiMightLost);
                _ecpmWmiMightLostTimer.Dispose();
                _ecpmWmiMightLostTimer = null;
            }
        }

        /// <summary>
        /// close the WMI event watcher of the data store
        /// </summary>
        private void CloseWmiEventWatcher()
        {
            // Errors while closing are logged and swallowed, so StopCollecting goes on to the EC
            // stop.
            try
            {
                if (_wmiEventWatcher != null)
                {
                    _wmiEventWatcher.Stop();
                    _wmiEventWatcher.EventArrived -= new EventArrivedEventHandler(WmiEventArrived);
                    _wmiEventWatcher.Dispose();
                    _wmiEventWatcher = null;
                }

                _wmiEventScope = null;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.ExceptionEventWatcherClose + ex.Message + MessageResource.ExceptionDetail + ex.StackTrace);
            }
        }

        private void createWmiEventWatcherForDataQuery()
        {
            // An existing watcher is kept, so repeated starts don't subscribe twice.
            if (_wmiEventWatcher != null)
            {
                return;
            }

            try
            {
                string serverName = MessageResource.LocalServerName;
                if (!serverName.Equals(MessageResource.LocalServerName, StringComparison.OrdinalIgnoreCase))
                {
                    //can't support accessing other machine's event
                    ConnectionOptions connectionOptions = new ConnectionOptions();
                    connectionOptions.Username = MessageResource.DefaultClientID;
                    connectionOptions.Password = MessageResource.DefaultClientID;
                    connectionOptions.Authority = MessageResource.RemoteSchema;
                    _wmiEventScope = new ManagementScope(String.Format(MessageResource.LocalWMIBase, serverName), connectionOptions);
                }
                else
                {
                    //local event
                    _wmiEventScope = new ManagementScope(String.Format(MessageResource.LocalWMIBase, serverName), null);
                }
                // Connect and Start throw on failure, and the catch below only logs, so
                // StartCollecting still reports success without a watcher. When Connect fails, the
                // field stays null and the next start tries again.
                _wmiEventScope.Connect();
                //WQL Event Query
                string queryString = MessageResource.LocalWMIStoreEvent;
                _wmiEventWatcher = new ManagementEventWatcher(_wmiEventScope, new EventQuery(queryString));
                _wmiEventWatcher.EventArrived += new EventArrivedEventHandler(WmiEventArrived);
                // EventArrived handlers run on a WMI thread, alongside the timers; the named mutex
                // in dataQueryForBios serializes the reads.
                _wmiEventWatcher.Start();
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.ExceptionEventWatcherStart + ex.Message + MessageResource.ExceptionDetail + ex.StackTrace);
            }
        }

        //["Call EC get WMI data from CN driver"]
        private bool WmiDataQueryFromDataStore(out byte[] bufferOut, out int dataSize)
        {
            // Tries up to _retryCounter (7) times and accepts the first returned block whose first
            // byte is 0. When every attempt fails, an exception is caught, or
            // _IsBatterySupportECPM is set, the outputs come back as null and 0.
            try
            {
                if (_IsBatterySupportECPM)
                {
                    Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.ESFDataTrefRead);
                }
                else
                {
                    for (uint retry = 0; retry < _retryCounter; retry++)
                    {
                        byte[] valueInArray = new byte[1]; // Carbon need 1 bytes as a indicator in memory, 0x00 for Empty, 0x01 for Occupied
                        byte[] valueOutArray;
                        if (_wmiInterface.ExecuteWmiMethod(0x20019u, 0u, 1u, SizeOut.SizeOutBufferSize4096, valueInArray, out valueOutArray))
                        {
                            bufferOut = valueOutArray;

                            // dataSize is fixed whatever the block holds, so the block must hold
                            // at least 4065 bytes for the MemoryStream in parseDataQuery.
                            dataSize = 4065;

                            // Logs the whole block as hex at DEBUG level on every attempt.
                            Logger.Instance.WriteLog(ErrorLevel.DEBUG, BitConverter.ToString(valueOutArray));
                            int nStatus = System.Convert.ToInt32(valueOutArray[0]); //Carbon: the 1st byte is status; CPM: it is data too
                            if (nStatus == 0)
                            {
                                return true; //Occupied, in Memory
                            }
                            else
                            {
                                Logger.Instance.WriteLog(ErrorLevel.WARNING, MessageResource.ECStatusFailedToRead + nStatus.ToString() + MessageResource.ECStatusByteIssue);
                            }
                        }
                        else
                        {
                            Logger.Instance.WriteLog(ErrorLevel.WARNING, MessageResource.WmiMethodFailedToRead);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.ExceptionWmiDataQuery + ex.Message + MessageResource.ExceptionDetail + ex.StackTrace);
            }

            Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.WmiDataQueryFailed);

            bufferOut = null;
            dataSize = 0;
            return false;
        }

        //["de-concatenation data as TLV format"]
        private bool parseDataQuery(byte[] bufferOut, int dataSize, bool bQueryForced, ref List<IDataElement> dataElements)
        {
            // Walks the buffer as records of a type byte, a length byte and a body, with
            // nOffsetCount tracking the stream position so no read passes dataSize. Type 0xFF ends
            // the walk, CPMFLAG skips a fixed 12-byte body whatever its length byte says,
            // PCMSAMPLE and CPMSTATUS bodies go to the PCM collector's parser, and other types are
            // skipped by their length. Returns false only on an exception, after which the caller
            // discards any elements parsed so far.
            int nOffsetCount = 0;
            using (var memoryData = new MemoryStream(bufferOut, 0, dataSize))
            {
                
                // Only in this mode does the first byte carry the status that
                // WmiDataQueryFromDataStore checked, so records start at offset 1.
                if (!_IsBatterySupportECPM)
                {
                    //skip status byte
                    byte[] bStatusBuffer = new byte[1];
                    memoryData.Read(bStatusBuffer, 0, 1);
                    nOffsetCount++;
                }


                //query 1 byte tlv type first
                byte[] bTlvTypeBuffer = new byte[2];
                try
                {
                    // Example with dataSize 4065: after the status byte the offset is 1. A
                    // PCMSAMPLE record of length 20 moves it to 3 after the header and to 23 after
                    // the body. The loop stops once fewer than 2 bytes remain.
                    while (nOffsetCount + 2 <= dataSize)
                    {

                        if (memoryData.Read(bTlvTypeBuffer, 0, 2) != 2)  //read 2 bytes from Memory in Data Store
                        {
                            break;
                        }

                        DataType dataType = (DataType)bTlvTypeBuffer[0];

                        // Checked on the raw byte before the enum cases, so 0xFF ends parsing even
                        // when bQueryForced is false; the flag only adds the extra log lines.
                        if (bTlvTypeBuffer[0] == 0xFF)
                        {
                            //cpm status fixed length
                            int nCpmFixLength = 12; //CPM_State: 2 + 10
                            // With fewer than 14 bytes left, the walk ends without the log lines.
                            if (nOffsetCount + 2 + nCpmFixLength > dataSize)
                            {
                                break;
                            }

                            Logger.Instance.WriteLog(ErrorLevel.WARNING, MessageResource.CPMStateLength + nOffsetCount.ToString());

                            if (nOffsetCount < dataSize && bQueryForced)
                            {

                                Console.WriteLine(MessageResource.CPMStateHasReported + nOffsetCount.ToString());

                                Logger.Instance.WriteLog(ErrorLevel.WARNING, MessageResource.UnexpectedCPMStateReported + nOffsetCount.ToString());

                            }
                            break;
                        }
                        else if (dataType == DataType.CPMFLAG)
                        {
                            //no date, skip
                            int nCpmFixLength = 12; //CPM_State: 2 + 10
                            if (nOffsetCount + 2 + nCpmFixLength > dataSize)
                            {
                                break;
                            }

                            byte[] dataBuffer = new byte[nCpmFixLength];
                            // The bound check above guarantees all 12 bytes are present for this
                            // unchecked Read.
                            memoryData.Read(dataBuffer, 0, nCpmFixLength);
                            nOffsetCount += (2 + nCpmFixLength);
                            continue;
                        }
                        else
                        {
                            nOffsetCount += 2;
                            // Bodies run 0 to 255 bytes. A length of 0 consumes only the 2-byte
                            // header, and a body that would run past dataSize ends the walk
                            // unparsed.
                            int nDataLength = System.Convert.ToInt32(bTlvTypeBuffer[1]);
                            if (nDataLength > 0)
                            {
                                if (nOffsetCount + nDataLength > dataSize)
                                {
                                    break;
                                }
                                byte[] bDataBuffer = new byte[nDataLength];
                                if (memoryData.Read(bDataBuffer, 0, nDataLength) == nDataLength)
                                {
                                    nOffsetCount += nDataLength;

                                    //now data array is one PCM sample(body)
                                    if (dataType == DataType.PCMSAMPLE || dataType == DataType.CPMSTATUS)
                                    {
                                        // Clearing cached time-zone data first makes any
                                        // local-time conversion done afterwards use the system's
                                        // current time zone settings.
                                        TimeZoneInfo.ClearCachedData();
                                        
                                        // Elements are appended to the caller's list through the
                                        // ref parameter.
                                        DataCollectorFactory.GetCollector(dataType).ParseBinaryData(bDataBuffer, nDataLength, dataType, ref dataElements);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.ErrorFailToReadMemoryStreamThenIgnored + ex.Message + MessageResource.ExceptionDetail + ex.StackTrace);
                    return false;
                }
            }

            Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.ReadMemoryStreamDone);
            return true;
        }

        /// <summary>
        /// Every read path ends here: the timers pass false and WmiEventArrived passes true. Under
        /// the system-wide data-store mutex it fetches the block, parses it, gathers the samples
        /// with a BulkDataVisitor and inserts them in one batch, which then fires the registered
        /// callback. It returns true even when the block held no samples. Each early return
        /// releases the mutex first, because disposing a Mutex through using doesn't release
        /// ownership.
        /// </summary>
        private bool dataQueryForBios(bool bQueryForced=false)
        {
            using (Mutex myMutex = new Mutex(false, dataStoreQueryMutexName))
            {
                try
                {
                    if (!myMutex.WaitOne())
                    {
                        Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.ErrorFailToGetMutex);
                        return false;
                    }

                    //the length have been removed
                    byte[] bufferOut;
                    int dataSize;

                    if (!WmiDataQueryFromDataStore(out bufferOut, out dataSize))
                    {
                        myMutex.ReleaseMutex();
                        return false;
                    }

                    //read all
                    List<IDataElement> dataElements = new List<IDataElement>();
                    if(!parseDataQuery(bufferOut, dataSize, bQueryForced, ref dataElements))
                    {
                        myMutex.ReleaseMutex();
                        return false;
                    }

                    // Each element is handed to the visitor, and the insert then runs once for
                    // everything it gathered.
                    IBulkDataVisitor bulkDataVisitor = new BulkDataVisitor();
                    foreach(IDataElement element in dataElements)
                    {
                        element.Accept(bulkDataVisitor);
                    }
                    // InsertData stores the samples before it looks up the callback, so they are
                    // inserted even if GetDelegate then throws; that exception is logged by the
                    // catch below.
                    bulkDataVisitor.InsertData();

                    Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.CPMInsertionNotificationDone);
                    //leave mutex
                    myMutex.ReleaseMutex();
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(ErrorLevel.ERROR, MessageResource.BIOSQueryOverallException + ex.Message + MessageResource.ExceptionDetail + ex.StackTrace);
                    // Every exception here comes after the wait, so the mutex is held.
                    myMutex.ReleaseMutex();
                }
            }

            return false;
        }
        private void WmiEventArrived(object sender, System.Management.EventArrivedEventArgs e)
        {
            // It's the time to read
            Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.WmiEventArrived);
            //restart timer
            ResetECMightLostSamplingScheduleTimer();
            // Both timers restart before the read, so a steady stream of events keeps the
            // might-lost read from firing; true adds the unexpected-record logging for a 0xFF
            // record.
            dataQueryForBios(true);
        }
    }
}
