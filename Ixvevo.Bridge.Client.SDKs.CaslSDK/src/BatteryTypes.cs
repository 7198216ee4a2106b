/*
 * Declares the plain data shapes the battery test passes around. There is an enum of pack
 * suppliers and a three-way result for charge control support. Four structs of public fields hold
 * a battery's test view, its test results, its raw pack properties and machine-wide battery
 * variables. Being value types, the structs are copied on assignment, so ParseBatteryData takes
 * BatteryData by ref to fill the caller's copy.
 */
namespace Ixvevo.Bridge.Client.SDKs.CaslSDK
{
    /// <summary>
    /// Battery pack supplier by the supplier digit of the manufacturer code; MAX is unknown.
    /// </summary>
    public enum PACK_SUPPLIER
    {
        /// <summary>
        /// The values are not contiguous: 6 has no member, and MAX gets 13 by implicit numbering,
        /// one past SUNWODA.
        /// </summary>
        PACK_SUPPLIER_SIMPLO = 1,
        PACK_SUPPLIER_DYNAPACK = 2,
        PACK_SUPPLIER_STL = 3,
        PACK_SUPPLIER_LGC = 4,
        PACK_SUPPLIER_SAMSUNG = 5,
        PACK_SUPPLIER_CELXPERT = 7,
        PACK_SUPPLIER_PANASONIC_SANYO = 8,
        PACK_SUPPLIER_SONY = 9,
        PACK_SUPPLIER_COSMX = 10,
        PACK_SUPPLIER_ATL = 11,
        PACK_SUPPLIER_SUNWODA = 12,
        PACK_SUPPLIER_MAX
    }

    /// <summary>
    /// BatteryTestCommandHelper.GetChargeControlStatus gives Failed when the bitmask read fails,
    /// and otherwise Supported for any set bit.
    /// </summary>
    public enum ChargeControlSupport
    {
        Supported,
        NotSupported,
        Failed
    }

    /// <summary>
    /// One battery as the battery test reads and judges it.
    /// </summary>
    public struct BatteryData
    {
        public string Manufacturer;
        public string SerialNumber;
        public string CTLabel;
        public ushort RemainingCapacity;
        /// <summary>
        /// ParseBatteryData sets this to 96 when the pack reports neither a design voltage nor a
        /// voltage; a new struct leaves it 0.
        /// </summary>
        public ushort TestResult;
        public bool Present;
        public ushort WarrantyLength;
        public ushort CalibrationType;
        public ushort DesignCycleCount;
        public bool TempAlarm;
        public bool ChargeTempOk;
        public bool BatteryCharge;
        public bool FullChargeStatus;
        public ushort ChargeCapacity;
        public bool FullCharge;
        public bool DeepDischarge;
        public bool LowVoltageDisable;
        public bool ChargeTest;
    }

    public struct HPBatteryResults
    {
        public byte deviceInstance;
        public ushort uiOverallTestResult;
        public ushort uiLogicTestResult;
        public ushort uiChargeTestResult;
    }

    public struct HPBatteryProperties
    {
        public ushort DesignCapacity;
        public ushort FullChargeCapacity;
        public ushort RemainingCapacity;
        public ushort MaxError;
        public ushort CycleCount;
        public ushort Temperature;
        public ushort Voltage;
        public ushort Current;
        public ushort DesignVoltage;
        public ushort StatusWord;
        public ushort CellVoltage1;
        public ushort CellVoltage2;
        public ushort CellVoltage3;
        public ushort CellVoltage4;
        public string Manufacturer;
        public string SerialNumber;
        public string CTLabel;
    }

    public struct HPBatteryVariables
    {
        public byte BatteryIndex;
        public ushort WarrantyLength;
        public ushort CalibrationType;
        /// <summary>
        /// As a struct field this starts at Supported, the 0 member, because a new struct zeroes
        /// its fields; the helper's own field starts at NotSupported instead.
        /// </summary>
        public ChargeControlSupport ChargeControlSupported;
        public bool ChargeTempOk;
        public bool ChargeTest;
        public ushort ChargeCapacity;
        public bool TempAlarm;
        public bool DeepDischarge;
        public bool FullCharge;
        public bool FullChargeStatus;
        public bool ACAdapterOK;
        public bool BatteryCharge;
        public ushort DesignCycleCount;
        public bool LowVoltageDisable;
        public string AdaptiveBatteryOptimizer;
        public bool ACPowerOn;
        public ushort BatteryCount;
        public uint SystemBatterySupport;
        public bool Batt_LTemp;
        public int NonHPBatteryDetection;
        public int RecalledBatteryDetection;
        public int BatteryHealthManagerSetting;
        public string BatteryHealthManagerStr;
        public int BatteryCareFunctionSetting;
    }
}
