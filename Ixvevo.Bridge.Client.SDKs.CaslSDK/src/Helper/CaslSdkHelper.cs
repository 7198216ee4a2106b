/*
 * Converts between raw BIOS byte buffers and XML or text for battery charging settings, weekly
 * time schedules, warranty dates, battery information and privacy panel states, with small bit and
 * byte helpers. Each array-to-XML method builds a declaration, a namespaced root, then Output and
 * Data, and returns false on any exception instead of throwing. The XML-to-array methods fill a
 * buffer that the caller supplies, in place. Schedule times travel as BCD bytes, four per span,
 * with 255 marking an unused span. Both warranty conversions read the shared static
 * eBiosFeatureWareantyYearDigits, so it must be set before they are called.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using Ixvevo.Bridge.Client.SDKs.WMISDK;
using Newtonsoft.Json.Linq;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper
{
    public static class CaslSdkHelper
    {
        /// <summary>
        /// Index i names the day element and fixes its slot: day i's first span starts at byte 1 +
        /// 4*i and, in the two-span layouts, its second span at 29 + 4*i. Both directions use this
        /// array, so reordering it moves data between days.
        /// </summary>
        static string[] szWeekDays = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
        /// <summary>
        /// Selects the warranty year width: FourDigitsYear reads and writes four ASCII digits, and
        /// TwoDigitsYear reads and writes two. Left at NotInitialized, reading falls back to two
        /// digits while writing rejects every date, because IsValidWarrantyYear accepts neither
        /// mode.
        /// </summary>
        public static InitializationType eBiosFeatureWareantyYearDigits = InitializationType.NotInitialized;

        #region Public Methods

        /// <summary>
        /// Returns the bit at position (0 is least significant) of decimal_value by building its
        /// binary digit string. For positive values and non-negative positions this matches
        /// (decimal_value &gt;&gt; position) &amp; 1.
        /// </summary>
        public static int GetBinaryBitValue(int decimal_value, int position)
        {
            string binary_val = "";
            // Repeated division collects remainders least-significant first, so 6 yields "011"
            // before the reversal below.
            while (decimal_value >= 1)
            {
                int div = decimal_value / 2;
                int mod = decimal_value % 2;
                binary_val = binary_val + mod.ToString();
                decimal_value = div;
            }

            string binary_val_ws_rvs = "";
            for (int i = binary_val.Length - 1; i >= 0; i--)
            {
                binary_val_ws_rvs = binary_val_ws_rvs + binary_val[i];
            }

            // The digits are stored most-significant first, so bit 0 is the last character. For
            // example, 6 gives "110" and position 1 gives 1. A position beyond the highest set
            // bit, or any zero or negative input, yields 0.
            if (position <= (binary_val_ws_rvs.Length) - 1)
                return binary_val_ws_rvs[((binary_val_ws_rvs.Length) - 1) - position] - '0';
            else
                return 0;
        }

        /// <summary>
        /// Packed BCD: the high nibble is the tens digit and the low nibble the units, so 0x59
        /// gives 5*10 + 9 = 59. The schedule readers use this for their time bytes, and the
        /// XML-to-array methods encode the opposite way.
        /// </summary>
        public static byte ConvertFromBCD(byte byteBCD)
        {
            return (Byte)(((byteBCD & 0xF0) >> 4) * 10 + (byteBCD & 0xF));
        }

        /// <summary>
        /// Reads byte 0 as the maximum capacity, byte 1 as the minimum and byte 2 as the
        /// fast-charge flag, where any nonzero value means Enabled. For {80, 20, 1} the Data
        /// element holds 80, 20 and Enabled. A buffer shorter than three bytes throws inside the
        /// try, so the method returns false and leaves szXmlData as it was.
        /// </summary>
        public static bool ConvertChargingInfoDataArrayToXml(byte[] arrayData, ref string szXmlData)
        {
            bool bResult = false;
            try
            {
                XmlDocument xmlDocioOutput = new XmlDocument();
                XmlNode rootNode = xmlDocioOutput.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDocioOutput.AppendChild(rootNode);

                XmlNode root = xmlDocioOutput.CreateElement("GetBatteryCharginInfoOutput", "schemas-hp-com.casl");
                xmlDocioOutput.AppendChild(root);
                XmlNode outputNode = xmlDocioOutput.CreateElement("Output");
                root.AppendChild(outputNode);

                XmlNode dataNode = xmlDocioOutput.CreateElement("Data");
                outputNode.AppendChild(dataNode);

                XmlNode node = xmlDocioOutput.CreateElement("MaxCapacity");
                node.InnerText = Convert.ToInt32(arrayData[0]).ToString();
                dataNode.AppendChild(node);

                node = xmlDocioOutput.CreateElement("MinCapacity");
                node.InnerText = Convert.ToInt32(arrayData[1]).ToString();
                dataNode.AppendChild(node);

                node = xmlDocioOutput.CreateElement("FastCharge");
                if (arrayData[2] == 0)
                    node.InnerText = "Disabled";
                else
                    node.InnerText = "Enabled";
                dataNode.AppendChild(node);

                szXmlData = xmlDocioOutput.OuterXml;
                // Set only after szXmlData is assigned, so a false result always means szXmlData
                // was not touched.
                bResult = true;
            }
            catch
            {
            }

            return bResult;
        }

        /// <summary>
        /// Walks root/Input. Command children turn on bits of byte 0 (SetMaxCapacity 0x1,
        /// SetMinCapacity 0x2, SetFastCharge 0x4), and Data children supply the values for bytes 1
        /// to 3. Unlike the other XML readers this method has no catch, so malformed XML makes
        /// LoadXml throw to the caller.
        /// </summary>
        public static bool ConvertChargingInfoXmlToDataArray(string xmlString, byte[] byteInputData)
        {
            bool bResult = false;
            // The buffer must be exactly 128 bytes, and only its first 4 bytes are written. The
            // method returns true once it fills the buffer.
            if (!string.IsNullOrEmpty(xmlString) && byteInputData.Length == 128)
            {
                // Starts at zero, so a setting that is absent from Command, or not set to True,
                // keeps its bit clear.
                int nCommand = 0x0;
                int nMaxCapacity = 0;
                int nMinCapacity = 0;
                int nFastCharge = 0;

                XmlDocument xmlDocioInput = new XmlDocument();
                // With no resolver, LoadXml does not fetch DTDs or external entities that the
                // document references.
                xmlDocioInput.XmlResolver = null;
                xmlDocioInput.LoadXml(xmlString);

                foreach (XmlNode rootNode in xmlDocioInput.DocumentElement.ChildNodes)
                {
                    if (rootNode.Name == "Input")
                    {
                        foreach (XmlNode node in rootNode.ChildNodes)
                        {
                            if (node.Name == "Command")
                            {
                                foreach (XmlNode commandNode in node.ChildNodes)
                                {
                                    switch (commandNode.Name)
                                    {
                                        case "SetMaxCapacity":
                                            // The comparison is exact and case-sensitive: "true"
                                            // or " True" leaves the bit clear.
                                            if (commandNode.InnerText == "True")
                                                nCommand |= 0x1;
                                            break;
                                        case "SetMinCapacity":
                                            if (commandNode.InnerText == "True")
                                                nCommand |= 0x2;
                                            break;
                                        case "SetFastCharge":
                                            if (commandNode.InnerText == "True")
                                                nCommand |= 0x4;
                                            break;
                                    }
                                }
                            }
                            else if (node.Name == "Data")
                            {
                                foreach (XmlNode dataNode in node.ChildNodes)
                                {
                                    switch (dataNode.Name)
                                    {
                                        case "MaxCapacity":
                                            try
                                            {
                                                // Non-numeric text is ignored and keeps the previous
                                                // value, 0 by default, which the clamp below then
                                                // raises to 20.
                                                nMaxCapacity = Convert.ToInt32(dataNode.InnerText);
                                            }
                                            catch {}
                                            break;
                                        case "MinCapacity":
                                            try
                                            {
                                                nMinCapacity = Convert.ToInt32(dataNode.InnerText);
                                            }
                                            catch { }
                                            break;
                                        case "FastCharge":
                                            try
                                            {
                                                nFastCharge = Convert.ToInt32(dataNode.InnerText);
                                            }
                                            catch { }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Both capacities are clamped to 20..100: 5 becomes 20, 150 becomes 100 and a
                // missing value becomes 20. FastCharge is not clamped; only its low 8 bits are
                // kept when it is stored.
                if (nMaxCapacity < 20)
                    nMaxCapacity = 20;

                if (nMaxCapacity > 100)
                    nMaxCapacity = 100;

                if (nMinCapacity < 20)
                    nMinCapacity = 20;

                if (nMinCapacity > 100)
                    nMinCapacity = 100;

                // Masking with 0xFF keeps the low byte of each value before the narrowing cast.
                byteInputData[0] = (byte)(0x000000FF & nCommand);
                byteInputData[1] = (byte)(0x000000FF & nMaxCapacity);
                byteInputData[2] = (byte)(0x000000FF & nMinCapacity);
                byteInputData[3] = (byte)(0x000000FF & nFastCharge);
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Skips byte 0 and reads seven spans from bytes 1..28 in szWeekDays order. Each span is
        /// BCD start hour, start minute, stop hour and stop minute, so the buffer needs at least 29
        /// bytes or the method returns false. For Monday, bytes 5..8 holding 0x09, 0x30, 0x17, 0x00
        /// become Start 09:30 and Stop 17:00.
        /// </summary>
        public static bool ConvertPowerScheduleDataArrayToXml(byte[] arrayData, ref string szXmlData)
        {
            bool bResult = false;
            try
            {
                XmlDocument xmlDocioOutput = new XmlDocument();
                XmlNode rootNode = xmlDocioOutput.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDocioOutput.AppendChild(rootNode);

                XmlNode root = xmlDocioOutput.CreateElement("GetPeakShiftTimesOutput", "schemas-hp-com.casl");
                xmlDocioOutput.AppendChild(root);
                XmlNode outputNode = xmlDocioOutput.CreateElement("Output");
                root.AppendChild(outputNode);

                XmlNode dataNode = xmlDocioOutput.CreateElement("Data");
                outputNode.AppendChild(dataNode);
                // Begins at 1 because byte 0 is not a time; ConvertPowerScheduleXmlToDataArray
                // stores 29 there.
                int index = 1;
                for (int i = 0; i < 7; ++i)
                {
                    XmlNode dayNode = xmlDocioOutput.CreateElement(szWeekDays[i]);
                    dataNode.AppendChild(dayNode);
                    XmlNode timespanNode = xmlDocioOutput.CreateElement("Timespan");
                    dayNode.AppendChild(timespanNode);
                    int set = index;
                    // A span is treated as empty when the bitwise OR of its four bytes is 255, as
                    // with the 255 filler written by the XML-to-array methods. The day then keeps
                    // an empty Timespan element.
                    if (255 != (arrayData[set] | arrayData[set + 1] | arrayData[set + 2] | arrayData[set + 3]))
                    {
                        int nStartHour = ConvertFromBCD(arrayData[set]);
                        int nStartMinute = ConvertFromBCD(arrayData[set + 1]);
                        int nEndHour = ConvertFromBCD(arrayData[set + 2]);
                        int nEndMinute = ConvertFromBCD(arrayData[set + 3]);

                        XmlNode node = xmlDocioOutput.CreateElement("Start");
                        node.InnerText = String.Format("{0}:{1}", nStartHour.ToString("00"), nStartMinute.ToString("00"));
                        timespanNode.AppendChild(node);

                        node = xmlDocioOutput.CreateElement("Stop");
                        node.InnerText = String.Format("{0}:{1}", nEndHour.ToString("00"), nEndMinute.ToString("00"));
                        timespanNode.AppendChild(node);
                    }

                    index += 4;
                }
                szXmlData = xmlDocioOutput.OuterXml;
                bResult = true;
            }
            catch
            {
            }

            return bResult;
        }

        /// <summary>
        /// Reads two spans per day, the first from bytes 1..28 and the second from bytes 29..56.
        /// Day i therefore uses bytes 1 + 4*i and 29 + 4*i, and the buffer needs 57 bytes;
        /// Wednesday (i = 3), for example, comes from bytes 13..16 and 41..44. AppendTimeSpanNode
        /// writes each span or skips it when it is empty.
        /// </summary>
        public static bool ConvertIntelligentHibernateTimesDataArrayToXml(byte[] arrayData, ref string szXmlData)
        {
            bool bResult = false;
            try
            {
                XmlDocument xmlDocioOutput = new XmlDocument();
                XmlNode rootNode = xmlDocioOutput.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDocioOutput.AppendChild(rootNode);

                XmlNode root = xmlDocioOutput.CreateElement("GetIntelligentHibernateTimesOutput", "schemas-hp-com.casl");
                xmlDocioOutput.AppendChild(root);
                XmlNode outputNode = xmlDocioOutput.CreateElement("Output");
                root.AppendChild(outputNode);

                XmlNode dataNode = xmlDocioOutput.CreateElement("Data");
                outputNode.AppendChild(dataNode);
                int index = 1;
                int index2 = 29;
                for (int i = 0; i < 7; ++i)
                {
                    XmlNode dayNode = xmlDocioOutput.CreateElement(szWeekDays[i]);
                    dataNode.AppendChild(dayNode);
                    XmlNode timespanNode = xmlDocioOutput.CreateElement("Timespan");
                    dayNode.AppendChild(timespanNode);
                    int set = index;
                    AppendTimeSpanNode(arrayData, xmlDocioOutput, set, timespanNode);
                    set = index2;
                    AppendTimeSpanNode(arrayData, xmlDocioOutput, set, timespanNode);

                    index += 4;
                    index2 += 4;
                }
                szXmlData = xmlDocioOutput.OuterXml;
                bResult = true;
            }
            catch
            {
            }

            return bResult;
        }

        /// <summary>
        /// Uses the same 57-byte, two-span layout and the same Start1/Stop1/Start2/Stop2 elements
        /// as the hibernate conversion; only the root element name differs.
        /// </summary>
        public static bool ConvertIntelligentChargeSchedulerDataArrayToXml(byte[] arrayData, ref string szXmlData)
        {
            bool bResult = false;
            try
            {
                XmlDocument xmlDocioOutput = new XmlDocument();
                XmlNode rootNode = xmlDocioOutput.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDocioOutput.AppendChild(rootNode);

                XmlNode root = xmlDocioOutput.CreateElement("GetIntelligentChargeSchedulerOutput", "schemas-hp-com.casl");
                xmlDocioOutput.AppendChild(root);
                XmlNode outputNode = xmlDocioOutput.CreateElement("Output");
                root.AppendChild(outputNode);

                XmlNode dataNode = xmlDocioOutput.CreateElement("Data");
                outputNode.AppendChild(dataNode);
                int index = 1;
                int index2 = 29;
                for (int i = 0; i < 7; ++i)
                {
                    XmlNode dayNode = xmlDocioOutput.CreateElement(szWeekDays[i]);
                    dataNode.AppendChild(dayNode);
                    XmlNode timespanNode = xmlDocioOutput.CreateElement("Timespan");
                    dayNode.AppendChild(timespanNode);
                    int set = index;
                    AppendTimeSpanNode(arrayData, xmlDocioOutput, set, timespanNode);
                    set = index2;
                    AppendTimeSpanNode(arrayData, xmlDocioOutput, set, timespanNode);

                    index += 4;
                    index2 += 4;
                }
                szXmlData = xmlDocioOutput.OuterXml;
                bResult = true;
            }
            catch
            {
            }

            return bResult;
        }

        /// <summary>
        /// Decodes the four BCD bytes at set and appends them to timespanNode. Offsets below 29
        /// belong to the first table and produce Start1/Stop1, and all others produce Start2/Stop2.
        /// A span whose bytes OR to 255 adds nothing, and an offset past the array end throws to
        /// the calling method's catch.
        /// </summary>
        private static void AppendTimeSpanNode(byte[] arrayData, System.Xml.XmlDocument doc, int set, System.Xml.XmlNode timespanNode)
        {
            if (255 != (arrayData[set] | arrayData[set + 1] | arrayData[set + 2] | arrayData[set + 3]))
            {
                int nStartHour = ConvertFromBCD(arrayData[set]);
                int nStartMinute = ConvertFromBCD(arrayData[set + 1]);
                int nEndHour = ConvertFromBCD(arrayData[set + 2]);
                int nEndMinute = ConvertFromBCD(arrayData[set + 3]);
                if (set < 29)
                {
                    XmlNode node = doc.CreateElement("Start1");
                    node.InnerText = String.Format("{0}:{1}", nStartHour.ToString("00"), nStartMinute.ToString("00"));
                    timespanNode.AppendChild(node);

                    node = doc.CreateElement("Stop1");
                    node.InnerText = String.Format("{0}:{1}", nEndHour.ToString("00"), nEndMinute.ToString("00"));
                    timespanNode.AppendChild(node);
                }
                else
                {
                    XmlNode node = doc.CreateElement("Start2");
                    node.InnerText = String.Format("{0}:{1}", nStartHour.ToString("00"), nStartMinute.ToString("00"));
                    timespanNode.AppendChild(node);

                    node = doc.CreateElement("Stop2");
                    node.InnerText = String.Format("{0}:{1}", nEndHour.ToString("00"), nEndMinute.ToString("00"));
                    timespanNode.AppendChild(node);
                }
            }
        }
        /// <summary>
        /// Fills a power schedule buffer from the Data element, found by position (first child of
        /// the root's first child) rather than by name. Each day is matched by its element name,
        /// and Start and Stop come from the day's first child. Byte 0 is set to 29 and every other
        /// byte to 255 first, so a day that is missing, has an empty Timespan or lacks Start or
        /// Stop stays empty. A malformed or out-of-range time makes the result false, but
        /// processing continues with the next day.
        /// </summary>
        public static bool ConvertPowerScheduleXmlToDataArray(string xmlString, byte[] byteInputData)
        {
            bool bResult = true;

            try
            {
                // A null or empty string, or a buffer under 29 bytes, returns false without
                // writing anything.
                if (!string.IsNullOrEmpty(xmlString) && byteInputData.Length >= 29)
                {
                    byteInputData[0] = 29;

                    int index = 0;
                    // Overwrites the whole rest of the buffer, even beyond byte 28, so stale data
                    // cannot read back as a span.
                    for (index = 1; index < byteInputData.Length; ++index)
                        byteInputData[index] = 255;
                    index = 1;

                    XmlDocument xmlDocioInput = new XmlDocument();
                    xmlDocioInput.XmlResolver = null;
                    xmlDocioInput.LoadXml(xmlString);

                    XmlNode dataNode = xmlDocioInput.DocumentElement.ChildNodes[0].ChildNodes[0];
                    for (int i = 0; i < 7; i++)
                    {
                        foreach (XmlNode node in dataNode.ChildNodes)
                        {
                            if (node.Name == szWeekDays[i])
                            {
                                // Only the day's first child is read as the timespan; an empty one
                                // leaves the day at 255 without affecting the result.
                                XmlNode timespanNode = node.ChildNodes[0];
                                if (timespanNode.ChildNodes.Count <= 0)
                                    break;
                                

                                string szStart = string.Empty;
                                string szEnd = string.Empty;

                                foreach (XmlNode timespan in timespanNode.ChildNodes)
                                {
                                    switch (timespan.Name)
                                    {
                                        case "Start":
                                            szStart = timespan.InnerText;
                                            break;
                                        case "Stop":
                                            szEnd = timespan.InnerText;
                                            break;
                                    }
                                }

                                // A day lacking either time is skipped, not treated as an error.
                                if (string.IsNullOrEmpty(szStart) || string.IsNullOrEmpty(szEnd))
                                    break;
                                

                                string[] szStartTime = szStart.Split(':');
                                string[] szEndTime = szEnd.Split(':');

                                // Each time must split on ':' into exactly two parts; "09:30:00"
                                // or "0930" makes the whole result false.
                                if (szStartTime.Length != 2 || szEndTime.Length != 2)
                                {
                                    bResult = false;
                                    break;
                                }
                                else
                                {
                                    try
                                    {
                                        int nStartHour = Convert.ToInt32(szStartTime[0]);
                                        int nStartMinute = Convert.ToInt32(szStartTime[1]);
                                        int nEndHour = Convert.ToInt32(szEndTime[0]);
                                        int nEndMinute = Convert.ToInt32(szEndTime[1]);

                                        // Hours must be 0..23 and minutes 0..59; an out-of-range
                                        // time leaves the span at 255 and sets the result false.
                                        if ((nStartHour < 24 && nStartHour >= 0) && (nStartMinute >= 0 && nStartMinute < 60)
                                            && (nEndHour < 24 && nEndHour >= 0) && (nEndMinute >= 0 && nEndMinute < 60))
                                        {
                                            // Encodes each value as packed BCD with the tens in
                                            // the high nibble: 17 gives (1 << 4) | 7 = 0x17 and 9
                                            // gives 0x09, the inverse of ConvertFromBCD.
                                            byteInputData[index] = (byte)((nStartHour / 10 << 4) | nStartHour % 10);
                                            byteInputData[index + 1] = (byte)((nStartMinute / 10 << 4) | nStartMinute % 10);
                                            byteInputData[index + 2] = (byte)((nEndHour / 10 << 4) | nEndHour % 10);
                                            byteInputData[index + 3] = (byte)((nEndMinute / 10 << 4) | nEndMinute % 10);
                                        }
                                        else
                                        {
                                            bResult = false;
                                        }
                                        // Only the first child named after the day is used; later
                                        // duplicates are never read.
                                        break;
                                    }
                                    catch
                                    {
                                        bResult = false;
                                        break;
                                    }
                                }
                            }
                        }
                        // Advances even when the day was missing or failed, keeping day i at byte
                        // 1 + 4*i.
                        index += 4;
                    }
                }
                else
                {
                    bResult = false;
                }
            }
            catch
            {
                // Any exception from parsing or navigating the XML, such as a missing Data
                // element, ends with false and leaves whatever bytes were already written.
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Fills a hibernate schedule buffer: byte 0 becomes 57 and every other byte 255, then each
        /// day's first and second spans go to 1 + 4*i and 29 + 4*i. Every child of the day element
        /// that has children is read for Start1, Stop1, Start2 and Stop2. Only the first element
        /// matching the day name is used. Second spans are written at offsets 29 to 56, so a full
        /// layout needs 57 bytes.
        /// </summary>
        public static bool ConvertIntelligentHibernateTimesXmlToDataArray(string xmlString, byte[] byteInputData)
        {
            bool bResult = true;

            try
            {
                if (!string.IsNullOrEmpty(xmlString) && byteInputData.Length >= 29)
                {
                    byteInputData[0] = 57;

                    int index = 0;
                    int index2 = 0;
                    for (int i = 1; i < byteInputData.Length; ++i)
                        byteInputData[i] = 255;

                    index = 1;
                    index2 = 29;
                    XmlDocument xmlDocioInput = new XmlDocument();
                    xmlDocioInput.XmlResolver = null;
                    xmlDocioInput.LoadXml(xmlString);

                    XmlNode dataNode = xmlDocioInput.DocumentElement.ChildNodes[0].ChildNodes[0];
                    for (int i = 0; i < 7; i++)
                    {
                        foreach (XmlNode node in dataNode.ChildNodes)
                        {
                            if (node.Name == szWeekDays[i])
                            {
                                foreach(XmlNode timeNode in node.ChildNodes)
                                {
                                    // Children without child nodes, such as an empty Timespan, are
                                    // skipped.
                                    if (timeNode.ChildNodes.Count > 0)
                                    {
                                        string szStart = string.Empty;
                                        string szEnd = string.Empty;
                                        string szStart2 = string.Empty;
                                        string szEnd2 = string.Empty;

                                        foreach (XmlNode timespan in timeNode.ChildNodes)
                                        {
                                            switch (timespan.Name)
                                            {
                                                case "Start1":
                                                    szStart = timespan.InnerText;
                                                    break;
                                                case "Stop1":
                                                    szEnd = timespan.InnerText;
                                                    break;
                                                case "Start2":
                                                    szStart2 = timespan.InnerText;
                                                    break;
                                                case "Stop2":
                                                    szEnd2 = timespan.InnerText;
                                                    break;
                                            }

                                        }

                                        // A bad span of any day makes the result false. Bytes
                                        // written before or after a failure stay in place.
                                        bResult &= UpdateByteInputData(index, szStart, szEnd, byteInputData);
                                        // The &= operator does not short-circuit, so the second
                                        // span is still parsed and written after the first has
                                        // failed.
                                        bResult &= UpdateByteInputData(index2, szStart2, szEnd2, byteInputData);

                                    }
                                }
                                break;
                            }
                        }
                        index += 4;
                        index2 += 4;
                    }
                }
                else
                {
                    bResult = false;
                }
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Follows the same steps and element names as
        /// ConvertIntelligentHibernateTimesXmlToDataArray. The root element name is not checked, so
        /// either document shape is accepted by both methods.
        /// </summary>
        public static bool ConvertIntelligentChargeSchedulerXmlToDataArray(string xmlString, byte[] byteInputData)
        {
            bool bResult = true;

            try
            {
                if (!string.IsNullOrEmpty(xmlString) && byteInputData.Length >= 29)
                {
                    byteInputData[0] = 57;

                    int index = 0;
                    int index2 = 0;
                    for (int i = 1; i < byteInputData.Length; ++i)
                        byteInputData[i] = 255;

                    index = 1;
                    index2 = 29;
                    XmlDocument xmlDocioInput = new XmlDocument();
                    xmlDocioInput.XmlResolver = null;
                    xmlDocioInput.LoadXml(xmlString);

                    XmlNode dataNode = xmlDocioInput.DocumentElement.ChildNodes[0].ChildNodes[0];
                    for (int i = 0; i < 7; i++)
                    {
                        foreach (XmlNode node in dataNode.ChildNodes)
                        {
                            if (node.Name == szWeekDays[i])
                            {
                                foreach (XmlNode timeNode in node.ChildNodes)
                                {
                                    if (timeNode.ChildNodes.Count > 0)
                                    {
                                        string szStart = string.Empty;
                                        string szEnd = string.Empty;
                                        string szStart2 = string.Empty;
                                        string szEnd2 = string.Empty;

                                        foreach (XmlNode timespan in timeNode.ChildNodes)
                                        {
                                            switch (timespan.Name)
                                            {
                                                case "Start1":
                                                    szStart = timespan.InnerText;
                                                    break;
                                                case "Stop1":
                                                    szEnd = timespan.InnerText;
                                                    break;
                                                case "Start2":
                                                    szStart2 = timespan.InnerText;
                                                    break;
                                                case "Stop2":
                                                    szEnd2 = timespan.InnerText;
                                                    break;
                                            }

                                        }

                                        // Both calls run for every populated child of the day, so
                                        // a day element with two such children writes the same
                                        // slots twice and the later values win.
                                        bResult &= UpdateByteInputData(index, szStart, szEnd, byteInputData);
                                        bResult &= UpdateByteInputData(index2, szStart2, szEnd2, byteInputData);

                                    }
                                }
                                break;
                            }
                        }
                        index += 4;
                        index2 += 4;
                    }
                }
                else
                {
                    bResult = false;
                }
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }
        /// <summary>
        /// Encodes one span at index as four BCD bytes. An empty start or stop counts as success
        /// and writes nothing, leaving the 255 filler. A time that does not split into two parts,
        /// is not numeric or is out of range returns false. For "23:59" to "06:05" the bytes are
        /// 0x23, 0x59, 0x06, 0x05. An index past the buffer end throws inside the try and also
        /// returns false.
        /// </summary>
        private static bool UpdateByteInputData(int index, string szStart, string szStop, byte[] byteInputData)
        {
            if (!string.IsNullOrEmpty(szStart) && !string.IsNullOrEmpty(szStop))
            {

                string[] szStartTime = szStart.Split(':');
                string[] szEndTime = szStop.Split(':');

                if (szStartTime.Length == 2 && szEndTime.Length == 2)
                {
                    try
                    {
                        int nStartHour = Convert.ToInt32(szStartTime[0]);
                        int nStartMinute = Convert.ToInt32(szStartTime[1]);
                        int nEndHour = Convert.ToInt32(szEndTime[0]);
                        int nEndMinute = Convert.ToInt32(szEndTime[1]);

                        if ((nStartHour < 24 && nStartHour >= 0) && (nStartMinute >= 0 && nStartMinute < 60)
                            && (nEndHour < 24 && nEndHour >= 0) && (nEndMinute >= 0 && nEndMinute < 60))
                        {
                            byteInputData[index] = (byte)((nStartHour / 10 << 4) | nStartHour % 10);
                            byteInputData[index + 1] = (byte)((nStartMinute / 10 << 4) | nStartMinute % 10);
                            byteInputData[index + 2] = (byte)((nEndHour / 10 << 4) | nEndHour % 10);
                            byteInputData[index + 3] = (byte)((nEndMinute / 10 << 4) | nEndMinute % 10);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the warranty date as ASCII digits: the year, then two month digits, then two day
        /// digits, which is 6 bytes in two-digit mode and 8 in four-digit mode. In two-digit mode
        /// nYear starts at 20, so digits d1 d2 give 2000 + 10*d1 + d2. A zero year, month or day
        /// returns false with szWarranty unchanged. A month or day that DateTime rejects throws,
        /// since nothing here catches it. On success the date is formatted with the current
        /// culture's short date pattern.
        /// </summary>
        public static bool ConvertWarrantyArrayToString(byte[] arrayData, ref string szWarranty)
        {
            bool bResult = false;
            int nYear = 20;
            int nYearDigits = 2;

            if (eBiosFeatureWareantyYearDigits == InitializationType.FourDigitsYear)
            {
                nYearDigits = 4;
                nYear = 0;
            }
            int index = 0;
            for (index = 0; index < nYearDigits; ++index)
            {
                // Subtracting '0' turns an ASCII digit byte into its value; index ends just past
                // the year digits, where the month starts.
                nYear = nYear * 10 + (arrayData[index] - '0');
            }

            int nMonth = (arrayData[index++] - '0');
            nMonth = nMonth * 10 + (arrayData[index++] - '0');

            int nDay = (arrayData[index++] - '0');
            nDay = nDay * 10 + (arrayData[index++] - '0');

            // In two-digit mode nYear is at least 2000 here, so only a zero month or day can fail
            // this check.
            if (nYear != 0 && nMonth != 0 && nDay != 0)
            {
                DateTime dateTime = new DateTime(nYear, nMonth, nDay);
                szWarranty = dateTime.ToString("d");
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Parses szWarranty with DateTime.Parse under the current culture and writes it as ASCII
        /// digits in the layout ConvertWarrantyArrayToString reads. Four-digit mode writes two
        /// century digits first, then the year within the century, the month and the day. For year
        /// 2157, the century 21 gives '2','1' and the remainder 57 gives '5','7'. Unparseable text
        /// or a buffer that is too short is caught and returns false; a short buffer keeps the
        /// digits written before the failure.
        /// </summary>
        public static bool ConvertWarrantyDateStringToDataArray(string szWarranty, byte[] byteInputData)
        {
            bool bResult = false;
            try
            {
                DateTime dtWarranty = DateTime.Parse(szWarranty);
                int nYear = dtWarranty.Year;
                int nMonth = dtWarranty.Month;
                int nDay = dtWarranty.Day;

                bool bIsFourDigitsYear = true;
                if (eBiosFeatureWareantyYearDigits == InitializationType.TwoDigitsYear)
                {
                    // Two-digit mode keeps only the year within the century, so 2157 becomes 57.
                    nYear %= 100;
                    bIsFourDigitsYear = false;
                }

                // DateTime already guarantees a valid month and day, and the year always fits the
                // configured mode. This check therefore fails only when
                // eBiosFeatureWareantyYearDigits is neither mode.
                if (IsValidWarrantyYear(nYear) && nMonth >= 1 && nMonth <= 12 && nDay >= 1 && nDay <= 31)
                {
                    int index = 0;
                    if (bIsFourDigitsYear)
                    {
                        int nCentury = nYear / 100;
                        byteInputData[index++] = (byte)(0x000000FF & (nCentury / 10 + '0'));
                        byteInputData[index++] = (byte)(0x000000FF & (nCentury % 10 + '0'));

                        nYear %= 100;
                    }

                    byteInputData[index++] = (byte)(0x000000FF & (nYear / 10 + '0'));
                    byteInputData[index++] = (byte)(0x000000FF & (nYear % 10 + '0'));

                    byteInputData[index++] = (byte)(0x000000FF & (nMonth / 10 + '0'));
                    byteInputData[index++] = (byte)(0x000000FF & (nMonth % 10 + '0'));

                    byteInputData[index++] = (byte)(0x000000FF & (nDay / 10 + '0'));
                    byteInputData[index++] = (byte)(0x000000FF & (nDay % 10 + '0'));

                    bResult = true;
                }
            }
            catch
            {
            }
            return bResult;
        }

        /// <summary>
        /// Returns false for any mode other than FourDigitsYear and TwoDigitsYear; four-digit years
        /// only need to be non-negative.
        /// </summary>
        private static bool IsValidWarrantyYear(int nYear)
        {
            bool bResult = false;
            if (eBiosFeatureWareantyYearDigits == InitializationType.FourDigitsYear)
            {
                if (nYear >= 0)
                {
                    bResult = true;
                }
            }
            else if (eBiosFeatureWareantyYearDigits == InitializationType.TwoDigitsYear)
            {
                if (nYear >= 0 && nYear <= 99)
                    bResult = true;
            }
            return bResult;
        }


        /// <summary>
        /// Decodes a fixed layout of at least 78 bytes: fourteen 16-bit values at even offsets 0 to
        /// 26, then ASCII text for the serial number (bytes 28..43), manufacturer (44..61) and CT
        /// label (62..77). BitConverter uses the machine's byte order; on little-endian hardware,
        /// 0x10, 0x27 at offset 0 give a DesignCapacity of 10000. Values are written raw, with no
        /// unit conversion, and a shorter buffer makes the method return false.
        /// </summary>
        public static bool ConvertBatteryInfoArrayToXml(byte[] arrayData, ref string szXmlData)
        {
            bool bResult = false;
            try
            {
                XmlDocument xmlDocioOutput = new XmlDocument();
                XmlNode rootNode = xmlDocioOutput.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDocioOutput.AppendChild(rootNode);

                XmlNode root = xmlDocioOutput.CreateElement("GetBatteryInfoOutput", "schemas-hp-com.casl");
                xmlDocioOutput.AppendChild(root);
                XmlNode outputNode = xmlDocioOutput.CreateElement("Output");
                root.AppendChild(outputNode);

                XmlNode dataNode = xmlDocioOutput.CreateElement("Data");
                outputNode.AppendChild(dataNode);

                ushort wData = BitConverter.ToUInt16(arrayData, 0);
                XmlNode node = xmlDocioOutput.CreateElement("DesignCapacity");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 2);
                node = xmlDocioOutput.CreateElement("LastFullChargeCapacity");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 4);
                node = xmlDocioOutput.CreateElement("RemainingCapacity");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 6);
                node = xmlDocioOutput.CreateElement("MaxError");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 8);
                node = xmlDocioOutput.CreateElement("CycleCount");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 10);
                node = xmlDocioOutput.CreateElement("Temperature");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 12);
                node = xmlDocioOutput.CreateElement("Voltage");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 14);
                node = xmlDocioOutput.CreateElement("Current");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 16);
                node = xmlDocioOutput.CreateElement("DesignVoltage");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 18);
                node = xmlDocioOutput.CreateElement("StatusWord");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 20);
                node = xmlDocioOutput.CreateElement("CellVoltage1");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 22);
                node = xmlDocioOutput.CreateElement("CellVoltage2");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 24);
                node = xmlDocioOutput.CreateElement("CellVoltage3");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                wData = BitConverter.ToUInt16(arrayData, 26);
                node = xmlDocioOutput.CreateElement("CellVoltage4");
                node.InnerText = wData.ToString();
                dataNode.AppendChild(node);

                string szData = System.Text.Encoding.ASCII.GetString(arrayData, 28, 16);
                node = xmlDocioOutput.CreateElement("SerialNumber");
                // Trim removes NUL padding only at the ends; NULs inside the text are kept.
                node.InnerText = szData.Trim('\0');
                dataNode.AppendChild(node);

                szData = System.Text.Encoding.ASCII.GetString(arrayData, 44, 18);
                node = xmlDocioOutput.CreateElement("Manufacturer");
                node.InnerText = szData.Trim('\0');
                dataNode.AppendChild(node);

                szData = System.Text.Encoding.ASCII.GetString(arrayData, 62, 16);
                node = xmlDocioOutput.CreateElement("CTLabel");
                string szCtLabel = szData.Trim('\0');
                // The label is cut to its first 14 characters after trimming.
                node.InnerText = szCtLabel.Length > 14 ? szCtLabel.Substring(0, 14) : szCtLabel;
                dataNode.AppendChild(node);

                szXmlData = xmlDocioOutput.OuterXml;
                bResult = true;
            }
            catch
            {
            }

            return bResult;
        }

        /// <summary>
        /// Assembles bytes 0..3 little-endian into the low 32 bits: {0x78, 0x56, 0x34, 0x12} gives
        /// 0x12345678. A buffer under four bytes throws at the first read of arrayData[3], so
        /// ulWord stays unchanged and the result is false.
        /// </summary>
        public static bool ConvertByteToWord(byte[] arrayData, ref UInt64 ulWord)
        {
            bool bResult = false;
            try
            {

                ulWord = arrayData[3];
                ulWord = ulWord << 8;
                ulWord = ulWord | arrayData[2];
                ulWord = ulWord << 8;
                ulWord = ulWord | arrayData[1];
                ulWord = ulWord << 8;
                ulWord = ulWord | arrayData[0];

                bResult = true;
            }
            catch
            {
            }
            return bResult;
        }

        /// <summary>
        /// Inverse of ConvertByteToWord: writes the low 32 bits of ulWord to bytes 0..3, least
        /// significant first, and drops the upper 32 bits. With a buffer shorter than four bytes,
        /// the bytes before the failing index are still written and the result is false.
        /// </summary>
        public static bool ConvertWordToBytes(UInt64 ulWord, byte[] arrayData)
        {
            bool bResult = false;
            try
            {
                arrayData[0] = (byte)(ulWord & 0x00000000000000FF);
                arrayData[1] = (byte)((ulWord & 0x000000000000FF00) >> 8);
                arrayData[2] = (byte)((ulWord & 0x0000000000FF0000) >> 16);
                arrayData[3] = (byte)((ulWord & 0x00000000FF000000) >> 24);

                bResult = true;
            }
            catch
            {
            }
            return bResult;
        }

        /// <summary>
        /// Runs the asynchronous BIOS WMI read of the feature flags on the thread pool and blocks
        /// until it finishes. It then sets bIsFourDigitsYear from bit 0x10 of returned byte 1. It
        /// reports through the ref parameter only and does not change
        /// eBiosFeatureWareantyYearDigits. A nonzero returnCode, a missing field or any exception
        /// returns false.
        /// </summary>
        public static bool GetFeatureWarrantyYearDigits(ref bool bIsFourDigitsYear)
        {
            bool bResult = false;
            // Cleared before the call so every failure path reports a two-digit year.
            bIsFourDigitsYear = false;
            try
            {
                Task<JObject> biosSetting = Task.Run<JObject>(async () =>
                {
                    int command = Constants.BIOS_COMMAND_READ;
                    int sourceId = Constants.BIOS_SOURCE_FEATURE_FLAGS;
                    int inparams = 0;
                    byte[] inbuffer = null;
                    int outbuffersize = 128;

                    return await WMIHelper.ExecuteBiosWmiCommandAsync(command, sourceId, inparams, inbuffer, outbuffersize);
                });

                // Wait rethrows a failure of the task as an AggregateException, which the catch
                // below absorbs.
                biosSetting.Wait();

                int nResult = biosSetting.Result["returnCode"].ToObject<int>();
                if (nResult == 0)
                {
                    byte[] arrayData = biosSetting.Result["returnData"].ToObject<byte[]>();

                    if ((arrayData[1] & 0x10) != 0)
                    {
                        bIsFourDigitsYear = true;
                    }
                    bResult = true;

                }
            }
            catch
            {

            }
            return bResult;
        }
        /// <summary>
        /// Maps only 0 and 250..255 to names; every other value, 1..249 included, returns
        /// "Invalid". PrivacyPanelEvent passes the low byte of its event data here.
        /// </summary>
        public static string ConvertPrivacyPanelStateToString(int nState)
        {
            string szResult = string.Empty;
            switch (nState)
            {
                case 0:
                    szResult = "None";
                    break;
                case 250:
                    szResult = "Unsupported";
                    break;
                case 251:
                    szResult = "FSVDisabled";
                    break;
                case 252:
                    szResult = "FSVEnabled";
                    break;
                case 253:
                    szResult = "Max";
                    break;
                case 254:
                    szResult = "On";
                    break;
                case 255:
                    szResult = "Off";
                    break;
                default:
                    szResult = "Invalid";
                    break;
            }
            return szResult;
        }
        #endregion
    }
}
