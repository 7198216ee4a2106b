/*
 * Process-wide static registries map each CollectorType to its collector and each DataType to a
 * callback. CollectorManager registers the PCM collector and the callbacks, and the parse and
 * insert paths look them up by data type. Registering again for the same key replaces the earlier
 * entry.
 */
using DateCollection.Common;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.ExceptionServices;

namespace DataCollectionManager
{
    public class DataCollectorFactory
    {
        private static Dictionary<CollectorType, IDataCollector> _dataCollectors = new Dictionary<CollectorType, IDataCollector>(); // all strategies for collect data
        private static Dictionary<DataType, DataCallbackDelegate> _dataCallbackDelegates = new Dictionary<DataType, DataCallbackDelegate>(); // all registered Delegates for callback

        public static void RegisterCollector(CollectorType collectorType, IDataCollector dataCollector)
        {
            _dataCollectors[collectorType] = dataCollector;
        }

        public static void RegisterDelegate(DataType dataType, DataCallbackDelegate dataCallbackDelegate)
        {
            _dataCallbackDelegates[dataType] = dataCallbackDelegate;
        }

        public static IDataCollector GetCollector(CollectorType collectorType)
        {
            // Throws ArgumentException instead of returning null when nothing is registered, for
            // example when PCM was not detected as supported.
            if (!_dataCollectors.ContainsKey(collectorType))
            {
                throw new ArgumentException(string.Format(MessageResource.unsupportedCollectorType, collectorType));
            }

            return _dataCollectors[collectorType];
        }

        public static IDataCollector GetCollector(DataType dataType)
        {
            CollectorType collectorType = GetCollectorTypeByDataType(dataType);
            return GetCollector(collectorType);
        }

        public static CollectorType GetCollectorTypeByDataType(DataType dataType)
        {
            // Only CPMSTATUS and PCMSAMPLE map, both to PCM; any other DataType throws, so callers
            // must filter types first, as parseDataQuery does.
            switch (dataType)
            {
                case DataType.CPMSTATUS:
                case DataType.PCMSAMPLE:
                    return CollectorType.PCM;
                default:
                    throw new ArgumentException(string.Format(MessageResource.unsupportedDataType, dataType));
            }
        }

        public static Dictionary<CollectorType, IDataCollector> GetCollectors()
        {
            // Returns the live dictionary, so registering a collector while a caller iterates it
            // makes the enumeration throw InvalidOperationException.
            return _dataCollectors;
        }

        public static DataCallbackDelegate GetDelegate(DataType dataType)
        {
            // Throws when no callback was registered for the type; BulkDataVisitor.InsertData
            // calls this after inserting.
            if (!_dataCallbackDelegates.ContainsKey(dataType))
            {
                throw new ArgumentException(string.Format(MessageResource.unregisteredDataType, dataType));
            }

            return _dataCallbackDelegates[dataType];
        }
    }
}
