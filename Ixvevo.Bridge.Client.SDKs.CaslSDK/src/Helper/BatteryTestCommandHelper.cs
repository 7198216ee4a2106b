using System.Windows.Forms;
using System.Xml;
using Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper
{
    /// <summary>
    /// The machine state that Diagnostics.GetBatteryTest judges a battery by.
    /// </summary>
    public class BatteryTestCommandHelper
    {
        public ChargeControlSupport ChargeControlSupported = ChargeControlSupport.NotSupported;

        public bool GetACPowerStatus()
        {
            return SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online;
        }

        /// <summary>
        /// True when the smart adapter reports an adapter that supplies enough power.
        /// </summary>
        public bool GetSmartAdapterStatus(ref ulong ulSmartAdapterStatus)
        {
            return new SmartAdapter().GetStatus(ref ulSmartAdapterStatus) && ulSmartAdapterStatus == Constants.SMART_ADAPTER_STATUS_OK;
        }

        /// <summary>
        /// Supported when the BIOS charge control bitmask has any bit set, Failed when it cannot be
        /// read.
        /// </summary>
        public ChargeControlSupport GetChargeControlStatus(out ulong ulBatteryChargeControl)
        {
            ulBatteryChargeControl = 0;
            if (!new Diagnostics().GetBatteryChargeControl(ref ulBatteryChargeControl))
            {
                return ChargeControlSupport.Failed;
            }

            return ulBatteryChargeControl != 0 ? ChargeControlSupport.Supported : ChargeControlSupport.NotSupported;
        }

        /// <summary>
        /// Reads the elements that CaslSdkHelper.ConvertBatteryInfoArrayToXml writes. A pack that
        /// reports neither a design voltage nor a voltage is not plugged in (result 96).
        /// </summary>
        public void ParseBatteryData(XmlDocument xmlDoc, ref BatteryData batData, ref BatteryFunctionalTest.BatteryInfo batInfo)
        {
            batInfo.DesignCapacity = ReadWord(xmlDoc, "DesignCapacity");
            batInfo.FullChargeCapacity = ReadWord(xmlDoc, "LastFullChargeCapacity");
            batInfo.MaxError = ReadWord(xmlDoc, "MaxError");
            batInfo.CycleCount = ReadWord(xmlDoc, "CycleCount");
            batInfo.Temperature = ReadWord(xmlDoc, "Temperature");
            batInfo.Voltage = ReadWord(xmlDoc, "Voltage");
            batInfo.Current = ReadWord(xmlDoc, "Current");
            batInfo.DesignVoltage = ReadWord(xmlDoc, "DesignVoltage");
            batInfo.StatusWord = ReadWord(xmlDoc, "StatusWord");
            batInfo.CellVoltage1 = ReadWord(xmlDoc, "CellVoltage1");
            batInfo.CellVoltage2 = ReadWord(xmlDoc, "CellVoltage2");
            batInfo.CellVoltage3 = ReadWord(xmlDoc, "CellVoltage3");
            batInfo.CellVoltage4 = ReadWord(xmlDoc, "CellVoltage4");

            batData.RemainingCapacity = ReadWord(xmlDoc, "RemainingCapacity");
            batData.SerialNumber = xmlDoc.GetElementsByTagName("SerialNumber")[0].InnerText;
            batData.Manufacturer = xmlDoc.GetElementsByTagName("Manufacturer")[0].InnerText;
            batData.CTLabel = xmlDoc.GetElementsByTagName("CTLabel")[0].InnerText;

            if (batInfo.DesignVoltage == 0 && batInfo.Voltage == 0)
            {
                batData.TestResult = 96;
            }
        }

        private static ushort ReadWord(XmlDocument xmlDoc, string name)
        {
            return ushort.Parse(xmlDoc.GetElementsByTagName(name)[0].InnerText);
        }
    }
}
