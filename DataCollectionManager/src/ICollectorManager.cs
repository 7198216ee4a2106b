using System.Collections.Generic;
using DateCollection.Common;

namespace DataCollectionManager
{
    public interface ICollectorManager
    {
        List<CollectorType> GetSupportedCollectorTypes();

        /// <summary>
        /// 1 when collecting, 0 when it could not start, -1 when the battery lost its hardware id.
        /// </summary>
        int StartCollecting();

        bool StopCollecting();

        void RegisterCallback(CollectorType collectorType, DataCallbackDelegate callback);

        void SaveSupportedCollectorTypesToFile(string filePath);

        void LoadSupportedCollectorTypesFromFile(string filePath);
    }
}
