namespace PCMDataCollector.Common.AppSetting
{
    public static class PcmSettings
    {
        /// <summary>
        /// Seconds between two EC power samples.
        /// </summary>
        public const uint SamplingRate = 60;

        /// <summary>
        /// Days of samples kept before the newest stored sample.
        /// </summary>
        public const int RetentionDays = 30;
    }
}
