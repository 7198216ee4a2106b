/*
 * Tests for the CaslSDK command classes, its BIOS events and the static converters in
 * CaslSdkHelper. Most tests call TestMachine.Use and then patch one BIOS or SMBIOS entry of the
 * machine file to steer the code into a chosen branch. The battery tests rewrite bytes of BIOS
 * entry "1:7" through SetBatteryBytes and check what GetBatteryTest derives from them into its
 * results, properties and variables. The converter tests need no machine at all, since they only
 * turn XML into byte buffers.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml;
using Ixvevo.Bridge.Client.SDKs.CaslSDK;
using Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands;
using Ixvevo.Bridge.Client.SDKs.CaslSDK.Events;
using Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class CaslSdkTests
    {
        /// <summary>
        /// The entry holds two-digit hex bytes separated by single spaces, three characters per
        /// byte, so offset * 3 is the character index of byte offset. The replacement overwrites
        /// exactly its own length and must carry no trailing space. For example, offset 2 with "00
        /// 00" on "AA BB CC DD EE" keeps "AA BB ", writes "00 00" over characters 6 to 10 and keeps
        /// " EE".
        /// </summary>
        private static void SetBatteryBytes(JObject machine, int offset, string bytes)
        {
            string battery = (string)machine["bios"]["1:7"];
            machine["bios"]["1:7"] = battery.Substring(0, offset * 3) + bytes + battery.Substring(offset * 3 + bytes.Length);
        }

        [Fact]
        public void PlatformReadsManufacturerAndModelFromTheSmbiosTable()
        {
            TestMachine.Use();
            string manufacturer = null, modelName = null;

            // Both getters fill their ref string and return true; the text comes from the SMBIOS
            // table of the machine file.
            Assert.True(new Platform().GetManufacturer(ref manufacturer));
            Assert.True(new Platform().GetModelName(ref modelName));

            Assert.Equal("Ixvevo", manufacturer);
            Assert.Equal("Ixvevo Stand-in Laptop 14", modelName);
        }

        [Fact]
        public void ScanCodeSetIsReadBackAndLastHotKeyIsRead()
        {
            TestMachine.Use();
            HotKeys hotKeys = new HotKeys();
            ulong scanCode = 0, lastHotKey = 0;

            Assert.True(hotKeys.SetSingleScanCode(0x57));
            Assert.True(hotKeys.GetSingleScanCode(ref scanCode));
            // The last hot key stays 0x20E0 whatever scan code was set, as in the CalraRio test.
            Assert.True(hotKeys.GetLastHotKey(ref lastHotKey));

            Assert.Equal(0x57UL, scanCode);
            Assert.Equal(0x20E0UL, lastHotKey);
        }

        [Fact]
        public void BiosEventsReachTheirHandlers()
        {
            TestMachine.Use();
            int batteryData = 0;
            string privacyPanelData = null;
            // One signal per handler: the wait succeeds only once both events have fired within
            // the five seconds.
            CountdownEvent received = new CountdownEvent(2);
            EventHandler<CaslEventArgs<int>> onBattery = (sender, e) => { batteryData = e.Data; received.Signal(); };
            EventHandler<CaslEventArgs<string>> onPrivacyPanel = (sender, e) => { privacyPanelData = e.Data; received.Signal(); };
            BatteryEvent batteryEvent = new BatteryEvent();
            PrivacyPanelEvent privacyPanelEvent = new PrivacyPanelEvent();

            Assert.True(batteryEvent.Register(onBattery));
            Assert.True(privacyPanelEvent.Register(onPrivacyPanel));
            // The events arrive after Register returns, so the test waits for them instead of
            // checking the captured data at once.
            Assert.True(received.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(batteryEvent.UnRegister(onBattery));
            Assert.True(privacyPanelEvent.UnRegister(onPrivacyPanel));

            Assert.Equal(1, batteryData);
            XmlDocument xml = new XmlDocument();
            // The privacy panel event carries its data as an XML string, while the battery event
            // carries a plain int.
            xml.LoadXml(privacyPanelData);
            Assert.Equal("On", xml.GetElementsByTagName("State")[0].InnerText);
            Assert.Equal("Invoke", xml.GetElementsByTagName("Control")[0].InnerText);
        }

        [Theory]
        [InlineData("01 10", "32 30 33 31 30 35 33 31")]
        [InlineData("01 00", "33 31 30 35 33 31")]
        public void WarrantyRoundTripsInTheYearFormatTheFeatureFlagsTell(string featureFlags, string storedWarranty)
        {
            // The two flag values select the year format of the stored warranty: the same date is
            // written as eight bytes under "01 10" and as six under "01 00".
            TestMachine.Use(change: machine => machine["bios"]["1:13"] = featureFlags);
            // The year digit setting is a static in CaslSdkHelper, so it is reset here so that the
            // flags just written are read again, and reset once more at the end so the next test
            // does not inherit it.
            CaslSdkHelper.eBiosFeatureWareantyYearDigits = InitializationType.NotInitialized;
            Diagnostics diagnostics = new Diagnostics();
            string warranty = null;

            Assert.True(diagnostics.SetWarranty("2031-05-31"));
            Assert.True(diagnostics.GetWarranty(ref warranty));

            // Read parses the machine file again and shows the bytes SetWarranty wrote into
            // "1:16".
            Assert.Equal(storedWarranty, (string)TestMachine.Read()["bios"]["1:16"]);
            // GetWarranty returns the date as the current culture's short date, so the expected
            // text is built with "d" as well.
            Assert.Equal(new DateTime(2031, 5, 31).ToString("d"), warranty);
            CaslSdkHelper.eBiosFeatureWareantyYearDigits = InitializationType.NotInitialized;
        }

        [Fact]
        public void ChargeControlAndItsOverrideRoundTrip()
        {
            TestMachine.Use();
            Diagnostics diagnostics = new Diagnostics();
            ulong chargeControl = 0, chargeControlOverride = 0;

            // Charge control and its override are separate values, and each reads back exactly
            // what was written.
            Assert.True(diagnostics.SetBatteryChargeControl(6));
            Assert.True(diagnostics.SetBatteryChargeControlOverride(2));
            Assert.True(diagnostics.GetBatteryChargeControl(ref chargeControl));
            Assert.True(diagnostics.GetBatteryChargeControlOverride(ref chargeControlOverride));

            Assert.Equal(6UL, chargeControl);
            Assert.Equal(2UL, chargeControlOverride);
        }

        [Fact]
        public void PrivacyPanelStateRoundTripsAndUnknownNamesAreRefused()
        {
            TestMachine.Use();
            PrivacyPanel privacyPanel = new PrivacyPanel();
            string state = null;

            Assert.True(privacyPanel.SetState("ON"));
            // "Invalid" is refused without changing the stored state, so the read below still sees
            // the "ON" written first.
            Assert.False(privacyPanel.SetState("Invalid"));
            Assert.True(privacyPanel.GetState(ref state));

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(state);
            // GetState returns the state as XML under Output/Data/State, with "On" spelled as
            // shown rather than as it was written.
            Assert.Equal("On", xml.DocumentElement["Output"]["Data"]["State"].InnerText);
        }

        [Fact]
        public void HealthyBatteryPassesWithThePropertiesOfItsBytes()
        {
            TestMachine.Use();
            HPBatteryResults results = new HPBatteryResults();
            HPBatteryProperties properties = new HPBatteryProperties();
            HPBatteryVariables variables = new HPBatteryVariables();

            // Index 0 selects the first battery. A result code of 0 is a pass for the overall,
            // logic and charge tests.
            Assert.True(new Diagnostics().GetBatteryTest(0, ref results, ref properties, ref variables, false));

            Assert.Equal(new ushort[] { 0, 0, 0 }, new[] { results.uiOverallTestResult, results.uiLogicTestResult, results.uiChargeTestResult });
            Assert.Equal(new ushort[] { 4000, 3800, 2500, 31, 11550 }, new[] { properties.DesignCapacity, properties.FullChargeCapacity, properties.RemainingCapacity, properties.Temperature, properties.DesignVoltage });
            Assert.Equal("312-1", properties.Manufacturer);
            Assert.Equal("SN01 2025/03/14", properties.SerialNumber);
            Assert.Equal(ChargeControlSupport.Supported, variables.ChargeControlSupported);
            Assert.True(variables.ACAdapterOK);
            // 95 matches 3800 of the 4000 design capacity as a percentage.
            Assert.Equal(95, variables.ChargeCapacity);
            Assert.Equal("Maximize my battery health", variables.BatteryHealthManagerStr);
            Assert.Equal(100, variables.BatteryCareFunctionSetting);
            Assert.Equal(1U, variables.SystemBatterySupport);
        }

        [Fact]
        public void BatteryWithoutDesignCapacityIsBogusData()
        {
            // The first two bytes of "1:7" become zero, which sets the design capacity asserted as
            // 4000 above to 0.
            TestMachine.Use(change: machine => machine["bios"]["1:7"] = "00 00" + ((string)machine["bios"]["1:7"]).Substring(5));
            HPBatteryResults results = new HPBatteryResults();
            HPBatteryProperties properties = new HPBatteryProperties();
            HPBatteryVariables variables = new HPBatteryVariables();

            Assert.True(new Diagnostics().GetBatteryTest(0, ref results, ref properties, ref variables, false));

            // Overall and logic report 144 and the charge test reports 255, the same value the
            // peak-shift test expects when that test is skipped.
            Assert.Equal(new ushort[] { 144, 144, 255 }, new[] { results.uiOverallTestResult, results.uiLogicTestResult, results.uiChargeTestResult });
        }

        [Fact]
        public void BatteryWithoutFullChargeCapacityIsJudgedVeryWeak()
        {
            // Bytes 2 and 3 hold the full charge capacity, 3800 in the shipped file.
            TestMachine.Use(change: machine => SetBatteryBytes(machine, 2, "00 00"));
            HPBatteryResults results = new HPBatteryResults();
            HPBatteryProperties properties = new HPBatteryProperties();
            HPBatteryVariables variables = new HPBatteryVariables();

            Assert.True(new Diagnostics().GetBatteryTest(0, ref results, ref properties, ref variables, false));

            // With no full charge capacity, the derived charge capacity is 0 and the overall
            // result becomes 112.
            Assert.Equal(0, variables.ChargeCapacity);
            Assert.Equal(112, results.uiOverallTestResult);
        }

        [Theory]
        [InlineData("38 53 53 59 00", "38 41 33 45", 9)]
        [InlineData("35 44 35 44 00", "39 33 39 39", 1)]
        public void CalibrationTypeOfACodeWithLettersComesFromTheTables(string manufacturer, string systemId, int calibrationType)
        {
            TestMachine.Use(change: machine =>
            {
                // Five bytes from offset 44 replace the battery's manufacturer code, and the
                // SMBIOS entry at index 2 gets a new system id in place of "38 41 33 45"; together
                // they pick the calibration type from the tables.
                SetBatteryBytes(machine, 44, manufacturer);
                machine["smbios"][2] = ((string)machine["smbios"][2]).Replace("38 41 33 45", systemId);
            });
            HPBatteryResults results = new HPBatteryResults();
            HPBatteryProperties properties = new HPBatteryProperties();
            HPBatteryVariables variables = new HPBatteryVariables();

            Assert.True(new Diagnostics().GetBatteryTest(0, ref results, ref properties, ref variables, false));

            Assert.Equal(calibrationType, variables.CalibrationType);
        }

        [Fact]
        public void ExcludedSupplierIsNotCheckedForDeepDischarge()
        {
            // "312-3" is an STL pack, and its first cell reads 2500 mV.
            TestMachine.Use(change: machine =>
            {
                // Byte 48 is the last character of the manufacturer string, which turns "312-1"
                // into "312-3"; bytes 20 and 21 hold the first cell reading.
                SetBatteryBytes(machine, 48, "33");
                SetBatteryBytes(machine, 20, "C4 09");
            });
            HPBatteryResults results = new HPBatteryResults();
            HPBatteryProperties properties = new HPBatteryProperties();
            HPBatteryVariables variables = new HPBatteryVariables();

            Assert.True(new Diagnostics().GetBatteryTest(0, ref results, ref properties, ref variables, false));

            Assert.Equal("312-3", properties.Manufacturer);
            // The low cell would otherwise count as a deep discharge, but this supplier is
            // excluded from that check.
            Assert.False(variables.DeepDischarge);
        }

        [Fact]
        public void BinaryBitValueIsTheBitItself()
        {
            // 6 is binary 110, so positions 0 to 3 give 0, 1, 1, 0: the bit itself, never its
            // weight of 2 or 4.
            Assert.Equal(new[] { 0, 1, 1, 0 }, Enumerable.Range(0, 4).Select(position => CaslSdkHelper.GetBinaryBitValue(6, position)));
        }

        [Fact]
        public void ChargingInfoXmlFillsTheBufferAndReportsSuccess()
        {
            byte[] buffer = new byte[128];

            // The converter writes the command flag and then the three data values in order: True
            // becomes 1, then 80, 30 and 1.
            Assert.True(CaslSdkHelper.ConvertChargingInfoXmlToDataArray("<Root><Input><Command><SetMaxCapacity>True</SetMaxCapacity></Command>" +
                "<Data><MaxCapacity>80</MaxCapacity><MinCapacity>30</MinCapacity><FastCharge>1</FastCharge></Data></Input></Root>", buffer));

            Assert.Equal(new byte[] { 1, 80, 30, 1 }, buffer.Take(4));
        }

        [Fact]
        public void ScheduleConvertersReportAnInvalidSpanThatAValidOneFollows()
        {
            // Start1 of 25:00 is an invalid hour; the valid second span must not hide it, so both
            // converters return false.
            string schedule = "<Root><Output><Data><Monday><Timespan><Start1>25:00</Start1><Stop1>26:00</Stop1>" +
                "<Start2>08:00</Start2><Stop2>09:00</Stop2></Timespan></Monday></Data></Output></Root>";

            Assert.False(CaslSdkHelper.ConvertIntelligentHibernateTimesXmlToDataArray(schedule, new byte[128]));
            Assert.False(CaslSdkHelper.ConvertIntelligentChargeSchedulerXmlToDataArray(schedule, new byte[128]));
        }

        [Theory]
        [InlineData(0, 255)]
        [InlineData(1, 0)]
        public void ChargeTestIsSkippedInsideTheDaysPeakShift(int daysFromToday, int chargeTestResult)
        {
            // Today's day of week plus the offset, wrapped at 7; a Saturday (6) with offset 1
            // gives 7 % 7 = 0, Sunday.
            int scheduledDay = ((int)DateTime.Now.DayOfWeek + daysFromToday) % 7;
            // The scheduled day gets the window 00 00 23 59 and every other day FF FF FF FF, after
            // the leading 1D byte.
            string schedule = "1D " + string.Join(" ", Enumerable.Range(0, 7).Select(day => day == scheduledDay ? "00 00 23 59" : "FF FF FF FF"));
            TestMachine.Use(change: machine => machine["bios"]["1:33"] = schedule);
            HPBatteryResults results = new HPBatteryResults();
            HPBatteryProperties properties = new HPBatteryProperties();
            HPBatteryVariables variables = new HPBatteryVariables();

            Assert.True(new Diagnostics().GetBatteryTest(0, ref results, ref properties, ref variables, false));

            Assert.Equal(0, results.uiOverallTestResult);
            // The battery passes either way, but the charge test is skipped (255) only when today
            // is the scheduled day, and runs and passes (0) when the window is tomorrow.
            Assert.Equal(chargeTestResult, results.uiChargeTestResult);
        }
    }
}
