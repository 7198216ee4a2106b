using System;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper
{
    public partial class BatteryTestDecode
    {
        /// <summary>
        /// Plain field holder for one battery entry; every field starts as null or zero until the
        /// caller sets it.
        /// </summary>
        public struct SYSDIAGBATTERIESTYPE
        {
            public string ManufacturerName;
            public string SystemID;
            public ushort Type;
        }
    }
}
