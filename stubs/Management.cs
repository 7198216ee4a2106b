// Stand-in for the part of System.Management that DataCollectionManager calls: Mono's own
// System.Management throws NotImplementedException. WMI classes and the BIOS data-store event are
// answered by the simulated laptop (Machine).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Stubs;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Answers SELECT * FROM class [WHERE property='value'] from the machine's wmi instances.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private static readonly Regex Query = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'([^']*)')?\s*$", RegexOptions.IgnoreCase);
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public List<ManagementObject> Get()
        {
            Match match = Query.Match(_query);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query");
            }
            string property = match.Groups[2].Success ? match.Groups[2].Value : null;
            List<JObject> instances = Machine.WmiInstances(match.Groups[1].Value, property, match.Groups[3].Value);
            if (instances == null)
            {
                throw new ManagementException("Invalid class");
            }
            return instances.Select(instance => new ManagementObject(instance)).ToList();
        }
    }

    public class ManagementObject
    {
        public ManagementObject(JObject instance)
        {
            Properties = new PropertyDataCollection(instance);
        }

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName] => Properties[propertyName]?.Value;
    }

    public class PropertyDataCollection
    {
        private readonly JObject _instance;

        public PropertyDataCollection(JObject instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// Null for a property the instance does not have.
        /// </summary>
        public PropertyData this[string propertyName]
        {
            get
            {
                JToken value = _instance.GetValue(propertyName, StringComparison.OrdinalIgnoreCase);
                return value == null ? null : new PropertyData(value);
            }
        }
    }

    public class PropertyData
    {
        public PropertyData(JToken value)
        {
            // Array properties such as HardwareID arrive as string[], as WMI gives them.
            Value = value is JArray array ? (object)array.Values<string>().ToArray() : ((JValue)value).Value;
        }

        public object Value { get; }
    }

    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Authority { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path, ConnectionOptions options)
        {
        }

        /// <summary>
        /// Reaches the simulated machine; a missing or unreadable machine file fails here.
        /// </summary>
        public void Connect()
        {
            Machine.Read();
        }
    }

    public class EventQuery
    {
        public EventQuery(string queryText)
        {
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// The BIOS raises its data-store event when the store holds data (status byte 0); started
    /// while that is so, the watcher raises EventArrived once, on another thread.
    /// </summary>
    public class ManagementEventWatcher : IDisposable
    {
        private bool _started;

        public ManagementEventWatcher(ManagementScope scope, EventQuery query)
        {
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            _started = true;
            byte[] store;
            if (Machine.Call(0x20019, 0, 1, new byte[1], 1, out store) == 0 && store[0] == 0)
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    if (_started)
                    {
                        EventArrived?.Invoke(this, new EventArrivedEventArgs());
                    }
                });
            }
        }

        public void Stop()
        {
            _started = false;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
