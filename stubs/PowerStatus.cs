// Stand-in for the power status part of System.Windows.Forms: Mono's SystemInformation.PowerStatus
// throws NotImplementedException. The status comes from the simulated laptop's "power" entry.
using Newtonsoft.Json.Linq;
using Stubs;

namespace System.Windows.Forms
{
    public enum PowerLineStatus
    {
        Offline = 0,
        Online = 1,
        Unknown = 255
    }

    [Flags]
    public enum BatteryChargeStatus
    {
        High = 1,
        Low = 2,
        Critical = 4,
        Charging = 8,
        NoSystemBattery = 128,
        Unknown = 255
    }

    /// <summary>
    /// Windows Forms' PowerStatus queries the system again on every property read and also has
    /// BatteryFullLifetime and BatteryLifeRemaining. This stub reads its three values once, when it
    /// is built, and has no others.
    /// </summary>
    public class PowerStatus
    {
        internal PowerStatus(JObject power)
        {
            PowerLineStatus = (PowerLineStatus)Enum.Parse(typeof(PowerLineStatus), (string)power["PowerLineStatus"]);
            BatteryChargeStatus = (BatteryChargeStatus)Enum.Parse(typeof(BatteryChargeStatus), (string)power["BatteryChargeStatus"]);
            BatteryLifePercent = (float)power["BatteryLifePercent"];
        }

        public PowerLineStatus PowerLineStatus { get; }

        public BatteryChargeStatus BatteryChargeStatus { get; }

        /// <summary>
        /// 0.0 to 1.0.
        /// </summary>
        public float BatteryLifePercent { get; }
    }

    public static class SystemInformation
    {
        public static PowerStatus PowerStatus => new PowerStatus((JObject)Machine.Read()["power"]);
    }
}
