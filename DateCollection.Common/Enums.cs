namespace DateCollection.Common
{
    /// <summary>
    /// The type byte of a TLV record in the BIOS data store; 0xFF ends the records.
    /// </summary>
    public enum DataType : byte
    {
        PCMSAMPLE = 0x01,
        CPMSTATUS = 0x02,
        CPMFLAG = 0x03
    }

    /// <summary>
    /// Each value is the bit index of the collector in the mask that the EC reports.
    /// </summary>
    public enum CollectorType
    {
        PCM = 0
    }

    public enum ErrorLevel
    {
        DEBUG,
        INFORMATION,
        WARNING,
        ERROR
    }
}
