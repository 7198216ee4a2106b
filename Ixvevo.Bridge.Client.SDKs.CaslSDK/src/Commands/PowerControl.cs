using Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands
{
    public class PowerControl
    {
        /// <summary>
        /// True when the BIOS feature flags report the custom capabilities.
        /// </summary>
        public bool IsCustomCapabilityAvailable()
        {
            byte[] outdata;
            return BiosCommand.Execute(Constants.BIOS_COMMAND_READ, Constants.BIOS_SOURCE_FEATURE_FLAGS, null, 128, out outdata) &&
                   (outdata[0] & Constants.FEATURE_FLAG_CUSTOM_CAPABILITY) != 0;
        }

        /// <summary>
        /// The weekly peak shift schedule as the XML of ConvertPowerScheduleDataArrayToXml.
        /// </summary>
        public bool GetPeakShift(ref string szPeakShift)
        {
            byte[] outdata;
            return BiosCommand.Execute(Constants.BIOS_COMMAND_READ, Constants.BIOS_SOURCE_PEAK_SHIFT, null, 128, out outdata) &&
                   CaslSdkHelper.ConvertPowerScheduleDataArrayToXml(outdata, ref szPeakShift);
        }

        /// <summary>
        /// The battery at the index as the XML of ConvertBatteryInfoArrayToXml.
        /// </summary>
        public bool GetBatteryInfo(byte byteBatteryIndex, ref string szBatteryInfo)
        {
            byte[] outdata;
            return BiosCommand.Execute(Constants.BIOS_COMMAND_READ, Constants.BIOS_SOURCE_BATTERY_INFO, new byte[] { byteBatteryIndex }, 128, out outdata) &&
                   CaslSdkHelper.ConvertBatteryInfoArrayToXml(outdata, ref szBatteryInfo);
        }
    }
}
