/*
 * Exposes platform hardware queries and settings from an SDK to COM clients as plain bool, int or
 * ulong results. Each query method builds fresh SDK objects, makes one call, logs the SDK return
 * status with the values read, and catches any exception, so callers get false or 0 instead of an
 * error. The static logger is the only shared state, so the methods can be called in any order and
 * none depends on an earlier call. Privacy panel reads pass an XML status string through private
 * converters into a byte array. Privacy panel writes map an integer code to a state name before
 * the SDK call.
 */
using log4net;
using System;
using System.Xml;
using System.Runtime.InteropServices;

using Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands;
using static Ixvevo.Bridge.Client.SDKs.CaslSDK.Constants;
using Ixvevo.Bridge.Client.SDKs.CaslSDK;

namespace CalraRio
{
    //*****************************************************************************
    //
    // CalraRio.CaslSdkHandler.cs : 
    //          Casl SDK supporting class, handling all Casl SDK command activity.
    //
    //*****************************************************************************

    [ComVisible(true)]
    [Guid("8FA1AED2-DE8C-49EF-802C-6D6A70FFCFF4")]

    public class CaslSdkHandler : ICaslSdkHandler
    {
        /// <summary>
        /// One logger serves the whole class. It is named after the declaring type, found by
        /// reflection when the type is initialized, and every method writes through it at Info,
        /// Debug, Error or Fatal level.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the support flag the SDK writes through its ref argument, whatever status the
        /// call returns. The call status is only logged, so false can mean "not supported", "query
        /// did not write the flag" or "an exception was thrown"; all three leave the flag at its
        /// initial false.
        /// </summary>
        public bool GetUsbcSupported()
        {
            bool bRetStatus = false;
            bool bSupportStatus = false;
            try
            {
                // The outer catch handles an exception from constructing Platform. The inner catch
                // handles one raised by the query call or by the logging after it.
                Platform platform = new Platform();
                try
                {
                    // bSupportStatus is passed by ref so the SDK writes the answer into it. If the
                    // call throws before writing, the flag stays false and false is returned.
                    bRetStatus = platform.GetUsbcSupported(ref bSupportStatus);
                    Log.Info("platform.GetUsbcSupported             : Return Status = " + bRetStatus.ToString() +
                        " Support Status = " + bSupportStatus.ToString());
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                bRetStatus = false;
                Log.Fatal("platform.GetUsbcSupported Exception Occurred. Exception Details = " + ex.ToString());
            }
            return bSupportStatus;
        }

        /// <summary>
        /// Gets the number of usb c ports available
        /// </summary>
        /// <returns>int. 0 if GetUSBCConfiguration() failed</returns>
        public int GetNumberOfUsbPorts()
        {
            // Stays 0 unless GetUSBCConfiguration reports success, so a failed query and a
            // platform reporting zero ports give the same result.
            int iNumberOfUSBPorts = 0;
            try
            {
                // Three nested try blocks split the failure points. The outermost catches an
                // exception from constructing Platform, the middle one from constructing
                // USBTypeCInfo, and the innermost from the configuration query and the reads after
                // it. Every USB Type-C getter below repeats this layout, and every path that
                // throws returns the initial default.
                Platform objPlatform = new Platform();
                try
                {
                    // A fresh USBTypeCInfo is passed by ref for GetUSBCConfiguration to fill. Its
                    // fields are read only after a true status.
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        // On a false status the structure's contents are ignored. For example, a
                        // failed query that still left NumberOfPorts at 2 returns 0, not 2.
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.NumberOfPorts                  : " + objUsbTypeCInfo.NumberOfPorts);
                            iNumberOfUSBPorts = objUsbTypeCInfo.NumberOfPorts;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return iNumberOfUSBPorts;
        }

        /// <summary>
        /// Gets the size of usb c port
        /// </summary>
        /// <returns>Integer. 0 if GetUSBCConfiguration() failed</returns>
        public int GetSizeOfUsbPort()
        {
            // Each getter makes its own GetUSBCConfiguration call, with nothing cached between
            // them. Reading both port count and port size therefore queries the SDK twice.
            int iSize = 0;
            try
            {
                Platform objPlatform = new Platform();
                try
                {
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        // On a false status SizeOfPort is not read and 0 is returned.
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.SizeOfPort                  : " + objUsbTypeCInfo.SizeOfPort);
                            iSize = objUsbTypeCInfo.SizeOfPort;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return iSize;
        }

        /// <summary>
        /// If USB SS (Gen1 - 5.0Gbps) are all type-C ports
        ///   6.5 DC BASIC USB TYPE-C port capability 
        /// </summary>
        /// <returns>Boolean. False if GetUSBCConfiguration() failed</returns>
        public bool GetBasicUsbSupport()
        {
            // Follows the same three-level pattern, reading only BasicUsbSupport. False comes back
            // both when the flag itself is false and when the query fails or throws.
            bool bBasicUsbSupport = false;
            try
            {
                Platform objPlatform = new Platform();
                try
                {
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        // The flag is copied only on success; otherwise the initial false stands.
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.BasicUsbSupport                  : " + objUsbTypeCInfo.BasicUsbSupport.ToString());
                            bBasicUsbSupport = objUsbTypeCInfo.BasicUsbSupport;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return bBasicUsbSupport;
        }

        /// <summary>
        /// If USB 3.1 Gen 2 (10 Gb/s) are all type-C ports
        ///   6.5 DC BASIC USB TYPE-C port capability 
        /// </summary>
        /// <returns>Boolean. False if GetUSBCConfiguration() failed</returns>
        public bool GetUsb31Gen2Support()
        {
            // Reads Usb31Gen2Support from a fresh configuration query. As with the other boolean
            // getters, false covers "not supported", "query returned false" and "exception thrown"
            // alike.
            bool bUsb31Gen2Support = false;
            try
            {
                Platform objPlatform = new Platform();
                try
                {
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.Usb31Gen2Support                  : " + objUsbTypeCInfo.Usb31Gen2Support.ToString());
                            bUsb31Gen2Support = objUsbTypeCInfo.Usb31Gen2Support;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return bUsb31Gen2Support;
        }

        /// <summary>
        /// Obtain Support for possibility to receive power if all type-C ports
        /// </summary>
        /// <returns>Boolean. False if GetUSBCConfiguration() failed</returns>
        public bool GetUsbUpstreamPowerDeliverySupport()
        {
            // Reads UpstreamPowerDeliverySupport from its own configuration query. The value is
            // returned as the SDK reports it, with no cross-check against the power limit read by
            // GetUsbMaxUpstreamPower.
            bool bUpstreamPowerDeliverySupport = false;
            try
            {
                Platform objPlatform = new Platform();
                try
                {
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.UpstreamPowerDeliverySupport                  : " + objUsbTypeCInfo.UpstreamPowerDeliverySupport.ToString());
                            bUpstreamPowerDeliverySupport = objUsbTypeCInfo.UpstreamPowerDeliverySupport;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return bUpstreamPowerDeliverySupport;
        }

        /// <summary>
        /// Whether power supply (supply function) is possible
        /// </summary>
        /// <returns>Boolean. False if GetUSBCConfiguration() failed</returns>
        public bool GetUsbDownstreamPowerDeliverySupport()
        {
            // Reads DownstreamPowerDeliverySupport from its own configuration query. A false
            // status or any exception yields false.
            bool bDownstreamPowerDeliverySupport = false;
            try
            {
                Platform objPlatform = new Platform();
                try
                {
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.DownstreamPowerDeliverySupport                  : " + objUsbTypeCInfo.DownstreamPowerDeliverySupport.ToString());
                            bDownstreamPowerDeliverySupport = objUsbTypeCInfo.DownstreamPowerDeliverySupport;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return bDownstreamPowerDeliverySupport;
        }

        /// <summary>
        /// 6.5 DC BASIC USB TYPE-C port capability 
        ///     Display Port support for all USB TYPE-C ports
        /// </summary>
        /// <returns>Boolean. False if GetUSBCConfiguration() failed</returns>
        public bool GetUsbDisplayPortSupport()
        {
            // Reads DisplayPortSupport from a fresh configuration query. This is separate from the
            // lane-count flags read by GetUsbDisplayPortLaneX2Support and
            // GetUsbDisplayPortLaneX4Support, which are fetched by their own calls.
            bool bDisplayPortSupport = false;
            try
            {
                Platform objPlatform = new Platform();
                try
                {
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.DisplayPortSupport                  : " + objUsbTypeCInfo.DisplayPortSupport.ToString());
                            bDisplayPortSupport = objUsbTypeCInfo.DisplayPortSupport;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return bDisplayPortSupport;
        }

        /// <summary>
        /// 6.5 USB TYPE-C THUNDERBOLT port 
        /// Thunderbolt support is available for all USB TYPE-C ports
        /// </summary>
        /// <returns>Boolean. False if GetUSBCConfiguration() failed</returns>
        public bool GetUsbThunderboltSupport()
        {
            // Reads ThunderboltSupport through the same query-then-copy steps. The flag is copied
            // only when GetUSBCConfiguration returns true.
            bool bThunderboltSupport = false;
            try
            {
                Platform objPlatform = new Platform();
                try
                {
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.ThunderboltSupport                  : " + objUsbTypeCInfo.ThunderboltSupport.ToString());
                            bThunderboltSupport = objUsbTypeCInfo.ThunderboltSupport;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return bThunderboltSupport;
        }

        /// <summary>
        /// 6.5 USB TYPE-C THUNDERBOLT port 
        /// DP1 (ie DisplayPort 1.2 4x5.4G) supports only 2 lanes. This is allowed as long as DP1 assignable to Port.
        /// </summary>
        /// <returns>Boolean. False if GetUSBCConfiguration() failed</returns>
        public bool GetUsbDisplayPortLaneX2Support()
        {
            // Reads DisplayPortLaneX2Support. The two lane flags are read independently, so a
            // caller wanting both makes two SDK queries.
            bool bDisplayPortLaneX2Support = false;
            try
            {
                Platform objPlatform = new Platform();
                try
                {
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.DisplayPortLaneX2Support                  : " + objUsbTypeCInfo.DisplayPortLaneX2Support.ToString());
                            bDisplayPortLaneX2Support = objUsbTypeCInfo.DisplayPortLaneX2Support;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return bDisplayPortLaneX2Support;
        }

        /// <summary>
        /// 6.5 DC THUNDERBOLT port 
        /// Displayport supports 4x5.4G in dual mode. Currently this is supported.
        /// </summary>
        /// <returns>Boolean. False if GetUSBCConfiguration() failed</returns>
        public bool GetUsbDisplayPortLaneX4Support()
        {
            // Reads DisplayPortLaneX4Support from its own configuration query. A false status or
            // any exception yields false.
            bool bDisplayPortLaneX4Support = false;
            try
            {
                Platform objPlatform = new Platform();
                try
                {
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.DisplayPortLaneX4Support                  : " + objUsbTypeCInfo.DisplayPortLaneX4Support.ToString());
                            bDisplayPortLaneX4Support = objUsbTypeCInfo.DisplayPortLaneX4Support;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return bDisplayPortLaneX4Support;
        }

        /// <summary>
        /// 6.5 USB TYPE-C port capability.
        /// USB TYPE-C power supply (upstream direction) when in a position to receive. Max value
        /// Max power in units in 25mW
        /// </summary>
        /// <returns>int. 0 if GetUSBCConfiguration() failed</returns>
        public int GetUsbMaxUpstreamPower()
        {
            // MaxUpstreamPower is returned exactly as the SDK gives it, unscaled; any conversion
            // to watts is left to the caller. A failed query returns 0, which looks the same as a
            // reported limit of 0.
            int iUpstreamPower = 0;
            try
            {
                Platform objPlatform = new Platform();
                try
                {
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.MaxUpstreamPower                  : " + objUsbTypeCInfo.MaxUpstreamPower);
                            iUpstreamPower = objUsbTypeCInfo.MaxUpstreamPower;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return iUpstreamPower;
        }

        /// <summary>
        /// Max value when in USB TYPE-C port capability and Power supply (downstream direction) is possible. Max power in units in 25mW
        /// </summary>
        /// <returns>int. 0 if GetUSBCConfiguration() failed</returns>
        //Section 6.5 dc USB TYPE-C port capability
        public int GetUsbMaxDownstreamPower()
        {
            // MaxDownstreamPower is passed through unscaled like the upstream value. It is 0 when
            // the query fails, throws, or reports 0.
            int iDownstreamPower = 0;
            try
            {
                Platform objPlatform = new Platform();
                try
                {
                    USBTypeCInfo objUsbTypeCInfo = new USBTypeCInfo();
                    try
                    {
                        bool bRetStatus = objPlatform.GetUSBCConfiguration(ref objUsbTypeCInfo);
                        Log.Info("Platform::GetUSBCConfiguration() return status: " + bRetStatus.ToString());
                        if (bRetStatus)
                        {
                            Log.Info("USBTypeCInfo.MaxDownstreamPower                  : " + objUsbTypeCInfo.MaxDownstreamPower);
                            iDownstreamPower = objUsbTypeCInfo.MaxDownstreamPower;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Platform::USBTypeCInfo creation failed with Exception. Exception Details = " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Platform creation failed with Exception. Exception Details = " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return iDownstreamPower;
        }

        /// <summary>
        /// Returns true if Hot Key Single Scan Code is supported.
        /// </summary>
        /// <returns>Boolean. False if GetSingleScanCodeSupported failed</returns>
        public bool GetSingleScanCodeSupported()
        {
            // retValue holds the SDK call status and only feeds the log. The method's result is
            // the support flag written through bSupportStatus.
            var retValue = false;
            bool bSupportStatus = false;

            try
            {
                // A temporary HotKeys instance is enough because nothing from it is kept between
                // calls.
                retValue = new HotKeys().GetSingleScanCodeSupported(ref bSupportStatus);
                Log.Info("hotKeys.GetSingleScanCodeSupported    : Return Status = " + retValue.ToString() +
                    " Support Status = " + bSupportStatus.ToString());
            }
            catch (Exception ex)
            {
                retValue = false;
                Log.Fatal("hotKeys.GetSingleScanCodeSupported Exception Occurred. Exception Details = " + ex.ToString());
            }
            // False is returned for "not supported", for a call that leaves the flag unwritten,
            // and after any exception.
            return bSupportStatus;
        }

        /// <summary>
        /// Returns Single Hot Key ScanCode valid only if the GetSingleScanCodeSupported returns true
        /// </summary>
        /// <returns>Ulong. 0 if GetSingleScanCodeSupported or GetSingleScanCode failed</returns>
        public ulong GetSingleScanCode()
        {
            // ulResult starts at 0. It is overwritten only by GetSingleScanCode, which runs only
            // when the support query both succeeds and reports support.
            bool bRetValue = false;
            ulong ulResult = 0;
            try
            {
                HotKeys hotKeys = new HotKeys();
                bool retValue = false;
                // Support is checked on the same HotKeys instance just before reading, so an
                // unsupported platform never reaches GetSingleScanCode. Trace: status true with
                // support false takes the else branch, logs an error and returns 0.
                bRetValue = hotKeys.GetSingleScanCodeSupported(ref retValue);
                if (bRetValue)
                {
                    if (retValue)
                    {
                        // The read's own status is logged but not returned. If the read fails, the
                        // caller gets whatever the SDK left in ulResult, which is 0 if nothing was
                        // written.
                        bRetValue = hotKeys.GetSingleScanCode(ref ulResult);
                        Log.Info("hotKeys.GetSingleScanCode             : Return Status = " + bRetValue.ToString() +
                            " Single Scan Code Value Get = " + ulResult.ToString());
                    }
                    else
                    {
                        Log.Error("hotKeys.GetSingleScanCodeSupported    : Return Status = " + bRetValue.ToString() +
                            " Support Status = " + retValue.ToString());
                    }
                }
                else
                {
                    // Reached when the support query itself returns false; support then stays
                    // false and 0 is returned.
                    Log.Error("hotKeys.GetSingleScanCodeSupported    : Return Status = " + bRetValue.ToString() +
                        " Support Status = " + retValue.ToString());
                }
            }
            catch (Exception ex)
            {
                bRetValue = false;
                Log.Fatal("hotKeys.GetSingleScanCode Exception Occurred. Exception Details = " + ex.ToString());
            }
            return ulResult;
        }

        /// <summary>
        /// Sets the Single Hot Key Scancode. If the requested scan code is not supported thru this interface CASL_STATUS_INFEASIBLE_CMD is returned
        /// </summary>
        /// <returns>Boolean. False if GetSingleScanCodeSupported or SetSingleScanCode failed</returns>
        public bool SetSingleScanCode(ulong ulSingleScanCode)
        {
            // The result is true only if the support query succeeds, support is reported, and
            // SetSingleScanCode itself returns true.
            bool retValue = false;
            try
            {
                HotKeys hotKeys = new HotKeys();
                bool supported = false;
                retValue = hotKeys.GetSingleScanCodeSupported(ref supported);
                if (retValue)
                {
                    // retValue still holds the support query's true status at this point. Clearing
                    // it makes an unsupported platform report false instead of success.
                    retValue = false;
                    if (supported)
                    {
                        // ulSingleScanCode is passed on without any check here. Whether the code
                        // is accepted is decided by the SDK and reported through this return
                        // value.
                        retValue = hotKeys.SetSingleScanCode(ulSingleScanCode);
                        Log.Info("hotKeys.SetSingleScanCode             : Return Status = " + retValue.ToString() +
                            " Single Scan Code Value Set = " + ulSingleScanCode.ToString());
                    }
                    else
                    {
                        Log.Error("hotKeys.GetSingleScanCodeSupported    : Return Status = " + retValue.ToString() +
                            " Support Status = " + supported.ToString());
                    }
                }
                else
                {
                    Log.Error("hotKeys.GetSingleScanCodeSupported    : Return Status = " + retValue.ToString() +
                        " Support Status = " + supported.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from constructing HotKeys, turns into false.
                retValue = false;
                Log.Fatal("hotKeys.SetSingleScanCode Exception Occurred. Exception Details = " + ex.ToString());
            }
            return retValue;
        }

        /// <summary>
        /// Gets the Last Hot Key Press
        /// </summary>
        /// <returns>Ulong. 0 if GetLastHotKey failed</returns>
        public ulong GetLastHotKey()
        {
            // bRetValue only feeds the log; the caller receives ulResult.
            bool bRetValue = false;
            ulong ulResult = 0;
            try
            {
                // If the SDK reports failure without writing ulResult, 0 is returned. That looks
                // the same as a last hot key value of 0.
                bRetValue = new HotKeys().GetLastHotKey(ref ulResult);
                Log.Info("hotKeys.GetLastHotKey                 : Return Status = " + bRetValue.ToString() +
                    " Last Hotkey Value = " + ulResult.ToString());
            }
            catch (Exception ex)
            {
                bRetValue = false;
                Log.Fatal("hotKeys.GetLastHotKey Exception Occurred. Exception Details = " + ex.ToString());
            }

            return ulResult;
        }

        /// <summary>
        /// Returns the State as an integer, acceptable states are be NONE, OFF, ON, MAX, FSVENABLED, FSVDISABLED, RESERVED
        /// </summary>
        /// <returns>int. Returns 0 if privacyPanel.GetState or IsCustomCapabilityAvailable failed</returns>
        public int GetPrivacyPanelState()
        {
            // bRetValue is reused for each step in turn: capability check, GetState, then XML
            // conversion. Each step runs only if the previous one returned true.
            bool bRetValue = false;
            // Stays 0 on every failure path. Because 0 is also the code for NONE, callers cannot
            // tell a failed read from a NONE state by the value alone.
            int iStatus = 0;
            string szStatus = string.Empty;

            try
            {
                // The privacy panel is touched only when PowerControl reports the custom
                // capability. Otherwise the method logs an error and returns 0 without creating a
                // PrivacyPanel.
                bRetValue = new PowerControl().IsCustomCapabilityAvailable();
                if (bRetValue)
                {
                    // szStatus receives the XML status string by ref. It stays empty if GetState
                    // writes nothing, and an empty string makes the converter return false.
                    bRetValue = new PrivacyPanel().GetState(ref szStatus);
                    if (bRetValue)
                    {
                        Log.Debug("privacyPanel.GetState                : Return Status = " + bRetValue.ToString() +
                            " Support Status = " + szStatus);

                        // output parameter to receive the converted result data
                        byte[] outputData = new byte[4];

                        // The SDK GetState() call above returns the Privacy Panel State in a Status String in an xml stream.
                        // This parses the xml output and returns the value for state.
                        bRetValue = ConvertPrivacyPanelStateOutputXmlToDataArray(szStatus, outputData);
                        // The array must have exactly four bytes, because the converter returns
                        // false for any other length. Only bytes 0 and 1 are ever written, so
                        // bytes 2 and 3 always log as 0. Trace: an Output/Data section holding
                        // State "ON" and Adjustment "NONE" gives outputData {254, 0, 0, 0} and a
                        // result of 254.
                        if (bRetValue)
                        {
                            // Array location 0 always contains the state.
                            iStatus = outputData[0];

                            Log.Info("privacyPanel.GetState                 : Return Status = " + bRetValue.ToString() +
                                " Privacy Panel Status = " + iStatus.ToString() +
                                " outputData[0] = " + outputData[0].ToString() +
                                " outputData[1] = " + outputData[1].ToString() +
                                " outputData[2] = " + outputData[2].ToString() +
                                " outputData[3] = " + outputData[3].ToString());
                        }
                        else
                        {
                            // On conversion failure the array is left untouched, so all four bytes
                            // log as 0 and iStatus stays 0.
                            Log.Error("ConvertPrivacyPanelStateOutputXmlToDataArray : Return Status = " + bRetValue.ToString() +
                                " outputData[0] = " + outputData[0].ToString() +
                                " outputData[1] = " + outputData[1].ToString() +
                                " outputData[2] = " + outputData[2].ToString() +
                                " outputData[3] = " + outputData[3].ToString());
                        }

                        // The raw XML is logged on both conversion outcomes, so the unparsed
                        // string is still available when parsing fails.
                        Log.Info("GetPrivacyPanelState Command Status String = " + szStatus + "\n");
                    }
                    else
                    {
                        Log.Error("privacyPanel.GetState : Return Status = " + bRetValue.ToString() +
                            " Support Status = " + szStatus);
                    }
                }
                else
                {
                    Log.Error("powerControl.IsCustomCapabilityAvailable : Return Status = " + bRetValue.ToString());
                }
            }
            catch (Exception ex)
            {
                // An XmlException from malformed status XML lands here too, because the parser
                // runs inside this try; the result is then 0.
                bRetValue = false;
                Log.Fatal("privacyPanel.GetState Exception Occurred. Exception Details = " + ex.ToString());
            }

            return iStatus;
        }

        /// <summary>
        /// Sets the state of the privacy panel. The acceptable states are strings ON and OFF only.
        /// </summary>
        /// <param name="iStatus">Integer indicating desired state</param>
        /// <returns>Boolean. False if privacyPanel.SetState or IsCustomCapabilityAvailable failed</returns>
        public bool SetPrivacyPanelState(int iStatus)
        {
            // The initial true is always replaced by the capability check before it is used.
            bool bRetValue = true;

            try
            {
                bRetValue = new PowerControl().IsCustomCapabilityAvailable();
                if (bRetValue)
                {
                    // Codes map to names through ConvertPrivacyPanelStateToString: 254 gives "ON"
                    // and 255 gives "OFF". An unmapped code such as 7 becomes "Invalid", which is
                    // still passed to SetState. Whether that is accepted is up to the SDK, and its
                    // status is what gets returned.
                    string szReturnState = ConvertPrivacyPanelStateToString(iStatus);
                    bRetValue = new PrivacyPanel().SetState(szReturnState);
                    Log.Info("privacyPanel.SetState                 : Return Status = " + bRetValue.ToString() + 
                        " Set Status = " + szReturnState);
                }
                else
                {
                    Log.Error("powerControl.IsCustomCapabilityAvailable : Return Status = " + bRetValue.ToString());
                }
            }
            catch (Exception ex)
            {
                // Exceptions from constructing either SDK object, or from SetState, give false.
                bRetValue = false;
                Log.Fatal("privacyPanel.SetState Exception Occurred. Exception Details = " + ex.ToString());
            }

            return bRetValue;
        }

        /// <summary>
        /// Returns the raw status word the SDK writes through its ref argument. It uses the same
        /// PowerControl capability gate as the privacy panel methods. The result is 0 when the
        /// capability is missing, when the call throws, or when the SDK writes nothing; the call's
        /// own status is only logged.
        /// </summary>
        public ulong GetSmartAdapterStatus()
        {
            bool bRetValue = false;
            ulong ulResult = 0;

            try
            {
                bRetValue = new PowerControl().IsCustomCapabilityAvailable();
                if (bRetValue)
                {
                    // ulResult is returned as is; any meaning of its bits is left to the SDK and
                    // the caller.
                    bRetValue = new SmartAdapter().GetStatus(ref ulResult);
                    Log.Info("smartAdapter.GetStatus                : Return Status = " + bRetValue.ToString() +
                        " Smart Adapter Status = " + ulResult.ToString());
                }
                else
                {
                    Log.Error("powerControl.IsCustomCapabilityAvailable : Return Status = " + bRetValue.ToString());
                }
            }
            catch (Exception ex)
            {
                bRetValue = false;
                Log.Fatal("smartAdapter.GetStatus Exception Occurred. Exception Details = " + ex.ToString());
            }
            return ulResult;
        }

        /// <summary>
        /// Converts the State into a string
        /// </summary>
        /// <param name="nState"></param>
        /// <returns>string.</returns>
        private string ConvertPrivacyPanelStateToString(int nState)
        { 
            string szStatus = string.Empty;

            // Inverse of ConvertPrivacyPanelStateToInt for the seven codes 0 and 250 to 255. For
            // example, 253 gives "MAX", and ConvertPrivacyPanelStateToInt("MAX") gives 253 back.
            switch (nState)
            {
                case 0:
                    szStatus = "NONE";
                    break;
                case 255:
                    szStatus = "OFF";
                    break;
                case 254:
                    szStatus = "ON";
                    break;
                case 253:
                    szStatus = "MAX";
                    break;
                case 252:
                    szStatus = "FSVENABLED";
                    break;
                case 251:
                    szStatus = "FSVDISABLED";
                    break;
                case 250:
                    szStatus = "RESERVED";
                    break;
                // Any other code, such as 1 or 249, yields "Invalid", a string
                // ConvertPrivacyPanelStateToInt would reject.
                default:
                    szStatus = "Invalid";
                    break;
            }

            // Every conversion is logged, including invalid ones, so an unexpected code passed to
            // SetPrivacyPanelState shows up here before the SDK call.
            Log.Info("ConvertPrivacyPanelStateToString : Return Status = " + szStatus +
                " State = " + nState.ToString());
            return szStatus;
        }
        
        /// <summary>
        /// Converts the state string into a int.
        /// Acceptable state strings are NONE, OFF, ON, MAX, FSVENABLED, FSVDISABLED, RESERVED
        /// </summary>
        /// <param name="szState"></param>
        /// <param name="nState"></param>
        /// <returns>Boolean. Returns False if failed to find a valid state string</returns>
        private bool ConvertPrivacyPanelStateToInt(string szState, ref int nState)
        {
            // Starts true and turns false only in the default case.
            bool bRetValue = true;
            // Trimming and upper-casing make the match lenient, so " on " and "On" both map to
            // 254. A null szState would throw NullReferenceException at Trim.
            switch (szState.Trim().ToUpper())
            {
                case "NONE":
                    nState = 0;
                    break;
                case "OFF":
                    nState = 255;
                    break;
                case "ON":
                    nState = 254;
                    break;
                case "MAX":
                    nState = 253;
                    break;
                case "FSVENABLED":
                    nState = 252;
                    break;
                case "FSVDISABLED":
                    nState = 251;
                    break;
                case "RESERVED":
                    nState = 250;
                    break;
                // On no match nState keeps the value the caller passed in, so the caller must
                // check the return value before using it. Example: "DIM" returns false with nState
                // unchanged.
                default:
                    bRetValue = false;
                    break;
            }

            // When conversion fails, the logged integer is therefore the caller's earlier value,
            // not a mapped one.
            Log.Info("ConvertPrivacyPanelStateToInt : Return Status = " + bRetValue.ToString() +
                " State (String) = " + szState +
                " State (Int) = " + nState.ToString());
            return bRetValue;
        }

        /// <summary>
        /// Converts the adjustment string into a int.
        /// Acceptable adjustment strings are NONE, DECREASE, INCREASE
        /// </summary>
        /// <param name="szAdjustment"></param>
        /// <param name="nAdjustment"></param>
        /// <returns>Boolean. Returns False if failed to find a valid adjustment string</returns>
        private bool ConvertPrivacyPanelAdjustmentToInt(string szAdjustment, ref int nAdjustment)
        {
            bool bRetValue = true;
            // Uses the same lenient matching as the state converter: " increase " maps to 255,
            // "decrease" to 254 and "none" to 0. Anything else returns false and leaves
            // nAdjustment unchanged.
            switch (szAdjustment.Trim().ToUpper())
            {
                case "NONE":
                    nAdjustment = 0;
                    break;
                case "DECREASE":
                    nAdjustment = 254;
                    break;
                case "INCREASE":
                    nAdjustment = 255;
                    break;
                default:
                    bRetValue = false;
                    break;
            }

            Log.Info("ConvertPrivacyPanelAdjustmentToInt : Return Status = " + bRetValue.ToString() +
                " Adjustment (String) = " + szAdjustment +
                " Adjustment (Int) = " + nAdjustment.ToString());
            return bRetValue;
        }

        /// <summary>
        /// Converts the output of PrivacyPanel.GetState() into data array
        /// </summary>
        /// <param name="xmlString">XML string returned by PrivacyPanel.GetState() </param>
        /// <param name="byteInputData">An array of bytes to store the converted value for state</param>
        /// <returns></returns>
        private bool ConvertPrivacyPanelStateOutputXmlToDataArray(string xmlString, byte[] byteInputData)
        {
            // Fixes the section name to "Output", so only Data elements under an Output child of
            // the root are read. Other sections in the same document are skipped.
            return ConvertPrivacyPanelStateXmlToDataArray(xmlString, "Output", byteInputData);
        }

        /// <summary>
        /// Converts the output of PrivacyPanel into data array. 
        /// Acceptable strings for state are NONE, OFF, ON, MAX, FSVENABLED, FSVDISABLED, RESERVED 
        /// Acceptable strings for adjustment are NONE, DECREASE, and INCREASE
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="strNodeType"></param>
        /// <param name="byteInputData">Must be a byte array of size 4</param>
        /// <returns></returns>
        private bool ConvertPrivacyPanelStateXmlToDataArray(string xmlString, string strNodeType, byte[] byteInputData)
        {
            // Starts false. A document with no State or Adjustment element under the chosen
            // section's Data therefore returns false and writes nothing.
            bool bRetValue = false;

            // A null or empty string, or an array of any length other than four, returns false
            // before any parsing.
            if (!string.IsNullOrEmpty(xmlString)
                && byteInputData.Length == 4)
            {
                // Both start at 0, so a document with only one of the two elements stores 0 for
                // the other. For example, State "OFF" alone gives bytes {255, 0}.
                int nState = 0;
                int nAdjustment = 0;
                // Tracks whether every State and Adjustment element seen so far converted. It
                // starts true so that the first failure alone decides.
                bool bAllConverted = true;

                // extract only the Data portion of the xml string
                XmlDocument doc = new XmlDocument();
                // With a null resolver, external references such as a DTD are not fetched while
                // the text is loaded.
                doc.XmlResolver = null;
                // LoadXml throws XmlException on malformed text. It is not caught here and
                // propagates to the caller.
                doc.LoadXml(xmlString);
                // Section and Data names are compared exactly and case-sensitively, so an "output"
                // element does not match "Output". Every matching section and Data element is
                // walked, not just the first.
                foreach (XmlNode mainNode in doc.DocumentElement.ChildNodes)
                {
                    if (mainNode.Name == strNodeType)
                    {
                        foreach (XmlNode childNode in mainNode.ChildNodes)
                        {
                            if (childNode.Name == "Data")
                            {
                                foreach (XmlNode subNode in childNode.ChildNodes)
                                {
                                    // Element names inside Data are upper-cased before matching,
                                    // so State and STATE both count. If several State elements
                                    // appear, nState ends with the last one that converted.
                                    switch (subNode.Name.Trim().ToUpper())
                                    {
                                        case "STATE":
                                            // Any State or Adjustment element that does not
                                            // convert makes the result false, whatever follows
                                            // it, and then nothing is stored in the array.
                                            bRetValue = ConvertPrivacyPanelStateToInt(subNode.InnerText, ref nState);
                                            bAllConverted &= bRetValue;
                                            break;
                                        case "ADJUSTMENT":
                                            bRetValue = ConvertPrivacyPanelAdjustmentToInt(subNode.InnerText, ref nAdjustment);
                                            bAllConverted &= bRetValue;
                                            break;
                                        // Other elements under Data are ignored and do not affect
                                        // the result.
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Store the final xml data
                bRetValue &= bAllConverted;
                // bRetValue here is the last conversion's result ANDed with bAllConverted, so it
                // is true only when at least one element was seen and every one converted. Trace:
                // State "ON" followed by Adjustment "UP" gives false, and the array stays as it
                // was.
                if (bRetValue == true)
                {
                    // Masking with 0xFF keeps the low byte. Every mapped value lies in 0 to 255,
                    // so 254 is stored as 254 unchanged.
                    byteInputData[0] = (byte)(0xFF & nState);
                    byteInputData[1] = (byte)(0xFF & nAdjustment);
                }
            }

            return bRetValue;
        }


        /// <summary>
        /// Dummy function used to register this dll in regfree com era books on Win10.
        /// </summary>
        public void RegFreeCOMHello(string message)
        {
        }
    }
}
