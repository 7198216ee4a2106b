using System;
using DateCollection.Common;

namespace PCMDataCollector.Common.DataProcess
{
    /// <summary>
    /// PCMSAMPLE body, little-endian: bytes 0-3 sample time in seconds since 1970-01-01 UTC,
    /// byte 4 power state, bytes 5-6 power in mW.
    /// </summary>
    public static class PcmSampleDecoder
    {
        public const int SampleLength = 7;

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Null for a body shorter than the layout. The time is converted with the current time zone.
        /// </summary>
        public static PcmDataElement Decode(byte[] data, int dataLength)
        {
            if (dataLength < SampleLength)
            {
                return null;
            }

            uint seconds = (uint)(data[0] | data[1] << 8 | data[2] << 16 | data[3] << 24);
            return new PcmDataElement
            {
                SampleTime = TimeZoneInfo.ConvertTimeFromUtc(Epoch.AddSeconds(seconds), TimeZoneInfo.Local),
                PowerState = data[4],
                Power = (ushort)(data[5] | data[6] << 8)
            };
        }
    }
}
