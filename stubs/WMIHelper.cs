// Stand-in for the BIOS bridge WMI SDK (Ixvevo.Bridge.Client.SDKs.WMISDK), which is not in this
// repository: the members that the CaslSDK calls, answered by the simulated laptop (Machine).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Ixvevo.Bridge.Client.SDKs.WMISDK
{
    public delegate void RpcProgressCallback(string data);

    public static class WMIHelper
    {
        private static readonly Dictionary<int, RpcProgressCallback> _listeners = new Dictionary<int, RpcProgressCallback>();

        /// <summary>
        /// Returns {"returnCode": code, "returnData": bytes}.
        /// </summary>
        public static Task<JObject> ExecuteBiosWmiCommandAsync(int command, int commandType, int inputSize, byte[] input, int outputSize)
        {
            return Task.Run(() =>
            {
                byte[] output;
                int returnCode = Machine.Call(command, commandType, inputSize, input, outputSize, out output);
                return new JObject { ["returnCode"] = returnCode, ["returnData"] = output };
            });
        }

        /// <summary>
        /// The values of one property over the instances of a class, a filter such as
        /// Name='Battery Care Function' applied; array values are flattened.
        /// </summary>
        public static Task<T> GetWmiPropertyMultiValuesAsync<T>(string property, string wmiClass, string filter, string wmiNamespace)
        {
            return Task.Run(() =>
            {
                string filterProperty = null, filterValue = null;
                if (!string.IsNullOrEmpty(filter))
                {
                    string[] parts = filter.Split(new[] { '=' }, 2);
                    filterProperty = parts[0].Trim();
                    filterValue = parts[1].Trim().Trim('\'');
                }

                JArray values = new JArray();
                foreach (JObject instance in Machine.WmiInstances(wmiClass, filterProperty, filterValue) ?? new List<JObject>())
                {
                    JToken value = instance.GetValue(property, System.StringComparison.OrdinalIgnoreCase);
                    if (value is JArray array)
                    {
                        foreach (JToken item in array)
                        {
                            values.Add(item);
                        }
                    }
                    else if (value != null)
                    {
                        values.Add(value);
                    }
                }
                return values.ToObject<T>();
            });
        }

        /// <summary>
        /// Registers the callback for a BIOS event id and delivers each event of that id that the
        /// machine holds, as the JSON text {"eventId":…,"eventData":…}, while it stays registered.
        /// </summary>
        public static Task<T> StartBiosEventListeningAsync<T>(RpcProgressCallback callback, int eventId)
        {
            return Task.Run(() =>
            {
                lock (_listeners)
                {
                    _listeners[eventId] = callback;
                }

                JArray events = Machine.Read()["events"] as JArray ?? new JArray();
                foreach (JObject biosEvent in events.Children<JObject>().Where(e => (int)e["eventId"] == eventId))
                {
                    RpcProgressCallback listener;
                    lock (_listeners)
                    {
                        _listeners.TryGetValue(eventId, out listener);
                    }
                    listener?.Invoke(biosEvent.ToString(Formatting.None));
                }
                return default(T);
            });
        }

        public static Task<T> StopBiosEventListeningAsync<T>(int eventId)
        {
            return Task.Run(() =>
            {
                lock (_listeners)
                {
                    _listeners.Remove(eventId);
                }
                return default(T);
            });
        }

        /// <summary>
        /// Ends every event registration of this process.
        /// </summary>
        public static void CloseWMIConnection()
        {
            lock (_listeners)
            {
                _listeners.Clear();
            }
        }
    }
}
