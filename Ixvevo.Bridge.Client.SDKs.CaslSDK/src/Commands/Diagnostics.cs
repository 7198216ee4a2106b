/*
 * Runs a battery functional test and firmware queries, using WMI for BIOS settings, firmware
 * commands and device lists, and SMBIOS strings for system identity. GetBatteryTest drives the
 * main path: it loads SMBIOS identity into static fields, reads BIOS battery settings, samples
 * battery data twice around an optional ten-second wait, rejects implausible data, decides whether
 * a charge test may run, and fills the three structures passed by reference. Each asynchronous
 * helper is run through Task.Run and blocked on with Wait, so every public method is synchronous.
 * The warranty and charge-control methods each send one firmware command and treat a returnCode of
 * 0 as success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json.Linq;
using Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper;
using Ixvevo.Bridge.Client.SDKs.SmbiosSDK;
using Ixvevo.Bridge.Client.SDKs.WMISDK;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands
{
    /// <summary>
    /// Every field of the class is static, so one GetSMBIOSInformation call updates the cached
    /// identity for all instances, and a later call overwrites an earlier one. Dispose calls
    /// WMIHelper.CloseWMIConnection, a static helper, and does no other cleanup.
    /// </summary>
    public class Diagnostics : IDisposable
    {
        private static object utilHelper;
        /// <summary>
        /// Holds the family group ordinal that GetSMBIOSInformation computes from FamilyID through
        /// GetFamilyType. It is 0 until that first call, and 12 when the ID matches no constant.
        /// </summary>
        private static int FamilyType;

        //Current header File Definitions.
        private enum HP_SMBIOS_FAMILY
        {
            //these are the most common product family information.They are defined for the convenience of writing portable code.
            HP_FAMILY_UNKNOWN,
            /// <summary>
            /// Members take default ordinals counted from 0: the unknown group is 0, this one 1,
            /// the consumer notebook group 2, and so on up to 12 for the last member.
            /// LogFamilyNameString and FamilyType compare against these ordinals as plain ints, so
            /// inserting a member shifts every later number.
            /// </summary>
            HP_FAMILY_BUSINESS_NB,
            HP_FAMILY_CONSUMER_NB,
            HP_FAMILY_BUSINESS_PC,
            HP_FAMILY_CONSUMER_PC,
            HP_FAMILY_WORKSTATION,
            HP_FAMILY_RPOS,
            HP_FAMILY_MOBILITY,
            HP_FAMILY_THINCLIENT,
            HP_FAMILY_TABLET,
            HP_FAMILY_MOBILE_THINCLIENT,
            HP_FAMILY_PANGU,
            HP_FAMILY_MAX
        };

        /// <summary>
        /// These are the field indexes passed as the second argument to SMBiosHelper.ReadString.
        /// GetBIOSVersion reads (0, 5), GetProductName (1, 5), GetSystemID (2, 5) and GetFamilyID
        /// (1, 26). GetSystemID also uses TYPE_2_PRODUCT_NAME_INDEX, so changing that constant
        /// moves both the product-name and system-ID reads.
        /// </summary>
        private static int TYPE_2_BIOS_VERSION_INDEX = 5;
        private static int TYPE_2_PRODUCT_NAME_INDEX = 5;
        private static int TYPE_2_FAMILY_NAME_INDEX = 26;

        /// <summary>
        /// Cached SMBIOS identity shared by all instances. Each value starts as "N/A" and is
        /// replaced by GetSMBIOSInformation. GetBatteryTest reads SystemID again for the
        /// calibration type lookup and the IsPerseusCPC check, so it must be loaded before those
        /// steps.
        /// </summary>
        private static string SystemID = "N/A";
        private static string BiosVersion = "N/A";
        private static string FamilyID = "N/A";
        private static string ProductName = "N/A";

        //Include family String definitions
        private static string HP_SMBIOS_FAMILY_BUSINESS_NB = "103C_5336AN";
        /// <summary>
        /// GetFamilyType compares these family IDs with string.Equals, which is ordinal and
        /// case-sensitive. GetFamilyID upper-cases the SMBIOS value first, so these constants must
        /// stay upper case to match. Several of them map to the same group, which is why there are
        /// more constants than enum members.
        /// </summary>
        private static string HP_SMBIOS_FAMILY_CONSUMER_NB = "103C_5335KV";
        private static string HP_SMBIOS_FAMILY_CONSUMER_X_NB = "103C_5335NF";
        private static string HP_SMBIOS_FAMILY_CONSUMER_GAMING_NB = "103C_5335M7";
        private static string HP_SMBIOS_FAMILY_CONSUMER_PREMIUM_NB = "103C_5335M8";
        private static string HP_SMBIOS_FAMILY_PREMIUM_CNB = "103C_53357S";
        private static string HP_SMBIOS_FAMILY_BUSINESS_PC = "103C_53307F";
        private static string HP_SMBIOS_FAMILY_CONSUMER_PC = "103C_53316J";
        private static string HP_SMBIOS_FAMILY_CONSUMER_PC_1C17 = "103C_53311M";
        private static string HP_SMBIOS_FAMILY_CONSUMER_GAMING_PC = "103C_5331M5";
        private static string HP_SMBIOS_FAMILY_WORKSTATION = "103C_53335X";  //Workstations moving family
        private static string HP_SMBIOS_FAMILY_CONSUMER_GS = "103C_53342T";
        private static string HP_SMBIOS_FAMILY_RPOS = "103C_5330US";  //Retail Point of Sale (Back office only)
        private static string HP_SMBIOS_FAMILY_MOBILITY = "103C_53354T";  //Daytona (Recon 30 and 40)
        private static string HP_SMBIOS_FAMILY_THINCLIENT = "103C_53302C";  //Fixed Thin client model
        private static string HP_SMBIOS_FAMILY_MOBILE_THINCLIENT = "103C_53362C";  //Mobile Thin client model
        private static string HP_SMBIOS_FAMILY_TABLET = "103C_53374T";  //HP Pro Tablet (also known as the Daytona Tablets)
        private static string HP_SMBIOS_FAMILY_ELITEPAD = "103C_5337EZ";
        private static string HP_SMBIOS_FAMILY_PANGU = "S04";
        private static string HP_SMBIOS_FAMILY_CONSUMER_CHROMEBOOK = "103C_5335M6";
        private static string HP_SMBIOS_FAMILY_MOBILE_RPOS = "103C_5336US";


        /// <summary>
        /// CloseWMIConnection is static on WMIHelper, so this call does not depend on anything held
        /// by this instance.
        /// </summary>
        public void Dispose()
        {
            WMIHelper.CloseWMIConnection();
        }

        /// <summary>
        /// Reads the warranty date with a firmware read command (source 16, up to 128 bytes back)
        /// and converts the bytes to text with CaslSdkHelper. The conversion runs only once the
        /// year-digit format is known; that format is cached in a static on CaslSdkHelper, which
        /// SetWarranty shares. The method returns false when the command fails, the format can't be
        /// found, the conversion fails or anything throws. In those cases szWarranty keeps its
        /// incoming value unless the converter already wrote to it.
        /// </summary>
        public virtual bool GetWarranty(ref string szWarranty)
        {
            bool ret = false;

            try
            {
                // Task.Run followed by Wait turns the async WMI call into a blocking one. A fault
                // inside the task surfaces from Wait as an AggregateException and lands in the
                // catch below, so callers get false rather than an exception.
                Task<JObject> task = Task.Run(async () =>
                {
                    return await WMISDK.WMIHelper.ExecuteBiosWmiCommandAsync(Constants.BIOS_COMMAND_READ, 16, 0, null, 128);
                });

                task.Wait();

                // If the returnCode key is missing, the indexer gives a null token and the
                // ToObject call on it throws. That also ends in the catch and a false result.
                if (task.Result["returnCode"].ToObject<int>() == 0)
                {

                    //On first OrigIn get the Digits since they will not change.
                    if (CaslSdkHelper.eBiosFeatureWareantyYearDigits == InitializationType.NotInitialized)
                    {
                        //On first OrigIn get the Digits since they will not change.
                        bool boolFourDigits = false;
                        // The format is cached only when this query succeeds. If it fails, the
                        // state stays NotInitialized, this call returns false, and the next call
                        // tries the detection again.
                        if (CaslSdkHelper.GetFeatureWarrantyYearDigits(ref boolFourDigits))
                        {
                            if (boolFourDigits)
                                CaslSdkHelper.eBiosFeatureWareantyYearDigits = InitializationType.FourDigitsYear;
                            else
                                CaslSdkHelper.eBiosFeatureWareantyYearDigits = InitializationType.TwoDigitsYear;
                        }
                    }

                    // This check is repeated because the detection just above may have failed;
                    // without a known format the bytes are never converted.
                    if (CaslSdkHelper.eBiosFeatureWareantyYearDigits != InitializationType.NotInitialized)
                    {
                        // The converter's result becomes the method's result, so a command that
                        // returns code 0 can still yield false when its bytes don't convert.
                        ret = CaslSdkHelper.ConvertWarrantyArrayToString(task.Result["returnData"].ToObject<byte[]>(), ref szWarranty);
                    }
                }
            }

            catch (Exception)
            {

            }

            return ret;
        }

        //Feature code that checks if the current time is within system's Peakshift hours. Refer to Axiom SSM document for more information. 
        private bool IfInPeakshift()
        {
            // IfInPeakshift returns true when today's window, taken from the XML returned by
            // PowerControl.GetPeakShift, contains the current local time. Any lookup that finds
            // nothing leaves the result false: a failed query, no element for the weekday, or a
            // missing schedule, start or stop node. Parse errors are logged and also give false.
            // The result is logged on every call.
            bool PeakShifting = false;

            PowerControl powerControl = new PowerControl();

            try
            {
                //get peakshift info from the system
                string peakshiftInfo = string.Empty;
                // The XML is searched by element name, so it must contain an element named after
                // the English DayOfWeek value, such as Monday. That element's first child must
                // hold the start and stop nodes, in that order.
                if (powerControl.GetPeakShift(ref peakshiftInfo))
                {
                    // load elements in peakshift Xml file
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(peakshiftInfo);

                    // Retrieve Current WeekDay
                    DayOfWeek eCurrentDay = DateTime.Now.DayOfWeek;

                    // Parse the peakshift Xml document to see if current day has a peakshift schedule
                    XmlNode weekDayNode = xmlDoc.GetElementsByTagName(eCurrentDay.ToString())[0];
                    // XmlNodeList's indexer returns null for an index past the end instead of
                    // throwing. That is why each lookup here is null-checked rather than
                    // count-checked.
                    if (weekDayNode != null)
                    {
                        XmlNode scheduleNode = weekDayNode.ChildNodes[0];
                        if (scheduleNode != null)
                        {
                            // Get the peakshift Start Time and Stop Time
                            XmlNode startNode = scheduleNode.ChildNodes[0];
                            XmlNode stopNode = scheduleNode.ChildNodes[1];
                            if (startNode != null && stopNode != null)
                            {
                                // Convert or format the start and stop times to TimeSpan data type
                                TimeSpan startTime = TimeSpan.Parse(startNode.InnerText);
                                // TimeSpan.Parse accepts text such as "17:00" or "17:00:00". Any
                                // other text throws FormatException, which the catch turns into
                                // false after logging its message.
                                TimeSpan stopTime = TimeSpan.Parse(stopNode.InnerText);

                                // Get current time in the form of TimeSpan
                                TimeSpan currentTime = DateTime.Now.TimeOfDay;

                                // Compare the current time against the peakshift schedule, if it is within the peakshift period it will return true, else return false
                                PeakShifting = (currentTime >= startTime && currentTime <= stopTime) ? true : false;
                                // PeakShifting comes from inclusive comparisons at both ends. For
                                // a 17:00–21:00 window, 17:00 and 21:00 both count and 21:00:01
                                // does not. Only the first weekday element and its first schedule
                                // child are examined.
                                if (PeakShifting)
                                {
                                    BatteryTestWriteLog("Peakshift WeekDay: " + eCurrentDay.ToString() + "\n");
                                    BatteryTestWriteLog("Peakshift StartTime: " + startNode.InnerText + "\n");
                                    BatteryTestWriteLog("Peakshift StopTime: " + stopNode.InnerText + "\n");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                BatteryTestWriteLog("CheckIfInPeakshift ERROR: " + e.Message + "\n");
            }

            // GetBatteryTest can call this method twice in one run: once in the charge-test
            // condition and once while logging why that test was skipped. So the schedule may be
            // read twice and this line logged twice.
            BatteryTestWriteLog("InPeakshift?: " + PeakShifting.ToString() + "\n");
            return PeakShifting;
        }

        /// <summary>
        /// Writes a warranty date with a firmware write command (source 16, no return data). The
        /// date string is converted into a 6- or 8-byte buffer chosen by the cached year-digit
        /// format. If the format can't be found or the conversion fails, nothing is sent and the
        /// result is false. The result is true only when the command reports returnCode 0;
        /// exceptions are swallowed.
        /// </summary>
        public bool SetWarranty(string szWarranty)
        {
            bool ret = false;

            try
            {
                //On first OrigIn get the Digits since they will not change.
                if (CaslSdkHelper.eBiosFeatureWareantyYearDigits == InitializationType.NotInitialized)
                {
                    bool fourDigits = false;
                    if (CaslSdkHelper.GetFeatureWarrantyYearDigits(ref fourDigits))
                    {
                        if (fourDigits)
                            CaslSdkHelper.eBiosFeatureWareantyYearDigits = InitializationType.FourDigitsYear;
                        else
                            CaslSdkHelper.eBiosFeatureWareantyYearDigits = InitializationType.TwoDigitsYear;
                    }
                }

                //Make sure that it is correctly initialized
                if (CaslSdkHelper.eBiosFeatureWareantyYearDigits != InitializationType.NotInitialized)
                {

                    int command = Constants.BIOS_COMMAND_WRITE;
                    int sourceId = 16;  //Warranty Query!
                    int inputDataSize = 0;
                    byte[] InputData = null;
                    int returnDataSize = 0;

                    // The buffer is 8 bytes for four-digit years and 6 otherwise. inputDataSize is
                    // set to the same length because the command receives both the array and its
                    // size.
                    if (CaslSdkHelper.eBiosFeatureWareantyYearDigits == InitializationType.FourDigitsYear)
                    {
                        InputData = new byte[8];
                        inputDataSize = 8;
                    }
                    else
                    {
                        InputData = new byte[6];
                        inputDataSize = 6;
                    }

                    // The converter fills InputData in place, and the command is sent only when it
                    // reports success, so a date string that fails conversion is never written.
                    if (CaslSdkHelper.ConvertWarrantyDateStringToDataArray(szWarranty, InputData))
                    {
                        Task<JObject> task = Task.Run(async () =>
                        {
                            // A return size of 0 asks for no data back, so success depends only on
                            // the returnCode check below.
                            return await WMISDK.WMIHelper.ExecuteBiosWmiCommandAsync(command, sourceId, inputDataSize, InputData, returnDataSize);
                        });

                        task.Wait();

                        if (task.Result["returnCode"].ToObject<int>() == 0)
                        {
                            ret = true;
                        }

                    }
                }
            }

            catch
            {

            }

            return ret;
        }

        //Read Charge Control bitmask via legacy CMI/Brazos ACPI command interface
        public bool GetBatteryChargeControl(ref UInt64 ulBatteryChargeControl)
        {
            // Reads the charge-control bitmask (source 31) as 4 bytes and widens it into the
            // 64-bit ref argument with CaslSdkHelper.ConvertByteToWord. The ref value is written
            // only through that conversion, so after a failed command or an exception it keeps the
            // caller's value and the method returns false.
            bool ret = false;

            try
            {
                Task<JObject> task = Task.Run(async () =>
                {
                    return await WMISDK.WMIHelper.ExecuteBiosWmiCommandAsync(Constants.BIOS_COMMAND_READ, 31, 0, null, 4);
                });

                task.Wait();

                if (task.Result["returnCode"].ToObject<int>() == 0)
                {
                    ret = CaslSdkHelper.ConvertByteToWord(task.Result["returnData"].ToObject<byte[]>(), ref ulBatteryChargeControl);
                }
            }

            catch (Exception)
            {

            }

            return ret;
        }

        //Read Charge Control Override bitmask via legacy CMI/Brazos ACPI command interface
        public bool GetBatteryChargeControlOverride(ref UInt64 ulBatteryChargeControlOverride)
        {
            // Same flow as GetBatteryChargeControl, but reads the override bitmask at source 43.
            // Both read 4 bytes and use the same conversion helper.
            bool ret = false;

            try
            {
                Task<JObject> task = Task.Run(async () =>
                {
                    return await WMISDK.WMIHelper.ExecuteBiosWmiCommandAsync(Constants.BIOS_COMMAND_READ, 43, 0, null, 4);
                });

                task.Wait();

                if (task.Result["returnCode"].ToObject<int>() == 0)
                {
                    ret = CaslSdkHelper.ConvertByteToWord(task.Result["returnData"].ToObject<byte[]>(), ref ulBatteryChargeControlOverride);
                }
            }

            catch (Exception)
            {

            }

            return ret;
        }
        
        //Write Charge Control Override bitmask via legacy CMI/Brazos ACPI command interface
        public bool SetBatteryChargeControlOverride(UInt64 ulBatteryChargeControlOverride)
        {
            // Writes the override bitmask to source 43: CaslSdkHelper.ConvertWordToBytes packs the
            // 64-bit value into a 4-byte buffer, which is sent with a return size of 0. The result
            // is true only for returnCode 0; any exception, including one from the packing step,
            // yields false.
            bool bResult = false;

            try
            {
                Task<JObject> task = Task.Run(async () =>
                {
                    byte[] data = new byte[4];
                    int _data_size = 0;

                    // Packing runs inside the task, so an exception here reaches the caller
                    // through Wait and is caught the same way as a WMI failure.
                    CaslSdkHelper.ConvertWordToBytes(ulBatteryChargeControlOverride, data);

                    return await WMIHelper.ExecuteBiosWmiCommandAsync(Constants.BIOS_COMMAND_WRITE, 43, 4, data, _data_size);

                });

                task.Wait();

                if (task.Result["returnCode"].ToObject<int>() == 0)
                {
                    bResult = true;
                }
            }

            catch (Exception)
            {

            }

            return bResult;
        }

        //Write Charge Control bitmask via legacy CMI/Brazos ACPI command interface
        public bool SetBatteryChargeControl(UInt64 ulBatteryChargeControl)
        {
            // Counterpart of SetBatteryChargeControlOverride for the plain charge-control bitmask
            // at source 31, the same source GetBatteryChargeControl reads. The 4-byte packing and
            // the returnCode test are identical.
            bool bResult = false;

            try
            {
                Task<JObject> task = Task.Run(async () =>
                {
                    byte[] data = new byte[4];
                    int _data_size = 0;

                    CaslSdkHelper.ConvertWordToBytes(ulBatteryChargeControl, data);

                    return await WMIHelper.ExecuteBiosWmiCommandAsync(Constants.BIOS_COMMAND_WRITE, 31, 4, data, _data_size);

                });

                task.Wait();

                if (task.Result["returnCode"].ToObject<int>() == 0)
                {
                    bResult = true;
                }
            }

            catch (Exception)
            {

            }

            return bResult;
        }

        /// <summary>
        /// Returns the first string ReadString yields for (0, 5), or "N/A" when the list is empty
        /// or the read throws. Like the other SMBIOS getters, it never throws and never writes the
        /// static fields; GetSMBIOSInformation stores its result.
        /// </summary>
        private static async Task<string> GetBIOSVersion()
        {
            string BIOSVersion = "N/A";

            try
            {
                List<string> values = await SMBiosHelper.ReadString(0, TYPE_2_BIOS_VERSION_INDEX);
                if (values.Count > 0)
                {
                    BIOSVersion = values[0];
                }
            }

            catch (Exception)
            {

            }

            return BIOSVersion;

        }

        /// <summary>
        /// Returns the first string for (1, 5), else "N/A". The local ProductName hides the static
        /// field of the same name, so only the caller's assignment updates the cache.
        /// </summary>
        private static async Task<string> GetProductName()
        {
            string ProductName = "N/A";

            try
            {
                List<string> values = await SMBiosHelper.ReadString(1, TYPE_2_PRODUCT_NAME_INDEX);
                if (values.Count > 0)
                {

                    ProductName = values[0];
                }

            }

            catch (Exception)
            {

            }

            return ProductName;
        }

        /// <summary>
        /// Returns the first string for (2, 5), else "N/A". The local SystemID hides the static
        /// field, which GetSMBIOSInformation sets from the returned value.
        /// </summary>
        private static async Task<string> GetSystemID()
        {
            string SystemID = "N/A";

            try
            {
                List<string> values = await SMBiosHelper.ReadString(2, TYPE_2_PRODUCT_NAME_INDEX);
                if (values.Count > 0)
                {
                    SystemID = values[0];
                }
            }

            catch (Exception)
            {

            }

            return SystemID;

        }

        /// <summary>
        /// Reads the family string at (1, 26) and reduces it to a key GetFamilyType can match: the
        /// text before the first space, upper-cased. An empty result or an exception leaves "N/A",
        /// which GetFamilyType maps to the no-match ordinal 12.
        /// </summary>
        private static async Task<string> GetFamilyID()
        {
            string FamilyID = "N/A";

            try
            {
                List<string> values = await SMBiosHelper.ReadString(1, TYPE_2_FAMILY_NAME_INDEX);
                if (values.Count > 0)
                {
                    // For "abc_12 Some Model" the first space is at index 6, so Substring(0, 6)
                    // keeps "abc_12". A value without a space is kept whole.
                    FamilyID = values[0].IndexOf(" ") > -1 ? values[0].Substring(0, values[0].IndexOf(" ")) : values[0];
                    // Upper-casing is needed because the family constants are upper case and
                    // compared case-sensitively: "abc_12" becomes "ABC_12".
                    FamilyID = FamilyID.ToUpper();
                }
            }

            // Do-nothing catch for when hooking into a new platform that doesn't support the family type WMI command.
            catch (Exception)
            {

            }

            return FamilyID;

        }

        /// <summary>
        /// Completes with 1 without awaiting anything, so GetBatteryTest's BatteryCount is 1
        /// whenever this call succeeds. That count goes to every test-logic call and into
        /// BatteryVariables.
        /// </summary>
        private static async Task<int> GetBatteriesDetectedAsync()
        {
            return 1;
        }

        //This logic was pulled from WMS 4.0 BatteryTest.cs and it will provide
        //a determination as to whether or not we are dealing with reconciliation
        //hardware or conventional notebook hardware.
        private static bool IsPerseusCPC(string SystemID)
        {
            // IsPerseusCPC is true when SystemID equals one of three fixed four-character IDs;
            // CompareTo returns 0 for equal strings, so each test is an equality check.
            // GetBatteryTest uses it to turn off the charge test for battery indexes 1 and 2. A
            // null SystemID would throw, but the static field starts as "N/A".
            if (SystemID.CompareTo("8375") == 0 ||
                SystemID.CompareTo("8376") == 0 ||
                SystemID.CompareTo("8590") == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Logs a readable group name for a FamilyType ordinal. Only ordinals 1 through 10 have
        /// their own text; 0, 11, 12 and any other number fall to the final branch and are logged
        /// as unknown. GetSMBIOSInformation calls this right after computing FamilyType.
        /// </summary>
        public void LogFamilyNameString(int FamilyType)
        {
            if (FamilyType == (int)HP_SMBIOS_FAMILY.HP_FAMILY_BUSINESS_NB)
            {
                BatteryTestWriteLog("FamilyType: " + FamilyType.ToString() + " - Family Business Notebook.\n");
            }
            else if (FamilyType == (int)HP_SMBIOS_FAMILY.HP_FAMILY_CONSUMER_NB)
            {
                BatteryTestWriteLog("FamilyType: " + FamilyType.ToString() + " - Family Consumer Notebook.\n");
            }
            else if (FamilyType == (int)HP_SMBIOS_FAMILY.HP_FAMILY_BUSINESS_PC)
            {
                BatteryTestWriteLog("FamilyType: " + FamilyType.ToString() + " - Family Business PC.\n");
            }
            else if (FamilyType == (int)HP_SMBIOS_FAMILY.HP_FAMILY_CONSUMER_PC)
            {
                BatteryTestWriteLog("FamilyType: " + FamilyType.ToString() + " - Family Consumer PC.\n");
            }
            else if (FamilyType == (int)HP_SMBIOS_FAMILY.HP_FAMILY_WORKSTATION)
            {
                BatteryTestWriteLog("FamilyType: " + FamilyType.ToString() + " - Family Workstation.\n");
            }
            else if (FamilyType == (int)HP_SMBIOS_FAMILY.HP_FAMILY_RPOS)
            {
                BatteryTestWriteLog("FamilyType: " + FamilyType.ToString() + " - Family RPOS.\n");
            }
            else if (FamilyType == (int)HP_SMBIOS_FAMILY.HP_FAMILY_MOBILITY)
            {
                BatteryTestWriteLog("FamilyType: " + FamilyType.ToString() + " - Family Mobility.\n");
            }
            else if (FamilyType == (int)HP_SMBIOS_FAMILY.HP_FAMILY_THINCLIENT)
            {
                BatteryTestWriteLog("FamilyType: " + FamilyType.ToString() + " - Family Thin Client.\n");
            }
            else if (FamilyType == (int)HP_SMBIOS_FAMILY.HP_FAMILY_TABLET)
            {
                BatteryTestWriteLog("FamilyType: " + FamilyType.ToString() + " - Family Tablet.\n");
            }
            else if (FamilyType == (int)HP_SMBIOS_FAMILY.HP_FAMILY_MOBILE_THINCLIENT)
            {
                BatteryTestWriteLog("FamilyType: " + FamilyType.ToString() + " - Family Mobile Thin Client.\n");
            }
            else
            {
                BatteryTestWriteLog("FamilyType: " + FamilyType.ToString() + " - Family Unknown.\n");
            }
        }

        //This detection of the family type here is based on
        //the determinations made from WMS40\src\Common\HP_BIOSSMBIOS.c
        //file
        private static HP_SMBIOS_FAMILY GetFamilyType(string FamilyID)
        {
            // GetFamilyType maps a family ID to a group by exact, case-sensitive comparison
            // against the constants; the first match wins. Several IDs share a group: six reach
            // the consumer notebook group across three branches, three the consumer PC group, two
            // the retail group and two the business notebook group. Every path assigns a value, so
            // 0 is never returned; an unmatched ID, including "N/A", yields 12.
            HP_SMBIOS_FAMILY Family = HP_SMBIOS_FAMILY.HP_FAMILY_UNKNOWN;

            if (FamilyID.Equals(HP_SMBIOS_FAMILY_BUSINESS_NB))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_BUSINESS_NB;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_CONSUMER_NB) ||
                     FamilyID.Equals(HP_SMBIOS_FAMILY_PREMIUM_CNB) ||
                     FamilyID.Equals(HP_SMBIOS_FAMILY_CONSUMER_GAMING_NB) ||
                     FamilyID.Equals(HP_SMBIOS_FAMILY_CONSUMER_PREMIUM_NB))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_CONSUMER_NB;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_BUSINESS_PC))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_BUSINESS_PC;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_CONSUMER_PC) ||
                     FamilyID.Equals(HP_SMBIOS_FAMILY_CONSUMER_PC_1C17) ||
                     FamilyID.Equals(HP_SMBIOS_FAMILY_CONSUMER_GAMING_PC))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_CONSUMER_PC;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_WORKSTATION))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_WORKSTATION;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_CONSUMER_GS))
            {
                // This is a separate branch, but it assigns the same consumer notebook group as
                // the four IDs in the second branch.
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_CONSUMER_NB;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_RPOS) ||
                     FamilyID.Equals(HP_SMBIOS_FAMILY_MOBILE_RPOS))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_RPOS;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_MOBILITY))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_MOBILITY;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_THINCLIENT))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_THINCLIENT;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_MOBILE_THINCLIENT))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_MOBILE_THINCLIENT;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_TABLET))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_TABLET;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_ELITEPAD))
            {
                // Assigns the business notebook group, like the first branch, so two distinct IDs
                // share ordinal 1.
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_BUSINESS_NB;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_PANGU))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_PANGU;
            }
            else if (FamilyID.Equals(HP_SMBIOS_FAMILY_CONSUMER_X_NB))
            {
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_CONSUMER_NB;
            }
            else
            {
                // Unmatched IDs land here. LogFamilyNameString then logs ordinal 12 as unknown.
                Family = HP_SMBIOS_FAMILY.HP_FAMILY_MAX;
            }

            return Family;
        }

        /// <summary>
        /// Default ordinals 0 to 5 follow the listed order. GetBatteryHealthManager starts at 3,
        /// the unknown member. GetBatteryTest's final log treats 0 to 4 as having a captured option
        /// string and reads 1, 2 and 4 when narrowing the charge test.
        /// </summary>
        private enum HP_BAT_HEALTH_MAN_OPTIONS
        {
            HP_BAT_HEALTH_MAN_OPTIONS_BAT_MAX_DUR,
            HP_BAT_HEALTH_MAN_OPTIONS_BAT_HP_MAN,
            HP_BAT_HEALTH_MAN_OPTIONS_BAT_MAX_HEALTH,
            HP_BAT_HEALTH_MAN_OPTIONS_BAT_UNKNOWN,
            HP_BAT_HEALTH_MAN_OPTIONS_BAT_MINIMIZE_BATT_HEALTH,
            HP_BAT_HEALTH_MAN_OPTIONS_MAX
        };

        /// <summary>
        /// Ordinals are 0 not found, 1 enabled, 2 disabled and 3 for the last member. The extender
        /// and optimizer getters return these as uint, and a 0 makes GetBatteryTest fall back to
        /// the optimizer query.
        /// </summary>
        private enum HP_ADAPTIVE_BATTERY_RESULT
        {
            HP_ADAPTIVE_BATTERY_NOT_FOUND,
            HP_ADAPTIVE_BATTERY_ENABLED,
            HP_ADAPTIVE_BATTERY_DISABLED,
            HP_ADAPTIVE_BATTERY_MAX
        };

        /// <summary>
        /// Ordinals are 0 not found, 1 activated and 2 not activated. As with the enable result, a
        /// 0 from the extender status query makes GetBatteryTest ask for the optimizer status
        /// instead.
        /// </summary>
        private enum HP_ADAPTIVE_BATTERY_STATUS_RESULT
        {
            HP_ADAPTIVE_BATTERY_STATUS_NOT_FOUND,
            HP_ADAPTIVE_BATTERY_STATUS_ACTIVATED,
            HP_ADAPTIVE_BATTERY_STATUS_NOT_ACTIVATED,
            HP_ADAPTIVE_BATTERY_STATUS_MAX
        };

        // -------------------------------------------------------------------------------
        //Determine Non-HP Battery Based on CT Label
        //Support 2 bin files or 1 bin files in CT Label
        private int NonHPBatteryDetection(string BatteryCTLabel)
        {
            // NonHPBatteryDetection returns 1 when the CT label contains either of two fixed
            // substrings anywhere, otherwise 0. A null label would throw, and GetBatteryTest's
            // outer catch turns that into a false return.
            int BatDetective = 0;
            string strRecallBatt_Str = "0123456789ABCDE";
            string strRecallBatt_Str_SN = "20130128A2168-N";
            if ((BatteryCTLabel.Contains(strRecallBatt_Str)) || (BatteryCTLabel.Contains(strRecallBatt_Str_SN)))
            {
                BatDetective = 1;
            }
            return BatDetective;
        }

        private static async Task<int> WriteLog(string Message)
        {
            return 1;
        }

        /// <summary>
        /// Runs WriteLog synchronously through Task.Run and Wait. Any exception is swallowed and
        /// the return value is 1 in every case, so logging never interrupts a test.
        /// </summary>
        public int BatteryTestWriteLog(string Message)
        {
            try
            {
                // Write Message to the log file
                Task.Run(async () =>
                {
                    return await WriteLog(Message);
                }).Wait();
            }
            catch (Exception)
            {

            }

            return 1;
        }
        // -------------------------------------------------------------------------------
        private void DumpStatusWordToLog(ushort statusWord)
        {
            // DumpStatusWordToLog logs one line per set bit, from bit 15 down to bit 4; bits 0 to
            // 3 are not reported. For example, 0x00E0 has bits 7, 6 and 5 set and produces the
            // initialized, discharging and fully-charged lines. GetBatteryTest reads bits 12 and 5
            // of the same word for its own decisions.
            if ((statusWord & (1 << 15)) == (1 << 15))
            {
                BatteryTestWriteLog("   BATT_STATUS_OVER_CHARGED_ALARM - Bit Set \n");
            }

            if ((statusWord & (1 << 14)) == (1 << 14))
            {
                BatteryTestWriteLog("   BATT_STATUS_TERMINATE_CHARGE_ALARM - Bit Set \n");
            }

            if ((statusWord & (1 << 13)) == (1 << 13))
            {
                BatteryTestWriteLog("   BATT_STATUS_RESERVED_1 - Bit Set \n");
            }

            if ((statusWord & (1 << 12)) == (1 << 12))
            {
                BatteryTestWriteLog("   BATT_STATUS_OVER_TEMP_ALARM - Bit Set \n");
            }

            if ((statusWord & (1 << 11)) == (1 << 11))
            {
                BatteryTestWriteLog("   BATT_STATUS_TERMINATE_DISCHARGE_ALARM - Bit Set \n");
            }

            if ((statusWord & (1 << 10)) == (1 << 10))
            {
                BatteryTestWriteLog("   BATT_STATUS_RESERVED_2 - Bit Set \n");
            }

            if ((statusWord & (1 << 9)) == (1 << 9))
            {
                BatteryTestWriteLog("   BATT_STATUS_REMAINING_CAPACITY_ALARM - Bit Set \n");
            }

            if ((statusWord & (1 << 8)) == (1 << 8))
            {
                BatteryTestWriteLog("   BATT_STATUS_REMAINING_TIME_ALARM - Bit Set \n");
            }

            if ((statusWord & (1 << 7)) == (1 << 7))
            {
                BatteryTestWriteLog("   BATT_STATUS_INITIALIZED - Bit Set \n");
            }

            if ((statusWord & (1 << 6)) == (1 << 6))
            {
                BatteryTestWriteLog("   BATT_STATUS_DISCHARGING - Bit Set \n");
            }

            if ((statusWord & (1 << 5)) == (1 << 5))
            {
                BatteryTestWriteLog("   BATT_STATUS_FULLY_CHARGED - Bit Set \n");
            }

            if ((statusWord & (1 << 4)) == (1 << 4))
            {
                BatteryTestWriteLog("   BATT_STATUS_FULLY_DISCHARGED - Bit Set \n");
            }
        }

        /// <summary>
        /// Loads SystemID, BiosVersion, ProductName and FamilyID in that order and logs each, then
        /// derives FamilyType and logs its group. Each getter already returns "N/A" on its own
        /// failures, so these catches mostly cover task failures. When one fires, the static keeps
        /// its previous value: "N/A" on the first call, or an earlier run's value later.
        /// </summary>
        public void GetSMBIOSInformation()
        {
            try
            {
                Task<string> task = Task.Run(async () =>
                {
                    return await GetSystemID();
                });

                task.Wait();

                SystemID = task.Result;
            }
            catch (Exception)
            {
                BatteryTestWriteLog("GetSystemID() threw an exception \n");
            }

            BatteryTestWriteLog("SystemID: " + SystemID + "\n");

            try
            {
                Task<string> task = Task.Run(async () =>
                {
                    return await GetBIOSVersion();
                });

                task.Wait();

                BiosVersion = task.Result;
            }
            catch (Exception)
            {
                BatteryTestWriteLog("GetBIOSVersion() threw an exception \n");
            }

            BatteryTestWriteLog("BIOS Revision: " + BiosVersion + "\n");

            try
            {
                Task<string> task = Task.Run(async () =>
                {
                    return await GetProductName();
                });

                task.Wait();

                ProductName = task.Result;
            }
            catch (Exception)
            {
                BatteryTestWriteLog("GetBIOSVersion() threw an exception \n");
            }

            BatteryTestWriteLog("Product Name: " + ProductName + "\n");

            //WMI class implementation is not matured yet. Based on WMS40 code we can Get family type from SMBIOS T2.
            try
            {
                Task<string> task = Task.Run(async () =>
                {
                    return await GetFamilyID();
                });

                task.Wait();

                FamilyID = task.Result;
            }
            catch (Exception)
            {
                BatteryTestWriteLog("GetFamilyID() threw an exception\n");
            }


            BatteryTestWriteLog("FamilyID: " + FamilyID + "\n");
            // FamilyType is recomputed from whatever FamilyID holds, so a failed read still gives
            // a value: "N/A" or an unmatched ID yields 12.
            FamilyType = (int)GetFamilyType(FamilyID);

            LogFamilyNameString(FamilyType);
        }
        // -------------------------------------------------------------------------------
        private static async Task<IList<object>> GetWMIPropertyValue(string property, string wmiClass, string wmiNamespace, string filter)
        {
            // GetWMIPropertyValue fetches every value of one property from a WMI class and
            // converts the JArray into a list of objects. The helper receives filter before
            // namespace, the reverse of this method's own parameter order, so callers pass the
            // namespace third and the filter fourth.
            return (await WMIHelper.GetWmiPropertyMultiValuesAsync<JArray>(property, wmiClass, filter, wmiNamespace)).ToObject<IList<Object>>();
        }

        /// <summary>
        /// Counts Win32_PnPEntity devices whose DeviceId contains "PNP0C0A" and logs each match.
        /// The null filter applies no condition, so every PnP entity is scanned. On a failure the
        /// count reached so far is returned, which is 0 if the query itself failed.
        /// </summary>
        public uint GetSupportedBatteryCount()
        {
            string property = "DeviceId";
            string wmiClass = "Win32_PnPEntity";
            string wmiNamespace = "root\\CIMV2";
            uint batCountSupported = 0;
            try
            {
                Task<IList<object>> task = Task.Run(async () =>
                {
                    return await GetWMIPropertyValue(property, wmiClass, wmiNamespace, null);
                });

                task.Wait();

                IList<object> batCount = task.Result;

                for (int i = 0; i < batCount.Count; i++)
                {
                    // The match is a case-sensitive substring test on each value's text, so an ID
                    // such as ACPI\PNP0C0A\1 counts.
                    if (batCount[i].ToString().Contains("PNP0C0A"))
                    {
                        BatteryTestWriteLog("Found WMI Entry: " + batCount[i].ToString() + "\n");
                        batCountSupported++;
                    }
                }
            }
            catch (Exception)
            {
                BatteryTestWriteLog("GetSupportedBatteryCount() threw an exception \n");
            }

            return batCountSupported;

        }

        // -------------------------------------------------------------------------------
        public uint GetAdaptiveBatteryExtender()
        {
            // Reads the BIOS enumeration setting named Adaptive Battery Extender and reports which
            // option is selected; the selected option is the one preceded by an asterisk in the
            // value text. It returns 0 when the setting is missing, the query fails, or no value
            // contains either marker. The first value that holds a marker decides the result.
            string property = "Value";
            string wmiClass = "HPBIOS_BIOSEnumeration";
            string filter = "Name='Adaptive Battery Extender'";
            string wmiNamespace = "root\\HP\\InstrumentedBIOS";
            uint retValue = (uint)HP_ADAPTIVE_BATTERY_RESULT.HP_ADAPTIVE_BATTERY_NOT_FOUND;
            try
            {
                Task<IList<object>> task = Task.Run(async () =>
                {
                    return await GetWMIPropertyValue(property, wmiClass, wmiNamespace, filter);
                });

                task.Wait();

                IList<object> abe = task.Result;

                {
                    for (int i = 0; i < abe.Count; i++)
                    {
                        // For example, "Disable,*Enable" contains "*Enable" and gives 1, while
                        // "*Disable,Enable" gives 2. The enable test runs first, so a value
                        // holding both markers counts as enabled.
                        if (abe[i].ToString().Contains("*Enable"))
                        {
                            BatteryTestWriteLog("Adaptive Battery Extender: " + abe[i].ToString() + "\n");
                            retValue = (uint)HP_ADAPTIVE_BATTERY_RESULT.HP_ADAPTIVE_BATTERY_ENABLED;
                            break;
                        }
                        else if (abe[i].ToString().Contains("*Disable"))
                        {
                            BatteryTestWriteLog("Adaptive Battery Extender: " + abe[i].ToString() + "\n");
                            retValue = (uint)HP_ADAPTIVE_BATTERY_RESULT.HP_ADAPTIVE_BATTERY_DISABLED;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A query failure returns 0 with this log line. A query that returns no values
                // also returns 0, but without logging.
                BatteryTestWriteLog("GetAdaptiveBatteryExtender not found.\n");
            }
            return retValue;
        }

        /// <summary>
        /// Same logic as GetAdaptiveBatteryExtender, applied to the Adaptive Battery Optimizer
        /// setting. GetBatteryTest calls it only when the extender setting is not found, and stores
        /// either result in the same variable.
        /// </summary>
        public uint GetAdaptiveBatteryOptimizer()
        {
            string property = "Value";
            string wmiClass = "HPBIOS_BIOSEnumeration";
            string filter = "Name='Adaptive Battery Optimizer'";
            string wmiNamespace = "root\\HP\\InstrumentedBIOS";
            uint retValue = (uint)HP_ADAPTIVE_BATTERY_RESULT.HP_ADAPTIVE_BATTERY_NOT_FOUND;
            try
            {
                Task<IList<object>> task = Task.Run(async () =>
                {
                    return await GetWMIPropertyValue(property, wmiClass, wmiNamespace, filter);
                });

                task.Wait();

                IList<object> abe = task.Result;
                {
                    for (int i = 0; i < abe.Count; i++)
                    {
                        if (abe[i].ToString().Contains("*Enable"))
                        {
                            BatteryTestWriteLog("Adaptive Battery Optimizer: " + abe[i].ToString() + "\n");
                            retValue = (uint)HP_ADAPTIVE_BATTERY_RESULT.HP_ADAPTIVE_BATTERY_ENABLED;
                            break;
                        }
                        else if (abe[i].ToString().Contains("*Disable"))
                        {
                            BatteryTestWriteLog("Adaptive Battery Optimizer: " + abe[i].ToString() + "\n");
                            retValue = (uint)HP_ADAPTIVE_BATTERY_RESULT.HP_ADAPTIVE_BATTERY_DISABLED;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                BatteryTestWriteLog("GetAdaptiveBatteryOptimizer not found. \n");
            }
            return retValue;
        }
        // -------------------------------------------------------------------------------
        //ACPI_STATUSABE() - > SSMS BatteryLife.c
        //We only need to determine whether HP_ADAPTIVE_BATTERY_STATUS_NOT_ACTIVATED,
        //HP_ADAPTIVE_BATTERY_STATUS_ACTIVATED, HP_ADAPTIVE_BATTERY_STATUS_NOT_FOUND
        public uint GetAdaptiveBatteryExtenderStatus()
        {
            // Status counterpart of GetAdaptiveBatteryExtender; returns 0, 1 or 2 from the status
            // enum. The asterisk sits directly before the selected word, so "Activated,*Not
            // Activated" contains only "*Not Activated" and gives 2, while "*Activated,Not
            // Activated" gives 1.
            string property = "Value";
            string wmiClass = "HPBIOS_BIOSEnumeration";
            string filter = "Name='Adaptive Battery Extender Status'";
            string wmiNamespace = "root\\HP\\InstrumentedBIOS";
            uint retValue = (uint)HP_ADAPTIVE_BATTERY_STATUS_RESULT.HP_ADAPTIVE_BATTERY_STATUS_NOT_FOUND;
            try
            {
                Task<IList<object>> task = Task.Run(async () =>
                {
                    return await GetWMIPropertyValue(property, wmiClass, wmiNamespace, filter);
                });

                task.Wait();

                IList<object> abe = task.Result;
                {
                    for (int i = 0; i < abe.Count; i++)
                    {
                        if (abe[i].ToString().Contains("*Activated"))
                        {
                            BatteryTestWriteLog("Adaptive Battery Extender Status: " + abe[i].ToString() + "\n");
                            retValue = (uint)HP_ADAPTIVE_BATTERY_STATUS_RESULT.HP_ADAPTIVE_BATTERY_STATUS_ACTIVATED;
                            break;
                        }
                        else if (abe[i].ToString().Contains("*Not Activated"))
                        {
                            BatteryTestWriteLog("Adaptive Battery Extender Status: " + abe[i].ToString() + "\n");
                            retValue = (uint)HP_ADAPTIVE_BATTERY_STATUS_RESULT.HP_ADAPTIVE_BATTERY_STATUS_NOT_ACTIVATED;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                BatteryTestWriteLog("GetAdaptiveBatteryExtenderStatus not found. \n");
            }
            return retValue;
        }

        public uint GetAdaptiveBatteryOptimizerStatus()
        {
            // Optimizer status. GetBatteryTest uses it only when the extender status query returns
            // 0, so the status may come from a different setting than the enable result.
            string property = "Value";
            string wmiClass = "HPBIOS_BIOSEnumeration";
            string filter = "Name='Adaptive Battery Optimizer Status'";
            string wmiNamespace = "root\\HP\\InstrumentedBIOS";
            uint retValue = (uint)HP_ADAPTIVE_BATTERY_STATUS_RESULT.HP_ADAPTIVE_BATTERY_STATUS_NOT_FOUND;
            try
            {
                Task<IList<object>> task = Task.Run(async () =>
                {
                    return await GetWMIPropertyValue(property, wmiClass, wmiNamespace, filter);
                });

                task.Wait();

                IList<object> abe = task.Result;
                {
                    for (int i = 0; i < abe.Count; i++)
                    {
                        if (abe[i].ToString().Contains("*Activated"))
                        {
                            BatteryTestWriteLog("Adaptive Battery Optimizer Status: " + abe[i].ToString() + "\n");
                            retValue = (uint)HP_ADAPTIVE_BATTERY_STATUS_RESULT.HP_ADAPTIVE_BATTERY_STATUS_ACTIVATED;
                            break;
                        }
                        else if (abe[i].ToString().Contains("*Not Activated"))
                        {
                            BatteryTestWriteLog("Adaptive Battery Optimizer Status: " + abe[i].ToString() + "\n");
                            retValue = (uint)HP_ADAPTIVE_BATTERY_STATUS_RESULT.HP_ADAPTIVE_BATTERY_STATUS_NOT_ACTIVATED;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                BatteryTestWriteLog("GetAdaptiveBatteryOptimizerStatus not found. \n");
            }
            return retValue;
        }

        /// <summary>
        /// Reads the Battery Health Manager setting, returns its ordinal from the health-manager
        /// enum, and stores the selected option's text in the ref argument. It returns 3 when the
        /// setting is missing, the query fails, or the selected text matches none of the known
        /// phrases; in that last case the ref string still holds the option text. If no item
        /// carries an asterisk, the ref string keeps the caller's value.
        /// </summary>
        public int GetBatteryHealthManager(ref string BatteryHealthManagerSelect)
        {
            //HP_WMI_READ_DATA_INT (HPBIOS_BIOSEnumeration, Value, Name='Battery Health Manager');
            string property = "Value";
            string wmiClass = "HPBIOS_BIOSEnumeration";
            string filter = "Name='Battery Health Manager'";
            string wmiNamespace = "root\\HP\\InstrumentedBIOS";
            int retValue = (int)HP_BAT_HEALTH_MAN_OPTIONS.HP_BAT_HEALTH_MAN_OPTIONS_BAT_UNKNOWN;
            try
            {
                Task<IList<object>> task = Task.Run(async () =>
                {
                    return await GetWMIPropertyValue(property, wmiClass, wmiNamespace, filter);
                });

                task.Wait();

                IList<object> abe = task.Result;
                {
                    for (int i = 0; i < abe.Count; i++)
                    {
                        BatteryTestWriteLog("Count: " + i.ToString() + " BHM Entry: " + abe[i].ToString() + "\n");
                        // Each value is a comma-separated option list. Every item containing an
                        // asterisk overwrites the ref string, so when several items are marked the
                        // last one wins.
                        string[] items = abe[i].ToString().Split(',');
                        foreach (string item in items)
                        {
                            if (item.Contains("*"))
                            {
                                // Substring(1) drops the leading asterisk: "*Maximize my battery
                                // health" becomes "Maximize my battery health".
                                BatteryHealthManagerSelect = item.Substring(1);
                            }
                        }
                        BatteryTestWriteLog("Battery Health Manager section was set to " + BatteryHealthManagerSelect + "\n");

                        // Matching runs on the whole value, lower-cased with the asterisk kept, so
                        // only the selected option matches. For example, "Maximize my battery
                        // duration,*Maximize my battery health" contains "*maximize my battery
                        // health" and returns 2; the duration phrase has no asterisk, so its
                        // branch never fires. A match ends the loop, and an unmatched value lets
                        // the next value try.
                        if (abe[i].ToString().ToLower().Contains("*maximize my battery health") || //consumer notebook
                            abe[i].ToString().ToLower().Contains("*maximize battery health") || //commercial notebook
                            abe[i].ToString().ToLower().Contains("*maximize battery health management")) //Dell Style string
                        {
                            retValue = (int)HP_BAT_HEALTH_MAN_OPTIONS.HP_BAT_HEALTH_MAN_OPTIONS_BAT_MAX_HEALTH;
                            break;
                        }
                        else if (abe[i].ToString().ToLower().Contains("*let hp manage my battery charging") || //consumer notebook
                                 abe[i].ToString().ToLower().Contains("*let hp manage my battery health")) //commecial notebook
                        {
                            retValue = (int)HP_BAT_HEALTH_MAN_OPTIONS.HP_BAT_HEALTH_MAN_OPTIONS_BAT_HP_MAN;
                            break;
                        }
                        else if (abe[i].ToString().ToLower().Contains("*maximize my battery duration"))
                        {
                            retValue = (int)HP_BAT_HEALTH_MAN_OPTIONS.HP_BAT_HEALTH_MAN_OPTIONS_BAT_MAX_DUR;
                            break;
                        }
                        else if (abe[i].ToString().ToLower().Contains("*minimize battery health management")) //Dell Style string
                        {
                            retValue = (int)HP_BAT_HEALTH_MAN_OPTIONS.HP_BAT_HEALTH_MAN_OPTIONS_BAT_MINIMIZE_BATT_HEALTH;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                BatteryTestWriteLog("GetBatteryHealthManager not found. \n");
            }
            return retValue;
        }

        /// <summary>
        /// Reads the Battery Care Function setting and returns the selected limit as 100, 80 or 50.
        /// It returns -1 when the setting is unsupported, the query fails or nothing matches, and
        /// GetBatteryTest treats -1 as no limit when narrowing the charge test. For example,
        /// "50,*80,100" contains "*80" and returns 80.
        /// </summary>
        public int GetBatteryCareFunction()
        {
            //HP_WMI_READ_DATA_INT (HPBIOS_BIOSEnumeration, Value, Name='Battery Care Function')
            string property = "Value";
            string wmiClass = "HPBIOS_BIOSEnumeration";
            string filter = "Name='Battery Care Function'";
            string wmiNamespace = "root\\HP\\InstrumentedBIOS";
            int retValue = -1;
            try
            {
                Task<IList<object>> task = Task.Run(async () =>
                {
                    return await GetWMIPropertyValue(property, wmiClass, wmiNamespace, filter);
                });

                task.Wait();

                IList<object> abe = task.Result;
                {
                    for (int i = 0; i < abe.Count; i++)
                    {
                        // "*100" contains neither "*80" nor "*50", so the order of these tests
                        // matters only when a value holds more than one marker.
                        if (abe[i].ToString().Contains("*100"))
                        {
                            BatteryTestWriteLog("Battery Care Function section was set to 100.\n");
                            retValue = 100;
                            break;
                        }
                        else if (abe[i].ToString().Contains("*80"))
                        {
                            BatteryTestWriteLog("Battery Care Function section was set to 80.\n");
                            retValue = 80;
                            break;
                        }
                        else if (abe[i].ToString().Contains("*50"))
                        {
                            BatteryTestWriteLog("Battery Care Function section was set to 50.\n");
                            retValue = 50;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                BatteryTestWriteLog("GetBatteryCareFunction not found. \n");
            }
            return retValue;
        }

        /// <summary>
        /// Reads the Batt_LTemp setting and reports, for one battery index, whether that battery's
        /// entry lacks "00". The space-separated words of all values are counted together, and
        /// every second word is taken as the next battery's entry. It returns false when no entry
        /// is reached or the query fails.
        /// </summary>
        public bool GetBatteryLowTemp(int BatteryIndex)
        {
            //HP_WMI_READ_DATA_INT (HPBIOS_BIOSEnumeration, Value, Name='Batt_LTemp'
            string property = "Value";
            string wmiClass = "HPBIOS_BIOSEnumeration";
            string filter = "Name='Batt_LTemp'";
            string wmiNamespace = "root\\HP\\InstrumentedBIOS";
            bool batt_LTemp = false;
            int CtLatDec = 0;
            int batNum = 0;
            try
            {
                Task<IList<object>> task = Task.Run(async () =>
                {
                    return await GetWMIPropertyValue(property, wmiClass, wmiNamespace, filter);
                });

                task.Wait();

                IList<object> retString = task.Result;
                {
                    for (int i = 0; i < retString.Count; i++)
                    {
                        // Trace for the value "B0 00 B1 01" with index 1: "B0" is word 1 (odd,
                        // skipped); "00" is word 2, entry 0; "B1" is word 3, skipped; "01" is word
                        // 4, entry 1. Entry 1 lacks "00", so the result is true; index 0 would
                        // check "00" and give false. The word counter is not reset between values,
                        // so the pairing runs on across them.
                        string[] words = retString[i].ToString().Split(' ');
                        foreach (string word in words)
                        {
                            CtLatDec++;
                            if (CtLatDec % 2 == 0)
                            {
                                if (batNum == BatteryIndex)
                                {
                                    if (word.Contains("00"))
                                    {
                                        batt_LTemp = false;
                                    }
                                    else
                                    {
                                        batt_LTemp = true;
                                    }
                                    // This break leaves only the word loop; the outer loop
                                    // continues to any further values.
                                    break;
                                }
                                batNum++;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                BatteryTestWriteLog("GetBatteryLowTemp not found.\n");
            }
            return batt_LTemp;
        }

        // -------------------------------------------------------------------------------
        public string SetAdaptiveBatteryExtenderString(uint ABE, uint ABEStatus)
        {
            // Combines the enable result and the status into one display string, stored as
            // BatteryVariables.AdaptiveBatteryOptimizer. A not-found enable result gives "Not
            // Supported" whatever the status. Otherwise status 1 reads Activated, and any other
            // status, including 0, reads Not Activated. The separator is a single backslash in the
            // resulting text.
            string retValue;
            //ACPI_STATUSABE() > SSMS BatteryLife.c
            if (ABE == (uint)HP_ADAPTIVE_BATTERY_RESULT.HP_ADAPTIVE_BATTERY_NOT_FOUND)
            {
                retValue = "Not Supported";
            }
            else if (ABE == (uint)HP_ADAPTIVE_BATTERY_RESULT.HP_ADAPTIVE_BATTERY_ENABLED)
            {
                if (ABEStatus == (uint)HP_ADAPTIVE_BATTERY_STATUS_RESULT.HP_ADAPTIVE_BATTERY_STATUS_ACTIVATED)
                {
                    retValue = "Enabled\\Activated";
                }
                else
                {
                    retValue = "Enabled\\Not Activated";
                }
            }
            else
            {
                // Reached for 2 and for any value other than 0 and 1, so an out-of-range enable
                // result is shown as Disabled.
                if (ABEStatus == (uint)HP_ADAPTIVE_BATTERY_STATUS_RESULT.HP_ADAPTIVE_BATTERY_STATUS_ACTIVATED)
                {
                    retValue = "Disabled\\Activated";
                }
                else
                {
                    retValue = "Disabled\\Not Activated";
                }
            }
            return retValue;
        }

        /// <summary>
        /// Executes the HP Battery Functional Test. 
        /// </summary>
        public bool GetBatteryTest(byte byteBatteryIndex, ref HPBatteryResults BatteryResults, ref HPBatteryProperties BatteryProperties, ref HPBatteryVariables BatteryVariables, bool shouldWait = true)
        {
            // ret stays false until the presence checks finish. Early exits return false when
            // either battery-info read fails or anything throws. They return true with preset
            // codes when NonHPBatteryDetection gives 1 (255 everywhere) or the data is bogus (144
            // for overall and logic, 255 for charge). Otherwise the second sample feeds
            // BatteryProperties, the charge-test decision and the tests, and every debug value is
            // copied into BatteryVariables and logged. With shouldWait false, the ten-second pause
            // between samples is skipped.
            bool ret = false;
            bool isConnected, powerSourceOK;

            try
            {
                uint batCountSupported = 0;
                ulong ulBatteryChargeControl;
                // Passed by reference to GetSmartAdapterStatus and logged afterwards. If the
                // helper leaves it unchanged, this starting value is what appears in the log.
                UInt64 ulSmartAdapterStatus = 0x00000063;
                String batInfo = String.Empty;

                XmlDocument XMLdoc = new XmlDocument();
                BatteryData batData = new BatteryData();
                PowerControl powControl = new PowerControl();
                BatteryFunctionalTest.BatteryInfo batInfoStruct = new BatteryFunctionalTest.BatteryInfo();
                BatteryTestCommandHelper utilHelper = new BatteryTestCommandHelper();
                BatteryTestDecode batDecode = new BatteryTestDecode();
                BatteryFunctionalTest btest = new BatteryFunctionalTest();

                //Initialize non-settable variables.
                BatteryVariables.Batt_LTemp = false;
                // These resets come before any early return, so even an early exit leaves defaults
                // for values the run never reached: false for low temperature, 0 for both
                // detection flags, 3 for the health manager and -1 for the care function.
                BatteryVariables.NonHPBatteryDetection = 0;
                BatteryVariables.RecalledBatteryDetection = 0;
                BatteryVariables.BatteryHealthManagerSetting = (int)HP_BAT_HEALTH_MAN_OPTIONS.HP_BAT_HEALTH_MAN_OPTIONS_BAT_UNKNOWN;
                BatteryVariables.BatteryCareFunctionSetting = -1;

                BatteryTestWriteLog("==================================================================\n");
                BatteryTestWriteLog("UWP BatteryTest - Version 1.17.4.4\n");

                // The SMBIOS identity has to be loaded first because SystemID feeds the
                // calibration type lookup and the IsPerseusCPC check further down.
                GetSMBIOSInformation();

                //Include expanded 6s battery count.
                int BatteryCount = 0;

                try
                {
                    Task<int> task = Task.Run(async () =>
                    {
                        return await GetBatteriesDetectedAsync();
                    });

                    task.Wait();

                    // Only an exception changes the outcome here: BatteryCount then stays 0 and is
                    // passed to the test logic as a UInt16.
                    BatteryCount = task.Result;
                }
                catch (Exception)
                {
                    BatteryTestWriteLog("GetBatteriesDetectedAsync() threw an exception\n");
                }

                BatteryTestWriteLog("DetectedBatteryCount: " + BatteryCount.ToString() + "\n");
                // deviceInstance is set before any early return, so the NonHPBatteryDetection and
                // bogus-data exits still report which battery index they refer to.
                BatteryResults.deviceInstance = byteBatteryIndex;
                BatteryTestWriteLog("BatteryIndex: " + byteBatteryIndex.ToString() + "\n");


                //Check HW Feature support in BIOS and AE Status to differentiate between NP systems model.
                batCountSupported = GetSupportedBatteryCount();
                // This count is only logged here and stored as SystemBatterySupport at the end; it
                // does not gate any test step.
                BatteryTestWriteLog("batCountSupported = " + batCountSupported.ToString() + "\n");

                //Execute peripheral adjustments based on components capabilities and BIOS settings.
                BatteryVariables.BatteryHealthManagerSetting = GetBatteryHealthManager(ref BatteryVariables.BatteryHealthManagerStr);

                // The care-function and health-manager settings are read before any battery data
                // because the charge-test narrowing below compares the charge percentage against
                // their thresholds.
                BatteryVariables.BatteryCareFunctionSetting = GetBatteryCareFunction();
                // The byte index is widened to int for GetBatteryLowTemp, and the result reaches
                // the logic tests as Batt_LTemp.
                BatteryVariables.Batt_LTemp = GetBatteryLowTemp(byteBatteryIndex);

                // The extender is queried first and the optimizer only when the result is 0 (not
                // found). The same fallback is applied separately to the status, so the enable
                // result and the status may come from different settings.
                uint ABE = GetAdaptiveBatteryExtender();
                if (ABE == (uint)HP_ADAPTIVE_BATTERY_RESULT.HP_ADAPTIVE_BATTERY_NOT_FOUND)
                {
                    ABE = GetAdaptiveBatteryOptimizer();
                }

                uint ABEStatus = GetAdaptiveBatteryExtenderStatus();
                if (ABEStatus == (uint)HP_ADAPTIVE_BATTERY_STATUS_RESULT.HP_ADAPTIVE_BATTERY_STATUS_NOT_FOUND)
                {
                    ABEStatus = GetAdaptiveBatteryOptimizerStatus();
                }

                string abeString = SetAdaptiveBatteryExtenderString(ABE, ABEStatus);


                // Check if ACPower is on and if charge is being accepted
                isConnected = utilHelper.GetACPowerStatus();
                BatteryTestWriteLog("ACPowerOn: " + (isConnected ? "TRUE" : "FALSE") + "\n");

                // These two values are sampled again after the wait, and only the later samples
                // are used in the charge-test decision and copied into BatteryVariables.
                powerSourceOK = utilHelper.GetSmartAdapterStatus(ref ulSmartAdapterStatus);
                BatteryTestWriteLog("ACadapterOK: " + (powerSourceOK ? "TRUE" : "FALSE") + "\n");
                BatteryTestWriteLog("SmartAdapterStatus: " + ulSmartAdapterStatus.ToString() + "\n");

                // This pass simply retrieves the makeup proccess of the battery.
                // Wait 10 to 15 seconds afterwards then do something.
                if (powControl.GetBatteryInfo(byteBatteryIndex, ref batInfo))
                {
                    // load elements in Battery Info Xml file
                    XMLdoc = new XmlDocument();
                    // The first sample fails fast with false if PowerControl can't supply battery
                    // XML. A malformed XML string throws from LoadXml and reaches the outer catch,
                    // which also gives false.
                    XMLdoc.LoadXml(batInfo);

                    BatteryTestWriteLog("GetBatteryInfo first pass retrieved successfully.\n");

                }
                else
                {
                    BatteryTestWriteLog("1. GetBatteryInfo Failed, exiting...\n");
                    return false;
                }

                // Parses the XML into batData and batInfoStruct. These first-sample values drive
                // the NonHPBatteryDetection and bogus-data checks before any waiting happens.
                utilHelper.ParseBatteryData(XMLdoc, ref batData, ref batInfoStruct); //Read Battery makeup for the first time.

                // A result of 1 ends the run before any waiting: all three result fields become
                // 255 and the method returns true, so callers must read the result codes and not
                // only the return value.
                BatteryVariables.NonHPBatteryDetection = NonHPBatteryDetection(batData.CTLabel);
                if (BatteryVariables.NonHPBatteryDetection == 1)
                {
                    BatteryTestWriteLog("Battery has been determined to be NON-HP.\n");
                    batData.TestResult = 255;
                    BatteryResults.uiOverallTestResult = 255;
                    BatteryResults.uiLogicTestResult = 255;
                    BatteryResults.uiChargeTestResult = 255;
                    return true;
                }

                // A first-sample TestResult of 96 skips the bogus-data checks and the assignment
                // of Present below. The test block after the second sample runs only when Present
                // is true; when it is false, BatteryResults keep their incoming values apart from
                // deviceInstance.
                if (batData.TestResult != 96) //96 means nothing is plug in
                {
                    //Check other battery parameters for Bogus data.
                    if ((batInfoStruct.DesignVoltage < 12000 || batInfoStruct.DesignVoltage > 17840) &&
                        (batInfoStruct.DesignVoltage < 10680 || batInfoStruct.DesignVoltage > 11640) &&
                        (batInfoStruct.DesignVoltage < 7120 || batInfoStruct.DesignVoltage > 7720) &&
                        (batInfoStruct.DesignVoltage < 3560 || batInfoStruct.DesignVoltage > 3850))
                    {
                        // Reached when DesignVoltage lies inside none of the four inclusive ranges
                        // 12000–17840, 10680–11640, 7120–7720 and 3560–3850, in the mV the log
                        // uses. For example, 11100 falls in the second range and passes; 9000
                        // falls in none, so the run stops here with 144 for overall and logic, 255
                        // for charge, and returns true.
                        BatteryTestWriteLog("Battery at Index " + byteBatteryIndex.ToString() + " failed Bogus data check due to invalid design voltages.\n");
                        batData.TestResult = 144; //BAT_BOGUS_DATA
                        BatteryResults.uiOverallTestResult = 144;
                        BatteryResults.uiLogicTestResult = 144;
                        BatteryResults.uiChargeTestResult = 255;
                        return true;
                    }

                    // A zero design capacity in the first sample fails the bogus-data check with
                    // the same codes as the voltage check.
                    if (batInfoStruct.DesignCapacity == 0)
                    {
                        BatteryTestWriteLog("Battery at Index " + byteBatteryIndex.ToString() + " failed Bogus data check due to Design Capacity equals 0.\n");
                        batData.TestResult = 144; //BAT_BOGUS_DATA
                        BatteryResults.uiOverallTestResult = 144;
                        BatteryResults.uiLogicTestResult = 144;
                        BatteryResults.uiChargeTestResult = 255;
                        return true;
                    }

                    // Temperatures above 200 fail the same way; 200 itself passes.
                    if (batInfoStruct.Temperature > 200)
                    {
                        BatteryTestWriteLog("Battery at Index " + byteBatteryIndex.ToString() + " failed Bogus data check due to temperature reading greater than 200 degrees celsius.\n");
                        batData.TestResult = 144; //BAT_BOGUS_DATA
                        BatteryResults.uiOverallTestResult = 144;
                        BatteryResults.uiLogicTestResult = 144;
                        BatteryResults.uiChargeTestResult = 255;
                        return true;
                    }

                    BatteryTestWriteLog("Battery at Index " + byteBatteryIndex.ToString() + " passed bogus data validation\n");
                    BatteryTestWriteLog("Battery at Index " + byteBatteryIndex.ToString() + " is present\n");
                    // Present is set here only after all three checks pass, and it decides whether
                    // the test block after the second sample runs.
                    batData.Present = true;
                }

                // From here on ret is true, unless the second read fails or an exception occurs.
                ret = true;

                // Check if BIOS has enabled BIOS Charge Ctrl.
                {
                    // Charge-control support starts at NotSupported and is queried only when AC is
                    // connected; an exception keeps NotSupported. The value later decides
                    // BatteryCharge: Supported allows charging outright, NotSupported only with
                    // positive current.
                    utilHelper.ChargeControlSupported = ChargeControlSupport.NotSupported;

                    if (isConnected)
                    {
                        try
                        {
                            utilHelper.ChargeControlSupported = utilHelper.GetChargeControlStatus(out ulBatteryChargeControl);
                        }
                        catch (Exception)
                        {
                            BatteryTestWriteLog("GetChargeControlStatus(out ulBatteryChargeControl) threw an exception\n");
                        }
                    }

                }

                // Break here if desired. (we may change the next parameters as soon as charging starts.)
                if (shouldWait)
                {
                    // The pause comes between the two samples, and Task.Delay(...).Wait() blocks
                    // the calling thread for the full ten seconds.
                    Task.Delay(TimeSpan.FromSeconds(10)).Wait();
                }

                // Re-Check Battery Data after 10 Seconds.
                isConnected = utilHelper.GetACPowerStatus();
                BatteryTestWriteLog("Get After 10s ACPowerOn: " + (isConnected ? "TRUE" : "FALSE") + "\n");

                // The re-sampled AC and adapter values replace the first ones and are what the
                // charge-test decision and BatteryVariables use.
                powerSourceOK = utilHelper.GetSmartAdapterStatus(ref ulSmartAdapterStatus);
                BatteryTestWriteLog("Get After 10s ACadapterOK: " + (powerSourceOK ? "TRUE" : "FALSE") + "\n");

                // SECOND PASS.
                if (powControl.GetBatteryInfo(byteBatteryIndex, ref batInfo))
                {
                    // reload with second pass of the battery info data.
                    XMLdoc = new XmlDocument();
                    XMLdoc.LoadXml(batInfo);

                    BatteryTestWriteLog("GetBatteryInfo Second pass retrieved successfully.\n");

                    // Re-parses into the same batData and batInfoStruct, so any field that this
                    // pass does not overwrite keeps its first-pass value.
                    utilHelper.ParseBatteryData(XMLdoc, ref batData, ref batInfoStruct);

                    // BatteryProperties is filled from the second sample only: RemainingCapacity,
                    // Manufacturer, SerialNumber and CTLabel come from batData, the rest from
                    // batInfoStruct.
                    BatteryProperties.DesignCapacity = batInfoStruct.DesignCapacity;
                    BatteryProperties.FullChargeCapacity = batInfoStruct.FullChargeCapacity;
                    BatteryProperties.RemainingCapacity = batData.RemainingCapacity;
                    BatteryProperties.MaxError = batInfoStruct.MaxError;
                    BatteryProperties.CycleCount = batInfoStruct.CycleCount;
                    BatteryProperties.Temperature = batInfoStruct.Temperature;
                    BatteryProperties.Voltage = batInfoStruct.Voltage;
                    BatteryProperties.Current = batInfoStruct.Current;
                    BatteryProperties.DesignVoltage = batInfoStruct.DesignVoltage;
                    BatteryProperties.StatusWord = batInfoStruct.StatusWord;
                    BatteryProperties.CellVoltage1 = batInfoStruct.CellVoltage1;
                    BatteryProperties.CellVoltage2 = batInfoStruct.CellVoltage2;
                    BatteryProperties.CellVoltage3 = batInfoStruct.CellVoltage3;
                    BatteryProperties.CellVoltage4 = batInfoStruct.CellVoltage4;
                    BatteryProperties.Manufacturer = batData.Manufacturer;
                    BatteryProperties.SerialNumber = batData.SerialNumber;
                    BatteryProperties.CTLabel = batData.CTLabel;

                    BatteryTestWriteLog("Battery Parameters: \n");
                    BatteryTestWriteLog("DesignCapacity: " + BatteryProperties.DesignCapacity.ToString() + "[mAh]\n");
                    BatteryTestWriteLog("FullChargeCapacity: " + BatteryProperties.FullChargeCapacity.ToString() + "[mAh]\n");
                    BatteryTestWriteLog("RemainingCapacity: " + BatteryProperties.RemainingCapacity.ToString() + "[mAh]\n");
                    BatteryTestWriteLog("CycleCount: " + BatteryProperties.CycleCount.ToString() + "\n");
                    BatteryTestWriteLog("Temperature: " + BatteryProperties.Temperature + " degrees celsius\n");
                    BatteryTestWriteLog("Voltage: " + BatteryProperties.Voltage.ToString() + "[mV]\n");
                    BatteryTestWriteLog("Current: " + BatteryProperties.Current.ToString() + "[mA]\n");
                    BatteryTestWriteLog("DesignVoltage: " + BatteryProperties.DesignVoltage.ToString() + "[mV]\n");
                    BatteryTestWriteLog("StatusWord: " + BatteryProperties.StatusWord.ToString() + "\n");
                    // The raw status word is logged both as a number and bit by bit.
                    DumpStatusWordToLog(BatteryProperties.StatusWord);
                    BatteryTestWriteLog("CellVoltage1: " + BatteryProperties.CellVoltage1.ToString() + "[mV]\n");
                    BatteryTestWriteLog("CellVoltage2: " + BatteryProperties.CellVoltage2.ToString() + "[mV]\n");
                    BatteryTestWriteLog("CellVoltage3: " + BatteryProperties.CellVoltage3.ToString() + "[mV]\n");
                    BatteryTestWriteLog("CellVoltage4: " + BatteryProperties.CellVoltage4.ToString() + "[mV]\n");
                    BatteryTestWriteLog("Manufacturer: " + BatteryProperties.Manufacturer + "\n");
                    BatteryTestWriteLog("SerialNumber: " + BatteryProperties.SerialNumber + "\n");
                    BatteryTestWriteLog("CTLabel: " + BatteryProperties.CTLabel + "\n");

                    // FullChargeCapacity is the divisor of every charge percentage below. A battery
                    // that reports none, such as an empty slot, counts as 0%. As an example, 3000
                    // remaining of 4000 full gives 75%.
                    int chargePercentage = batInfoStruct.FullChargeCapacity == 0 ? 0 : (batData.RemainingCapacity * 100) / batInfoStruct.FullChargeCapacity;
                    BatteryTestWriteLog("Current Battery Charge Percentage: " + chargePercentage.ToString() + "%\n");

                    // If the battery is present, set test to some defaults that we can then update later:
                    if (batData.Present)
                    {
                        // Warranty length, calibration type and design cycle count come from
                        // lookups on the manufacturer string. The calibration lookup also takes
                        // the static SystemID loaded earlier.
                        batData.WarrantyLength = batDecode.GetBatteryWarrantyLength(batData.Manufacturer);
                        batData.CalibrationType = batDecode.GetBatteryCalibrationType(batData.Manufacturer, SystemID);

                        batData.DesignCycleCount = batDecode.GetBatteryDesignCycleCount(batData.Manufacturer);

                        // Bit 12 is the over-temperature alarm bit also named in
                        // DumpStatusWordToLog. When it is set, ChargeTempOk becomes false below
                        // regardless of the temperature reading.
                        batData.TempAlarm = ((batInfoStruct.StatusWord & (1 << 12)) == (1 << 12)); // bit 12

                        // Over 45 degrees C, skip charge test because of issue with logic test
                        batData.ChargeTempOk = true;
                        // A temperature of exactly 45 still passes, while a set alarm bit fails
                        // even at a lower temperature.
                        if ((batInfoStruct.Temperature > 45) ||
                            (batData.TempAlarm == true))
                        {
                            batData.ChargeTempOk = false;
                        }

                        // BatteryCharge becomes true when charge control is Supported, or
                        // NotSupported with positive current; a Failed status leaves it false. For
                        // example, NotSupported with a current of 1200 mA gives true, and with a
                        // current of 0 or below, false.
                        batData.BatteryCharge = false;

                        // If charge control is disabled, shouldn't we at least allow the user to get one full charge test?
                        if ((utilHelper.ChargeControlSupported == ChargeControlSupport.Supported) ||
                            ((utilHelper.ChargeControlSupported == ChargeControlSupport.NotSupported) && (batInfoStruct.Current > 0)))
                        {
                            batData.BatteryCharge = true;
                        }

                        //Determine battery fully charged status
                        batData.FullChargeStatus = false;
                        // Bit 5 is the fully-charged flag. When it is set, the charge test is
                        // skipped even if the percentage is low.
                        if ((batInfoStruct.StatusWord & (1 << 5)) == (1 << 5)) // bit 5
                        {
                            batData.FullChargeStatus = true;
                        }

                        // Integer percentage of design capacity, capped at 100. For example, a
                        // full-charge capacity of 3600 with a design of 4000 gives 360000 / 4000 =
                        // 90; 4200 of 4000 gives 105, which is stored as 100.
                        batData.ChargeCapacity = (UInt16)((100 * batInfoStruct.FullChargeCapacity) / batInfoStruct.DesignCapacity);
                        if (batData.ChargeCapacity > 100)
                        {
                            batData.ChargeCapacity = 100;
                        }

                        batData.FullCharge = false;
                        // Only a computed 100% or more sets FullCharge, because the integer
                        // division truncates: 3990 of 4000 is 99, so FullCharge stays false.
                        if (chargePercentage > 99) // 99 %
                        {
                            batData.FullCharge = true;
                        }

                        batData.DeepDischarge = false;
                        batData.LowVoltageDisable = false;
                        // Both flags are reset first, then the decoder may set them from
                        // batInfoStruct. Either flag blocks the charge test.
                        batDecode.BatteryCheckDeepDischargeAndLowVoltage(ref batData, ref batInfoStruct);

                        // Determine whether to display the BATTERY CHARGING TEST RESULTS
                        batData.ChargeTest = false;
                        // All nine conditions must hold. The checks short-circuit, so
                        // IfInPeakshift runs only when the eight before it pass; the else branch
                        // below reports the first failing one in the same order. For example, AC
                        // on with a good adapter, charge control supported, 60% charge, 30
                        // degrees, no alarm, no full-charge bit and outside peak shift gives
                        // ChargeTest true.
                        if ((isConnected) &&
                            (batData.BatteryCharge == true) &&
                            (batData.ChargeTempOk == true) &&
                            (batData.FullChargeStatus == false) &&
                            (chargePercentage < 90) &&
                            (powerSourceOK == true) &&
                            (batData.DeepDischarge == false) &&
                            (batData.LowVoltageDisable == false) &&
                            (IfInPeakshift() == false))
                        {

                            batData.ChargeTest = true;

                            //New NGDT/S3 requirement.
                            {
                                // With a care limit of 50 or 80 and zero current, a battery within
                                // four points of the limit is not tested. For example, limit 80,
                                // current 0 and 77% turns the test off, while 70% keeps it on. Any
                                // nonzero current keeps the test on.
                                if ((BatteryVariables.BatteryCareFunctionSetting != -1)) //Battery Care Function Supported
                                {
                                    if (BatteryVariables.BatteryCareFunctionSetting == 50 &&
                                        batInfoStruct.Current == 0 &&
                                        (chargePercentage >= 46))

                                    {
                                        batData.ChargeTest = false;
                                        BatteryTestWriteLog("Will not check battery charging because the Current is 0 and battery is greater than or equal to the 46%~50% range. Battery Care Function is enabled to 50%.\n");
                                    }

                                    else if (BatteryVariables.BatteryCareFunctionSetting == 80 &&
                                             batInfoStruct.Current == 0 &&
                                             (chargePercentage >= 76))
                                    {
                                        batData.ChargeTest = false;
                                        BatteryTestWriteLog("Will not check battery charging because the Current is 0 and battery is greater than or equal to the 76%~80% range. Battery Care Function is enabled to 80%.\n");
                                    }
                                }

                                // With zero current, health manager options 1 and 2 stop the test
                                // from 75%, and option 4 from 80%. The outer condition already
                                // requires less than 90%, so option 4 only affects 80–89%. Options
                                // 0 and 3 never stop the test here.
                                if (BatteryVariables.BatteryHealthManagerSetting != ((int)HP_BAT_HEALTH_MAN_OPTIONS.HP_BAT_HEALTH_MAN_OPTIONS_BAT_UNKNOWN))
                                {
                                    if (BatteryVariables.BatteryHealthManagerSetting == ((int)HP_BAT_HEALTH_MAN_OPTIONS.HP_BAT_HEALTH_MAN_OPTIONS_BAT_HP_MAN) &&
                                        batInfoStruct.Current == 0 &&
                                        (chargePercentage >= 75))

                                    {
                                        batData.ChargeTest = false;
                                        BatteryTestWriteLog("Will not check battery charging because the Current is 0[mA] and battery is greater than or equal to the 75%~80% range. Battery Health Management is enabled to \"" + BatteryVariables.BatteryHealthManagerStr + "\".\n");
                                    }

                                    else if (BatteryVariables.BatteryHealthManagerSetting == ((int)HP_BAT_HEALTH_MAN_OPTIONS.HP_BAT_HEALTH_MAN_OPTIONS_BAT_MAX_HEALTH) &&
                                             batInfoStruct.Current == 0 &&
                                             (chargePercentage >= 75))
                                    {
                                        batData.ChargeTest = false;
                                        BatteryTestWriteLog("Will not check battery charging because the Current is 0 and battery is greater than or equal to the 75%~80% range. Battery Health Management is enabled to \"" + BatteryVariables.BatteryHealthManagerStr + "\".\n");
                                    }
                                    else if (BatteryVariables.BatteryHealthManagerSetting == ((int)HP_BAT_HEALTH_MAN_OPTIONS.HP_BAT_HEALTH_MAN_OPTIONS_BAT_MINIMIZE_BATT_HEALTH) &&
                                             batInfoStruct.Current == 0 &&
                                             (chargePercentage >= 80))
                                    {
                                        batData.ChargeTest = false;
                                        BatteryTestWriteLog("Will not check battery charging because the Current is 0 and battery is greater than or equal to the 80%~100% range. Battery Health Management is enabled to \"" + BatteryVariables.BatteryHealthManagerStr + "\".\n");
                                    }
                                }

                            }


                            // If PerseusCPC is found, ensure we do not enable charge test. We only want to enable the charge test against the internal battery, or battery slot 0.
                            if ((IsPerseusCPC(SystemID) == true) && ((byteBatteryIndex == 1) || (byteBatteryIndex == 2)))
                            {
                                BatteryTestWriteLog("Perseus PC Detected therefore will not enable charge test for external batteries.\n");
                                batData.ChargeTest = false;
                            }
                        }

                        else
                        {
                            //Add additional debug info for X02
                            if (!isConnected)
                            {
                                // Only the first failing condition is logged, in the same order as
                                // the condition above, so a battery that fails several checks
                                // shows just one reason.
                                BatteryTestWriteLog("Will not check battery charging since AC Power is not ON\n");
                            }

                            else if (batData.BatteryCharge == false)
                            {
                                BatteryTestWriteLog("Will not check battery charging since the BatteryCharge variable is FALSE\n");
                            }

                            else if (batData.ChargeTempOk == false)
                            {
                                BatteryTestWriteLog("Will not check battery charging since the TempCharge variable is FALSE\n");
                            }

                            else if (batData.FullChargeStatus == true)
                            {
                                BatteryTestWriteLog("Will not check battery charging since the FullChargeStatus variable is TRUE\n");
                            }

                            else if (chargePercentage >= 90)
                            {
                                BatteryTestWriteLog("Will not check battery charging since the remaining capacity is bigger than 90%\n");
                            }

                            else if (powerSourceOK == false)
                            {
                                BatteryTestWriteLog("Will not check battery charging since AC Adapter is not OK\n");
                            }

                            else if (batData.DeepDischarge == true)
                            {
                                BatteryTestWriteLog("Will not check battery charging since the DeepDischarge variable is TRUE\n");
                            }

                            else if (batData.LowVoltageDisable == true)
                            {
                                BatteryTestWriteLog("Will not check battery charging since the LowVoltageDisable variable is TRUE\n");
                            }

                            else if (IfInPeakshift() == true)
                            {
                                // Reaching this branch means the eight earlier checks passed, so
                                // peak shift was the failing condition. IfInPeakshift runs again
                                // here, re-reading the schedule and logging its result a second
                                // time.
                                BatteryTestWriteLog("Will not check battery charging since System is currently in Battery Peakshift.\n");
                            }
                        }

                        // With charge control reported as Failed, the run records 149 for overall
                        // and logic and 255 for charge instead of running the tests.
                        if ((batData.ChargeTest == true) && (utilHelper.ChargeControlSupported == ChargeControlSupport.Failed))
                        {
                            BatteryTestWriteLog("The ChargeTest is set but the ChargeControl Support Failed. \n");

                            batData.TestResult = 149;
                            BatteryResults.uiOverallTestResult = 149;
                            BatteryResults.uiLogicTestResult = 149;
                            BatteryResults.uiChargeTestResult = 255;
                            ret = true;
                        }
                        else if (batData.ChargeTest == true)
                        {
                            // Call function to execute battery logical and charging test
                            BatteryTestWriteLog("Battery " + byteBatteryIndex.ToString() + "  Executing Battery Logical State Test. \n");


                            // When charging is tested, three test-logic calls run. The logic
                            // result passes false for the charge-test argument, the charge result
                            // comes from its own routine, and the overall result repeats the logic
                            // routine with ChargeTest true. Argument order must match each
                            // routine's parameter list: the logic routine takes LowVoltageDisable
                            // and Batt_LTemp, the charge routine does not.
                            BatteryResults.uiLogicTestResult = btest.HpBatteryFunctionalTestLogic(batInfoStruct,
                                                                  isConnected,
                                                                  batData.ChargeCapacity,
                                                                  false,
                                                                  batData.BatteryCharge,
                                                                  batData.ChargeTempOk,
                                                                  batData.DeepDischarge,
                                                                  batData.FullCharge,
                                                                  batData.LowVoltageDisable,
                                                                  BatteryVariables.Batt_LTemp,
                                                                  (UInt16)BatteryCount
                                                                 );

                            BatteryTestWriteLog("Battery " + byteBatteryIndex.ToString() + "  Executing Battery Charge State Test. \n");
                            BatteryResults.uiChargeTestResult = btest.HpBatteryChargeTestLogic(batInfoStruct,
                                                                                         isConnected,
                                                                                         batData.ChargeCapacity,
                                                                                         batData.ChargeTest,
                                                                                         batData.BatteryCharge,
                                                                                         batData.ChargeTempOk,
                                                                                         batData.DeepDischarge,
                                                                                         batData.FullCharge,
                                                                                         (UInt16)BatteryCount
                                                                                         );


                            BatteryTestWriteLog("Battery " + byteBatteryIndex.ToString() + "  Executing Battery Combined Test to get overall result. \n");
                            // The overall result goes into batData.TestResult first and is then
                            // copied to uiOverallTestResult.
                            batData.TestResult = btest.HpBatteryFunctionalTestLogic(batInfoStruct,
                                                                  isConnected,
                                                                  batData.ChargeCapacity,
                                                                  batData.ChargeTest,
                                                                  batData.BatteryCharge,
                                                                  batData.ChargeTempOk,
                                                                  batData.DeepDischarge,
                                                                  batData.FullCharge,
                                                                  batData.LowVoltageDisable,
                                                                  BatteryVariables.Batt_LTemp,
                                                                  (UInt16)BatteryCount
                                                                 );


                            BatteryResults.uiOverallTestResult = batData.TestResult;
                        }
                        else
                        {
                            BatteryTestWriteLog("Battery " + byteBatteryIndex.ToString() + " Charge not detected, Executing Battery Test without Charge State Test.\n");
                            // Without a charge test, the logic routine runs once and its result
                            // fills both the overall and logic fields. 255 marks the charge field
                            // as not run, the same marker the early exits use.
                            batData.TestResult = btest.HpBatteryFunctionalTestLogic(batInfoStruct,
                                                                  isConnected,
                                                                  batData.ChargeCapacity,
                                                                  batData.ChargeTest,
                                                                  batData.BatteryCharge,
                                                                  batData.ChargeTempOk,
                                                                  batData.DeepDischarge,
                                                                  batData.FullCharge,
                                                                  batData.LowVoltageDisable,
                                                                  BatteryVariables.Batt_LTemp,
                                                                  (UInt16)BatteryCount
                                                                 );

                            BatteryResults.uiOverallTestResult = batData.TestResult;
                            BatteryResults.uiLogicTestResult = batData.TestResult;
                            BatteryResults.uiChargeTestResult = 255;
                        }
                    }
                }
                else
                {
                    // A failed second read returns false even though the first read and its checks
                    // passed, and skips both the result logging and the copy into
                    // BatteryVariables.
                    ret = false;
                    BatteryTestWriteLog("2. GetBatteryInfo Failed, exiting...\n");
                    return ret;
                }

                // The three result codes are logged whether they came from the tests or the 149
                // path, or, when Present was false, from the caller's incoming values.
                BatteryTestWriteLog("Battery Test Results: \n");
                BatteryTestWriteLog("  **uiOverallTestResult: " + BatteryResults.uiOverallTestResult.ToString() + "\n");
                BatteryTestWriteLog("  **uiLogicTestResult: " + BatteryResults.uiLogicTestResult.ToString() + "\n");
                BatteryTestWriteLog("  **uiChargeTestResult: " + BatteryResults.uiChargeTestResult.ToString() + "\n");


                // BatteryVariables gathers the decision inputs for callers. ACAdapterOK and
                // ACPowerOn take the post-wait samples, and AdaptiveBatteryOptimizer takes the
                // combined extender/optimizer string.
                BatteryVariables.BatteryIndex = byteBatteryIndex;
                BatteryVariables.WarrantyLength = batData.WarrantyLength;
                BatteryVariables.CalibrationType = batData.CalibrationType;
                BatteryVariables.ChargeControlSupported = utilHelper.ChargeControlSupported;
                BatteryVariables.ChargeTempOk = batData.ChargeTempOk;
                BatteryVariables.ChargeTest = batData.ChargeTest;
                BatteryVariables.ChargeCapacity = batData.ChargeCapacity;
                BatteryVariables.TempAlarm = batData.TempAlarm;
                BatteryVariables.DeepDischarge = batData.DeepDischarge;
                BatteryVariables.FullCharge = batData.FullCharge;
                BatteryVariables.FullChargeStatus = batData.FullChargeStatus;
                BatteryVariables.ACAdapterOK = powerSourceOK;
                BatteryVariables.BatteryCharge = batData.BatteryCharge;
                BatteryVariables.DesignCycleCount = batData.DesignCycleCount;
                BatteryVariables.LowVoltageDisable = batData.LowVoltageDisable;
                BatteryVariables.AdaptiveBatteryOptimizer = abeString;
                BatteryVariables.ACPowerOn = isConnected;
                BatteryVariables.BatteryCount = (UInt16)BatteryCount;
                BatteryVariables.SystemBatterySupport = batCountSupported;//Sku support 
                //BatteryVariables.Batt_Ltemp: determined above.

                BatteryTestWriteLog("Battery Debug Variables: \n");
                BatteryTestWriteLog("BatteryIndex: " + BatteryVariables.BatteryIndex.ToString() + "\n");
                BatteryTestWriteLog("WarrantyLength: " + BatteryVariables.WarrantyLength.ToString() + "\n");
                BatteryTestWriteLog("CalibrationType: " + BatteryVariables.CalibrationType.ToString() + "\n");
                BatteryTestWriteLog("ChargeControlSupported: " + ((int)BatteryVariables.ChargeControlSupported).ToString() + "\n");
                BatteryTestWriteLog("ChargeTempOk: " + (BatteryVariables.ChargeTempOk ? "TRUE" : "FALSE") + "\n");
                BatteryTestWriteLog("ChargeTest: " + (BatteryVariables.ChargeTest ? "TRUE" : "FALSE") + "\n");
                BatteryTestWriteLog("ChargeCapacity: " + BatteryVariables.ChargeCapacity.ToString() + "\n");
                BatteryTestWriteLog("TempAlarm: " + (BatteryVariables.TempAlarm ? "TRUE" : "FALSE") + "\n");
                BatteryTestWriteLog("DeepDischarge: " + (BatteryVariables.DeepDischarge ? "TRUE" : "FALSE") + "\n");
                BatteryTestWriteLog("FullCharge: " + (BatteryVariables.FullCharge ? "TRUE" : "FALSE") + "\n");
                BatteryTestWriteLog("FullChargeStatus: " + (BatteryVariables.FullChargeStatus ? "TRUE" : "FALSE") + "\n");
                BatteryTestWriteLog("ACAdapterOK: " + (BatteryVariables.ACAdapterOK ? "TRUE" : "FALSE") + "\n");
                BatteryTestWriteLog("BatteryCharge: " + (BatteryVariables.BatteryCharge ? "TRUE" : "FALSE") + "\n");
                BatteryTestWriteLog("DesignCycleCount: " + BatteryVariables.DesignCycleCount.ToString() + "\n");
                BatteryTestWriteLog("LowVoltageDiable: " + BatteryVariables.LowVoltageDisable.ToString() + "\n");
                BatteryTestWriteLog("AdaptiveBatteryOptimizer: " + BatteryVariables.AdaptiveBatteryOptimizer + "\n");
                BatteryTestWriteLog("ACPowerOn: " + (BatteryVariables.ACPowerOn ? "TRUE" : "FALSE") + "\n");
                BatteryTestWriteLog("BatteryCount: " + BatteryVariables.BatteryCount.ToString() + "\n");
                BatteryTestWriteLog("SystemBatterySupport: " + BatteryVariables.SystemBatterySupport.ToString() + "\n");
                BatteryTestWriteLog("Batt_Ltemp: " + BatteryVariables.Batt_LTemp.ToString() + "\n");
                BatteryTestWriteLog("Non-HP Battery Status: " + BatteryVariables.NonHPBatteryDetection.ToString() + "\n");
                BatteryTestWriteLog("Recalled Battery Status: " + BatteryVariables.RecalledBatteryDetection.ToString() + "\n");
                // Ordinals 0 to 4 are logged with the captured option text, including 3, the
                // unknown default; any other value is logged as not supported.
                if (BatteryVariables.BatteryHealthManagerSetting >= 0 && BatteryVariables.BatteryHealthManagerSetting <= 4)
                {
                    BatteryTestWriteLog("Battery Health Manager Setting: " + BatteryVariables.BatteryHealthManagerSetting.ToString() + "- " + BatteryVariables.BatteryHealthManagerStr + ".\n");
                }
                else
                {
                    BatteryTestWriteLog("Battery Health Manager Setting: " + BatteryVariables.BatteryHealthManagerSetting.ToString() + "- Not Supported.\n");
                }

                // -1 is the value GetBatteryCareFunction returns when the setting is not found or
                // not matched.
                if (BatteryVariables.BatteryCareFunctionSetting == -1)
                {
                    BatteryTestWriteLog("Battery Care Function Setting: (-1) Not Supported\n");
                }
                else
                {
                    BatteryTestWriteLog("Battery Care Function Setting: " + BatteryVariables.BatteryCareFunctionSetting.ToString() + "\n");
                }
            }

            #region try/catch
            catch (Exception)
            {
                // Any exception in the whole run, including XML parse errors and a null CT label,
                // lands here and makes the result false. The ref arguments keep whatever was
                // written to them before the failure.
                BatteryTestWriteLog("Exception thrown for GetBatteryTest() function. \n");
                ret = false;
            }

            #endregion
            return ret;
        }
    }

}
