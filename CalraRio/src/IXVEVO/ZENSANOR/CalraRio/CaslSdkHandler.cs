/*
 * Exposes a COM-visible facade that forwards each query or setting to a new SDK command object
 * (Platform, HotKeys, PowerControl, PrivacyPanel or SmartAdapter), logs the outcome through one
 * shared static log4net logger and returns a plain value. The USB-C getters each fetch a whole
 * USBTypeCInfo and return one field of it. Scan-code access first asks HotKeys whether single scan
 * codes are supported. Privacy panel and smart adapter calls run only when
 * PowerControl.IsCustomCapabilityAvailable returns true. Privacy panel state crosses the SDK as
 * keywords: the setter maps an int code to a keyword, and the getter parses an XML reply back into
 * codes. Each public wrapper except the empty RegFreeCOMHello catches every exception, logs it as
 * Fatal and returns its default, and the handler keeps no state of its own between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Reflection;
using Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands;
using log4net;



namespace IXVEVO.ZENSANOR.CalraRio
{
    /// <summary>
    /// This class provides wrapper methods for various IXVEVO BIOS API(s) called
    /// from the IXVEVO Fusion Agent
    /// </summary>
    [Guid("8FA1AED2-DE8C-49EF-802C-6D6A70FFCFF4")]
    [ComVisible(true)]
    public class CaslSdkHandler : ICaslSdkHandler
    {
        /// <summary>
        /// Returns the support flag filled in by Platform.GetUsbcSupported, not that call's status,
        /// which only goes to the log. It is false when the call throws or leaves the flag unset.
        /// </summary>
        public bool GetUsbcSupported()
        {
            bool retValue = false;
            bool usbcSupport = false;
            try
            {
                Platform platform = new Platform();
                // The SDK writes the support answer into usbcSupport through ref. retValue reports
                // only whether the query itself succeeded.
                retValue = platform.GetUsbcSupported(ref usbcSupport);
                Log.Info("platform.GetUsbcSupported             : Return Status = " + retValue.ToString() +
                         " Support Status = " + usbcSupport.ToString());
            }
            catch (Exception ex)
            {
                retValue = false;
                Log.Fatal("platform.GetUsbcSupported Exception Occurred. Exception Details = " + ex.ToString());
            }
            return usbcSupport;
        }
        /// <summary>
        /// Returns the USB-C port count reported by the platform, or 0 when the configuration read
        /// fails or throws. Callers get 0 in both of those cases and also when the platform really
        /// reports 0. The getters below follow the same pattern, each with its own full
        /// configuration read.
        /// </summary>
        public int GetNumberOfUsbPorts()
        {
            int nusbTypeCNumPorts = 0;
            try
            {
                Platform platform = new Platform();
                // A new USBTypeCInfo is passed by ref for the SDK to fill. Its fields keep their
                // defaults unless the call succeeds.
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                // The field is copied only on success, so a failed read leaves the preset 0 as the
                // result.
                if(bSuccess)
                {
                    Log.Info("USBTypeCInfo.NumberOfPorts                  : " + usbTypeC.NumberOfPorts.ToString());
                    nusbTypeCNumPorts = usbTypeC.NumberOfPorts;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return nusbTypeCNumPorts;
        }

        /// <summary>
        /// Returns USBTypeCInfo.SizeOfPort from a new configuration read, or 0 on failure or
        /// exception.
        /// </summary>
        public int GetSizeOfUsbPort()
        {
            int usbTypeCSizeOfPorts = 0;
            try
            {
                Platform platform = new Platform();
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                if (bSuccess)
                {
                    Log.Info("USBTypeCInfo.SizeOfPort                  : " + usbTypeC.SizeOfPort.ToString());
                    usbTypeCSizeOfPorts = usbTypeC.SizeOfPort;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return usbTypeCSizeOfPorts;
        }

        /// <summary>
        /// Returns USBTypeCInfo.BasicUsbSupport from its own configuration read. It is false when
        /// the read fails or throws.
        /// </summary>
        public bool GetBasicUsbSupport()
        {
            bool usbTypeCBasicUSBSupport = false;
            try
            {
                Platform platform = new Platform();
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                if (bSuccess)
                {
                    Log.Info("USBTypeCInfo.BasicUsbSupport                  : " + usbTypeC.BasicUsbSupport.ToString());
                    usbTypeCBasicUSBSupport = usbTypeC.BasicUsbSupport;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return usbTypeCBasicUSBSupport;
        }

        /// <summary>
        /// Returns USBTypeCInfo.Usb31Gen2Support, or false when the configuration read fails or
        /// throws.
        /// </summary>
        public bool GetUsb31Gen2Support()
        {
            bool usbTypeCUSB31Gen2Support = false;
            try
            {
                Platform platform = new Platform();
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                if (bSuccess)
                {
                    Log.Info("USBTypeCInfo.Usb31Gen2Support                  : " + usbTypeC.Usb31Gen2Support.ToString());
                    usbTypeCUSB31Gen2Support = usbTypeC.Usb31Gen2Support;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return usbTypeCUSB31Gen2Support;
        }

        /// <summary>
        /// Returns USBTypeCInfo.UpstreamPowerDeliverySupport, or false when the configuration read
        /// fails or throws.
        /// </summary>
        public bool GetUsbUpstreamPowerDeliverySupport()
        {
            bool usbTypeCUpstreamPowerDeliverySupport = false;
            try
            {
                Platform platform = new Platform();
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                if (bSuccess)
                {
                    Log.Info("USBTypeCInfo.UpstreamPowerDeliverySupport                  : " + usbTypeC.UpstreamPowerDeliverySupport.ToString());
                    usbTypeCUpstreamPowerDeliverySupport = usbTypeC.UpstreamPowerDeliverySupport;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return usbTypeCUpstreamPowerDeliverySupport;
        }

        /// <summary>
        /// Returns USBTypeCInfo.DownstreamPowerDeliverySupport, or false when the configuration
        /// read fails or throws.
        /// </summary>
        public bool GetUsbDownstreamPowerDeliverySupport()
        {
            bool usbTypeCDownstreamPowerDeliverySupport = false;
            try
            {
                Platform platform = new Platform();
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                if (bSuccess)
                {
                    Log.Info("USBTypeCInfo.DownstreamPowerDeliverySupport                  : " + usbTypeC.DownstreamPowerDeliverySupport.ToString());
                    usbTypeCDownstreamPowerDeliverySupport = usbTypeC.DownstreamPowerDeliverySupport;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return usbTypeCDownstreamPowerDeliverySupport;
        }

        /// <summary>
        /// Returns USBTypeCInfo.DisplayPortSupport, or false when the configuration read fails or
        /// throws.
        /// </summary>
        public bool GetUsbDisplayPortSupport()
        {
            bool usbTypeCDisplayPortSupport = false;
            try
            {
                Platform platform = new Platform();
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                if (bSuccess)
                {
                    Log.Info("USBTypeCInfo.DisplayPortSupport                  : " + usbTypeC.DisplayPortSupport.ToString());
                    usbTypeCDisplayPortSupport = usbTypeC.DisplayPortSupport;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return usbTypeCDisplayPortSupport;
        }

        /// <summary>
        /// Returns USBTypeCInfo.ThunderboltSupport, or false when the configuration read fails or
        /// throws.
        /// </summary>
        public bool GetUsbThunderboltSupport()
        {
            bool usbTypeCThunderboltSupport = false;
            try
            {
                Platform platform = new Platform();
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                if (bSuccess)
                {
                    Log.Info("USBTypeCInfo.ThunderboltSupport                  : " + usbTypeC.ThunderboltSupport.ToString());
                    usbTypeCThunderboltSupport = usbTypeC.ThunderboltSupport;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return usbTypeCThunderboltSupport;
        }

        /// <summary>
        /// Returns USBTypeCInfo.DisplayPortLaneX2Support, or false when the configuration read
        /// fails or throws.
        /// </summary>
        public bool GetUsbDisplayPortLaneX2Support()
        {
            bool usbTypeCDisplayPortLaneX2Support = false;
            try
            {
                Platform platform = new Platform();
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                if (bSuccess)
                {
                    Log.Info("USBTypeCInfo.DisplayPortLaneX2Support                  : " + usbTypeC.DisplayPortLaneX2Support.ToString());
                    usbTypeCDisplayPortLaneX2Support = usbTypeC.DisplayPortLaneX2Support;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return usbTypeCDisplayPortLaneX2Support;
        }

        /// <summary>
        /// Returns USBTypeCInfo.DisplayPortLaneX4Support, or false when the configuration read
        /// fails or throws.
        /// </summary>
        public bool GetUsbDisplayPortLaneX4Support()
        {
            bool usbTypeCDisplayPortLaneX4Support = false;
            try
            {
                Platform platform = new Platform();
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                if (bSuccess)
                {
                    Log.Info("USBTypeCInfo.DisplayPortLaneX4Support                  : " + usbTypeC.DisplayPortLaneX4Support.ToString());
                    usbTypeCDisplayPortLaneX4Support = usbTypeC.DisplayPortLaneX4Support;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return usbTypeCDisplayPortLaneX4Support;
        }

        /// <summary>
        /// Returns USBTypeCInfo.MaxUpstreamPower as the SDK reports it, with no unit conversion, or
        /// 0 when the read fails or throws.
        /// </summary>
        public int GetUsbMaxUpstreamPower()
        {
            int retUsbTypeCMaxUpstreamPower = 0;
            try
            {
                Platform platform = new Platform();
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                if (bSuccess)
                {
                    Log.Info("USBTypeCInfo.MaxUpstreamPower                  : " + usbTypeC.MaxUpstreamPower.ToString());
                    retUsbTypeCMaxUpstreamPower = usbTypeC.MaxUpstreamPower;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return retUsbTypeCMaxUpstreamPower;
        }

        /// <summary>
        /// Returns USBTypeCInfo.MaxDownstreamPower unchanged from the SDK, or 0 when the read fails
        /// or throws.
        /// </summary>
        public int GetUsbMaxDownstreamPower()
        {
            int retUsbTypeCMaxDownstreamPower = 0;
            try
            {
                Platform platform = new Platform();
                USBTypeCInfo usbTypeC = new USBTypeCInfo();
                bool bSuccess = platform.GetUSBCConfiguration(ref usbTypeC);
                Log.Info("Platform::GetUSBCConfiguration() return status: " + bSuccess.ToString());
                if (bSuccess)
                {
                    Log.Info("USBTypeCInfo.MaxDownstreamPower                  : " + usbTypeC.MaxDownstreamPower.ToString());
                    retUsbTypeCMaxDownstreamPower = usbTypeC.MaxDownstreamPower;
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Platform::GetUSBCConfiguration Exception Occurred. Exception Details = " + ex.ToString());
            }
            return retUsbTypeCMaxDownstreamPower;
        }


        /// <summary>
        /// Returns the support flag written by HotKeys.GetSingleScanCodeSupported. The call's own
        /// status is logged but not returned, so a failed query yields false.
        /// </summary>
        public bool GetSingleScanCodeSupported()
        {
            bool retValue = false;
            bool scanCodeValue = false;
            try
            {
                HotKeys hotKeys = new HotKeys();
                retValue = hotKeys.GetSingleScanCodeSupported(ref scanCodeValue);
                Log.Info("hotKeys.GetSingleScanCodeSupported    : Return Status = " + retValue.ToString() +
                                                           " Support Status = " + scanCodeValue.ToString());
            }
            catch (Exception ex)
            {
                retValue = false;
                Log.Fatal("hotKeys.GetSingleScanCodeSupported Exception Occurred. Exception Details = " + ex.ToString());
            }
            return scanCodeValue;
        }

        /// <summary>
        /// Reads the single scan code only after two checks pass: the support query must succeed
        /// and must also report support. If either check fails, both failures are logged as errors
        /// and the method returns 0. The same 0 is returned when an exception is thrown.
        /// </summary>
        public ulong GetSingleScanCode()
        {
            bool retValue = false;
            ulong scanCodeValue = 0;
            try
            {
                HotKeys hotKeys = new HotKeys();
                bool scanCodeSupportStatus = false;
                retValue = hotKeys.GetSingleScanCodeSupported(ref scanCodeSupportStatus);
                // Both the query status and the support flag must be true before GetSingleScanCode
                // is called. The two else branches log the same fields and differ only in which
                // check failed.
                if (retValue == true)
                {
                    if (scanCodeSupportStatus == true)
                    {
                        retValue = hotKeys.GetSingleScanCode(ref scanCodeValue);
                        Log.Info("hotKeys.GetSingleScanCode             : Return Status = " + retValue.ToString() +
                                                                   " Single Scan Code Value Get = " + scanCodeValue.ToString());
                    }
                    else
                    {
                        Log.Error("hotKeys.GetSingleScanCodeSupported    : Return Status = " + retValue.ToString() +
                                                                    " Support Status = " + scanCodeSupportStatus.ToString());
                    }
                }
                else
                {
                    Log.Error("hotKeys.GetSingleScanCodeSupported    : Return Status = " + retValue.ToString() +
                                                                " Support Status = " + scanCodeSupportStatus.ToString());
                }
            }
            catch (Exception ex)
            {
                retValue = false;
                Log.Fatal("hotKeys.GetSingleScanCode Exception Occurred. Exception Details = " + ex.ToString());
            }
            return scanCodeValue;
        }

        /// <summary>
        /// Writes a scan code through HotKeys, gated on the same two-step support check as
        /// GetSingleScanCode. It returns true only when the check passes and SetSingleScanCode
        /// itself reports success.
        /// </summary>
        public bool SetSingleScanCode(ulong ulSingleScanCode)
        {
            bool retValue = false;
            try
            {
                HotKeys hotKeys = new HotKeys();
                bool scanCodeSupportStatus = false;
                retValue = hotKeys.GetSingleScanCodeSupported(ref scanCodeSupportStatus);
                if (retValue == true)
                {
                    // Reset so that a query that succeeds while reporting no support returns false
                    // and does not carry over the query's true status. For example, a query status
                    // of true with a support flag of false returns false, and the error log then
                    // shows a return status of False.
                    retValue = false;
                    if (scanCodeSupportStatus == true)
                    {
                        retValue = hotKeys.SetSingleScanCode(ulSingleScanCode);
                        Log.Info("hotKeys.SetSingleScanCode             : Return Status = " + retValue.ToString() +
                                                                   " Single Scan Code Value Set = " + ulSingleScanCode.ToString());
                    }
                    else
                    {
                        Log.Error("hotKeys.GetSingleScanCodeSupported    : Return Status = " + retValue.ToString() +
                                                                    " Support Status = " + scanCodeSupportStatus.ToString());
                    }
                }
                else
                {
                    Log.Error("hotKeys.GetSingleScanCodeSupported    : Return Status = " + retValue.ToString() +
                                                                " Support Status = " + scanCodeSupportStatus.ToString());
                }
            }
            catch (Exception ex)
            {
                retValue = false;
                Log.Fatal("hotKeys.SetSingleScanCode Exception Occurred. Exception Details = " + ex.ToString());
            }
            return retValue;
        }

        /// <summary>
        /// Returns whatever value HotKeys.GetLastHotKey writes through ref, whatever its status. It
        /// is 0 when the call throws before writing.
        /// </summary>
        public ulong GetLastHotKey()
        {
            bool retValue = false;
            ulong lastHotKeyValue = 0;
            try
            {
                HotKeys hotKeys = new HotKeys();
                retValue = hotKeys.GetLastHotKey(ref lastHotKeyValue);
                Log.Info("hotKeys.GetLastHotKey                 : Return Status = " + retValue.ToString() +
                                                           " Last Hotkey Value = " + lastHotKeyValue.ToString());
            }
            catch (Exception ex)
            {
                retValue = false;
                Log.Fatal("hotKeys.GetLastHotKey Exception Occurred. Exception Details = " + ex.ToString());
            }
            return lastHotKeyValue;
        }

        /*
        * The output of the GET capability is different from the
        * "actual" value. So we need to convert the strings in the xml output
        * provided by the GET capability to the integer "actual" values
        */
        public int GetPrivacyPanelState()
        {
            // Returns the privacy panel state code taken from the first byte decoded from the XML
            // reply of PrivacyPanel.GetState. It returns 0 when the capability check, GetState or
            // the decoding fails, or when anything throws, including malformed XML from LoadXml.
            // For example, an Output/Data/State of "ON" decodes to 0xfe, so the method returns
            // 254.
            bool retValue = false;
            // InputOutputDataBytes.Bytes0 is 0, the value returned on every failure path.
            int nStatus = (int)InputOutputDataBytes.Bytes0;
            string szOutputXml = string.Empty;
            try
            {
                PowerControl powerControl = new PowerControl();
                // The privacy panel is queried only when this capability check passes; otherwise
                // the error is logged and 0 is returned.
                retValue = powerControl.IsCustomCapabilityAvailable();
                if (retValue == true)
                {
                    PrivacyPanel privacyPanel = new PrivacyPanel(); ;
                    retValue = privacyPanel.GetState(ref szOutputXml);
                    if (retValue == true)
                    {
                        Log.Debug("privacyPanel.GetState                : Return Status = " + retValue.ToString() +
                                                                   " Support Status = " + szOutputXml);
                        // The decoder accepts only a buffer of exactly Bytes4 (4) bytes and
                        // returns false for any other length. It fills only indices 0 and 1, so
                        // bytes 2 and 3 stay 0.
                        byte[] inputData = new byte[(int)InputOutputDataBytes.Bytes4];
                        retValue = ConvertPrivacyPanelStateOutputXmlToDataArray(szOutputXml, inputData);
                        if (retValue == true)
                        {
                            // Only the state byte is returned. The adjustment code in byte 1
                            // appears only in the log line.
                            nStatus = inputData[0];
                            Log.Info("privacyPanel.GetState                 : Return Status = " + retValue.ToString() +
                                                                       " Privacy Panel Status = " + nStatus.ToString() +
                                                                       " outputData[0] = " + inputData[0].ToString() +
                                                                       " outputData[1] = " + inputData[1].ToString() +
                                                                       " outputData[2] = " + inputData[2].ToString() +
                                                                       " outputData[3] = " + inputData[3].ToString());
                        }
                        else
                        {
                            Log.Error("ConvertPrivacyPanelStateOutputXmlToDataArray : Return Status = " + retValue.ToString() +
                                                                               " outputData[0] = " + inputData[0].ToString() +
                                                                               " outputData[1] = " + inputData[1].ToString() +
                                                                               " outputData[2] = " + inputData[2].ToString() +
                                                                               " outputData[3] = " + inputData[3].ToString());
                        }

                        Log.Info("GetPrivacyPanelState Command Status String = " + szOutputXml + "\n");
                    }
                    else
                    {
                        Log.Error("privacyPanel.GetState : Return Status = " + retValue.ToString() +
                                                    " Support Status = " + szOutputXml);
                    }
                }
                else
                {
                    Log.Error("powerControl.IsCustomCapabilityAvailable : Return Status = " + retValue.ToString());
                }
            }
            catch (Exception ex)
            {
                retValue = false;
                Log.Fatal("privacyPanel.GetState Exception Occurred. Exception Details = " + ex.ToString());
            }
            return nStatus;
        }

        /// <summary>
        /// Sends a privacy panel state to the SDK as a keyword produced by
        /// ConvertPrivacyPanelStateToString, after the same capability check the getter uses. For
        /// example, iStatus 0xfd is sent as "MAX". The result is SetState's status, false when the
        /// capability is unavailable, or false on exception.
        /// </summary>
        public bool SetPrivacyPanelState(int iStatus)
        {
            bool retValue = true;
            try
            {
                PowerControl powerControl = new PowerControl();
                retValue = powerControl.IsCustomCapabilityAvailable();
                if (retValue == true)
                {
                    // An unmapped code becomes "Invalid", and that string is still passed to
                    // SetState. Its outcome then depends on the SDK's reply.
                    string szInput = ConvertPrivacyPanelStateToString(iStatus);
                    PrivacyPanel privacyPanel = new PrivacyPanel();
                    retValue = privacyPanel.SetState(szInput);
                    Log.Info("privacyPanel.SetState                 : Return Status = " + retValue.ToString() +
                                                               " Set Status = " + szInput);
                }
                else
                {
                    Log.Error("powerControl.IsCustomCapabilityAvailable : Return Status = " + retValue.ToString());
                }
            }
            catch (Exception ex)
            {
                retValue = false;
                Log.Fatal("privacyPanel.SetState Exception Occurred. Exception Details = " + ex.ToString());
            }
            return retValue;
        }

        /// <summary>
        /// Returns the status value that SmartAdapter.GetStatus writes through ref, whatever that
        /// call's status. It returns 0 when the custom capability is unavailable or an exception is
        /// thrown.
        /// </summary>
        public ulong GetSmartAdapterStatus()
        {
            bool retValue = false;
            ulong adapterStatus = 0;
            try
            {
                PowerControl powerControl = new PowerControl();
                retValue = powerControl.IsCustomCapabilityAvailable();
                if (retValue == true)
                {
                    SmartAdapter smartAdapter = new SmartAdapter();
                    retValue = smartAdapter.GetStatus(ref adapterStatus);
                    Log.Info("smartAdapter.GetStatus                : Return Status = " + retValue.ToString() +
                                                               " Smart Adapter Status = " + adapterStatus.ToString());
                }
                else
                {
                    Log.Error("powerControl.IsCustomCapabilityAvailable : Return Status = " + retValue.ToString());
                }
            }
            catch (Exception ex)
            {
                retValue = false;
                Log.Fatal("smartAdapter.GetStatus Exception Occurred. Exception Details = " + ex.ToString());
            }
            return adapterStatus;
        }

        /// <summary>
        /// Maps a state code to the keyword PrivacyPanel.SetState takes. The mapping is the inverse
        /// of ConvertPrivacyPanelStateToInt for the seven listed codes, so for example 0xfe becomes
        /// "ON" and "ON" becomes 0xfe again.
        /// </summary>
        private string ConvertPrivacyPanelStateToString(int nState)
        {
            string szReturnValue = string.Empty;
            switch (nState)
            {
                case 0x0:
                    szReturnValue = "NONE";
                    break;
                case 0xff:
                    szReturnValue = "OFF";
                    break;
                case 0xfe:
                    szReturnValue = "ON";
                    break;
                case 0xfd:
                    szReturnValue = "MAX";
                    break;
                case 0xfc:
                    szReturnValue = "FSVENABLED";
                    break;
                case 0xfb:
                    szReturnValue = "FSVDISABLED";
                    break;
                case 0xfa:
                    szReturnValue = "RESERVED";
                    break;
                // Codes outside the table, such as 1 or 0x100, fall through to "Invalid".
                // ConvertPrivacyPanelStateToInt would not map that keyword back.
                default:
                    szReturnValue = "Invalid";
                    break;
            }
            Log.Info("ConvertPrivacyPanelStateToString : Return Status = " + szReturnValue +
                                                  " State = " + nState.ToString());
            return szReturnValue;
        }

        /// <summary>
        /// Maps a state keyword to its code, ignoring surrounding whitespace and letter case, so "
        /// on " gives 0xfe. It returns false for an unknown keyword.
        /// </summary>
        private bool ConvertPrivacyPanelStateToInt(string szState, ref int nState)
        {
            bool bSuccess = true;
            switch (szState.Trim().ToUpper())
            {
                case "NONE":
                    nState = 0x0;
                    break;
                case "OFF":
                    nState = 0xff;
                    break;
                case "ON":
                    nState = 0xfe;
                    break;
                case "MAX":
                    nState = 0xfd;
                    break;
                case "FSVENABLED":
                    nState = 0xfc;
                    break;
                case "FSVDISABLED":
                    nState = 0xfb;
                    break;
                case "RESERVED":
                    nState = 0xfa;
                    break;
                // On an unknown keyword nState is not written, so the caller's previous value
                // survives and is what the log line prints.
                default:
                    bSuccess = false;
                    break;
            }
            Log.Info("ConvertPrivacyPanelStateToInt : Return Status = " + bSuccess.ToString() +
                                               " State (String) = " + szState +
                                               " State (Int) = " + nState.ToString());
            return bSuccess;
        }

        /// <summary>
        /// Maps an adjustment keyword (NONE, DECREASE or INCREASE) to 0x0, 0xfe or 0xff, trimmed
        /// and case-insensitive. It returns false and leaves nAdjustment unchanged for anything
        /// else.
        /// </summary>
        private bool ConvertPrivacyPanelAdjustmentToInt(string szAdjustment, ref int nAdjustment)
        {
            bool bSuccess = true;
            switch (szAdjustment.Trim().ToUpper())
            {
                case "NONE":
                    nAdjustment = 0x0;
                    break;
                case "DECREASE":
                    nAdjustment = 0xfe;
                    break;
                case "INCREASE":
                    nAdjustment = 0xff;
                    break;
                default:
                    bSuccess = false;
                    break;
            }
            Log.Info("ConvertPrivacyPanelAdjustmentToInt : Return Status = " + bSuccess.ToString() +
                                                    " Adjustment (String) = " + szAdjustment +
                                                    " Adjustment (Int) = " + nAdjustment.ToString());
            return bSuccess;
        }

        /// <summary>
        /// Binds the generic decoder to the "Output" section of the reply. That node name is
        /// matched case-sensitively.
        /// </summary>
        private bool ConvertPrivacyPanelStateOutputXmlToDataArray(string xmlString, byte[] byteInputData)
        {
            return ConvertPrivacyPanelStateXmlToDataArray(xmlString, "Output", byteInputData);
        }
        /// <summary>
        /// Walks root children named strNodeType, then their "Data" children, and reads the STATE
        /// and ADJUSTMENT leaves; element names are case-sensitive except for the leaves. bSuccess
        /// needs at least one such leaf, and any leaf that does not convert makes it false.
        /// </summary>
        private bool ConvertPrivacyPanelStateXmlToDataArray(string xmlString, string strNodeType, byte[] byteInputData)
        {
            bool bSuccess = false;
            // Returns false without parsing when the XML is null or empty, or when the buffer
            // length is not 4.
            if (!string.IsNullOrEmpty(xmlString) && byteInputData.Length == (int)InputOutputDataBytes.Bytes4)
            {
                int state = 0;
                int adjustment = 0;
                bool allConverted = true;

                XmlDocument doc = new XmlDocument();
                // With no resolver, the parser does not load external resources such as DTDs or
                // entities referenced by the reply.
                doc.XmlResolver = null;
                // LoadXml throws on malformed text. This method does not catch it, so the
                // exception reaches the caller's catch block.
                doc.LoadXml(xmlString);

                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.Name == strNodeType)
                    {
                        foreach (XmlNode nodeChild in node.ChildNodes)
                        {
                            if (nodeChild.Name == "Data")
                            {
                                foreach (XmlNode nodeChildChild in nodeChild.ChildNodes)
                                {
                                    switch (nodeChildChild.Name.Trim().ToUpper())
                                    {
                                        case "STATE":
                                            // bSuccess takes the result of the most recent leaf
                                            // only. allConverted records whether any leaf failed,
                                            // and the two are combined after the loop.
                                            bSuccess = ConvertPrivacyPanelStateToInt(nodeChildChild.InnerText, ref state);
                                            allConverted &= bSuccess;
                                            break;
                                        case "ADJUSTMENT":
                                            bSuccess = ConvertPrivacyPanelAdjustmentToInt(nodeChildChild.InnerText, ref adjustment);
                                            allConverted &= bSuccess;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Trace: State "on" with Adjustment "increase" gives true, with state 0xfe and
                // adjustment 0xff. State "dim" makes allConverted false, so the result is false.
                // No STATE or ADJUSTMENT leaf at all leaves bSuccess at its initial false.
                bSuccess &= allConverted;
                if (bSuccess)
                {
                    // Both codes are at most 0xff, so the masks keep their full values. A leaf
                    // that is absent contributes 0 to its byte.
                    byteInputData[0] = (byte)(0xff & state);
                    byteInputData[1] = (byte)(0xff & adjustment);
                }
            }
            return bSuccess;
        }

		/// <summary>
		/// Present to satisfy ICaslSdkHandler. It does nothing with the message and returns at
		/// once.
		/// </summary>
		public void RegFreeCOMHello(string message)
		{
		}

        /// <summary>
        /// Shared by every instance. Because the initializer runs inside the static constructor,
        /// DeclaringType resolves to CaslSdkHandler, so the logger is named after this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    /// <summary>
    /// Within this class, Bytes0 serves as the default privacy panel status, and Bytes4 sets the
    /// required length of the decode buffer.
    /// </summary>
    internal enum InputOutputDataBytes
    {
        Bytes0 = 0,
        Bytes1 = 1,
        Bytes4 = 4,
        Bytes6 = 6,
        Bytes8 = 8,
        Bytes128 = 128
    }

}
