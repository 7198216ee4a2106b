/*
 * Names the power states recorded with each stored PCM sample.
 */
namespace PCMDataCollector.Common.Enums
{
    public enum PowerState
    {
        Active,
        ModernStandby,
        Suspended,
        Shutdown,
    }
}
