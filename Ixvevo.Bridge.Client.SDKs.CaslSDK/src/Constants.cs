namespace Ixvevo.Bridge.Client.SDKs.CaslSDK
{
    /// <summary>
    /// BIOS command types (source ids) of the command classes. Command 1 reads a source and
    /// command 2 writes it.
    /// </summary>
    public static class Constants
    {
        public const int BIOS_COMMAND_READ = 1;
        public const int BIOS_COMMAND_WRITE = 2;

        // The same feature flags that CaslSdkHelper.GetFeatureWarrantyYearDigits reads; bit 0 of
        // byte 0 tells that the custom capabilities (privacy panel, smart adapter) are available.
        public const int BIOS_SOURCE_FEATURE_FLAGS = 13;
        public const byte FEATURE_FLAG_CUSTOM_CAPABILITY = 0x01;

        // Battery info: the 78-byte layout that CaslSdkHelper.ConvertBatteryInfoArrayToXml reads.
        public const int BIOS_SOURCE_BATTERY_INFO = 7;
        public const int BIOS_SOURCE_SMART_ADAPTER = 15;
        // Peak shift schedule: the 29-byte layout of CaslSdkHelper.ConvertPowerScheduleDataArrayToXml.
        public const int BIOS_SOURCE_PEAK_SHIFT = 33;
        // Byte 0 state, byte 1 visibility, byte 2 control, as the privacy panel event packs them.
        public const int BIOS_SOURCE_PRIVACY_PANEL = 59;

        // Smart adapter status of an adapter that supplies enough power.
        public const ulong SMART_ADAPTER_STATUS_OK = 1;
    }

    public enum InitializationType
    {
        NotInitialized,
        TwoDigitsYear,
        FourDigitsYear
    }
}
