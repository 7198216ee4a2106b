/*
 * Tests for the CalraRio SDK handler and a second handler type of the same name, each checked
 * against the machine file that TestMachine.Use writes and points the BIOS calls at. Every test
 * calls Use before it builds a handler, so each handler reads a fresh copy of the shipped machine.
 * Some tests pass a change that removes or rewrites one BIOS entry, keyed like "0x2000B:0" or
 * "1:13", to reach the branches where a feature is reported as missing or a write is refused.
 */
using Xunit;

namespace Tests
{
    public class CalraRioTests
    {
        [Fact]
        public void UsbcReadersFollowThePortLayout()
        {
            // Use runs first so every BIOS call the handler makes is answered from a fresh copy of
            // the shipped machine file.
            TestMachine.Use();
            CalraRio.ICaslSdkHandler handler = new CalraRio.CaslSdkHandler();

            Assert.True(handler.GetUsbcSupported());
            Assert.Equal(2, handler.GetNumberOfUsbPorts());
            // The shipped layout yields two ports with a per-port size of 5; the feature readers
            // below then report on port 1.
            Assert.Equal(5, handler.GetSizeOfUsbPort());
            // Port 1 has everything up to Thunderbolt, port 2 only basic USB and downstream power.
            Assert.True(handler.GetBasicUsbSupport());
            Assert.True(handler.GetUsbThunderboltSupport());
            Assert.True(handler.GetUsbDownstreamPowerDeliverySupport());
            // 300 is the downstream power limit read from the shipped layout; the assertion pins
            // the number, not a unit.
            Assert.Equal(300, handler.GetUsbMaxDownstreamPower());
        }

        [Fact]
        public void UsbcReadersReportNothingWithoutALayout()
        {
            // Removing the "0x2000B:0" entry leaves no port layout to read, and the readers must
            // answer false and 0 rather than throw.
            TestMachine.Use(change: machine => ((Newtonsoft.Json.Linq.JObject)machine["bios"]).Remove("0x2000B:0"));
            CalraRio.ICaslSdkHandler handler = new CalraRio.CaslSdkHandler();

            Assert.False(handler.GetUsbcSupported());
            Assert.Equal(0, handler.GetNumberOfUsbPorts());
        }

        [Fact]
        public void ScanCodeSetIsReadBack()
        {
            TestMachine.Use();
            CalraRio.ICaslSdkHandler handler = new CalraRio.CaslSdkHandler();

            Assert.True(handler.GetSingleScanCodeSupported());
            Assert.True(handler.SetSingleScanCode(0x46));
            Assert.Equal(0x46UL, handler.GetSingleScanCode());
            // 0x20E0 comes from the machine file and does not follow the 0x46 just written; the
            // CaslSdk tests read the same last hot key after writing 0x57.
            Assert.Equal(0x20E0UL, handler.GetLastHotKey());
        }

        [Fact]
        public void PrivacyPanelStateRoundTripsAndUnknownCodesAreRefused()
        {
            TestMachine.Use();
            CalraRio.ICaslSdkHandler handler = new CalraRio.CaslSdkHandler();

            Assert.Equal(255, handler.GetPrivacyPanelState());
            Assert.True(handler.SetPrivacyPanelState(254));
            // Code 7 is refused, and the read below shows that the refused write left the 254
            // written before it in place.
            Assert.False(handler.SetPrivacyPanelState(7));
            Assert.Equal(254, handler.GetPrivacyPanelState());
        }

        [Fact]
        public void SecondHandlerVersionRoundTripsThePrivacyPanelState()
        {
            TestMachine.Use();
            // The second handler type is checked on the same machine file, so both types must
            // accept 254 and refuse 7.
            IXVEVO.ZENSANOR.CalraRio.ICaslSdkHandler handler = new IXVEVO.ZENSANOR.CalraRio.CaslSdkHandler();

            Assert.True(handler.SetPrivacyPanelState(254));
            Assert.False(handler.SetPrivacyPanelState(7));
            Assert.Equal(254, handler.GetPrivacyPanelState());
        }

        [Fact]
        public void SmartAdapterStatusNeedsTheCustomCapability()
        {
            TestMachine.Use();
            // With the shipped feature flags in "1:13", the smart adapter status reads 1.
            Assert.Equal(1UL, new CalraRio.CaslSdkHandler().GetSmartAdapterStatus());

            // Replacing the flags with "00 10" turns the status to 0 and also makes the privacy
            // panel write fail, so this one entry gates both features; new handlers are built
            // after this Use.
            TestMachine.Use(change: machine => machine["bios"]["1:13"] = "00 10");
            Assert.Equal(0UL, new CalraRio.CaslSdkHandler().GetSmartAdapterStatus());
            Assert.False(new CalraRio.CaslSdkHandler().SetPrivacyPanelState(254));
        }
    }
}
