using System;
using System.Collections.Generic;

namespace DateCollection.Common
{
    public delegate void DataCallbackDelegate(List<IDataElement> dataElements);

    public interface IDataElement
    {
        void Accept(IBulkDataVisitor visitor);
    }

    public interface IBulkDataVisitor
    {
        void VisitDataElement(PcmDataElement pcmDataElement);

        void InsertData();
    }

    public interface IDataCollector
    {
        bool isStarted { get; }

        bool ExecuteECStartOperation();

        bool ExecuteECStopOperation();

        /// <summary>
        /// Decodes one record body; a decoded sample is added to dataElements.
        /// </summary>
        bool ParseBinaryData(byte[] data, int dataLength, DataType dataType, ref List<IDataElement> dataElements);

        /// <summary>
        /// Stores the samples and returns those that were not stored before.
        /// </summary>
        List<IDataElement> InsertDataSync(List<PcmDataElement> pcmDataElements);
    }

    /// <summary>
    /// One PCM sample: its local time, the power state code and the power in mW.
    /// </summary>
    public class PcmDataElement : IDataElement
    {
        public DateTime SampleTime { get; set; }

        public byte PowerState { get; set; }

        public ushort Power { get; set; }

        public void Accept(IBulkDataVisitor visitor)
        {
            visitor.VisitDataElement(this);
        }
    }
}
