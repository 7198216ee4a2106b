/*
 * Gathers PCM sample elements passed in by visiting and, once every element has been visited,
 * inserts them through the PCM collector in one synchronous batch, then hands the inserted
 * elements to the callback registered for PCMSAMPLE.
 */
using DateCollection.Common;
using System.Collections.Generic;

namespace DataCollectionManager
{
    public class BulkDataVisitor : IBulkDataVisitor
    {
        private List<PcmDataElement> _PcmDataElementList;

        public BulkDataVisitor()
        {
            _PcmDataElementList = new List<PcmDataElement>();
        }

        public void VisitDataElement(PcmDataElement pcmDataElement)
        {
            _PcmDataElementList.Add(pcmDataElement);
        }

        public void InsertData()
        {
            // An empty list skips both the insert and the callback lookup.
            if (_PcmDataElementList.Count > 0)
            {
                //insert PCM list
                List<IDataElement> elements = DataCollectorFactory.GetCollector(DataType.PCMSAMPLE).InsertDataSync(_PcmDataElementList);
                Logger.Instance.WriteLog(ErrorLevel.INFORMATION, MessageResource.InvokePCMInsertionCallback);
                DataCollectorFactory.GetDelegate(DataType.PCMSAMPLE).Invoke(elements);
            }
        }
    }

    
}
