// Stand-in: the simulated laptop behind every other stand-in in stubs/. There is no BIOS, EC,
// WMI or SMBIOS on this machine, so one JSON file describes a laptop; it is read on every call
// and written back on every write, so separate runs see each other's writes (like BIOS NVRAM).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Machine
    {
        /// <summary>
        /// Command type of the EC register interface: command 1 reads, command 2 writes.
        /// </summary>
        public const int EcCommandType = 0x45;

        /// <summary>
        /// Return code of a call for which the machine holds no data (the feature is missing).
        /// </summary>
        public const int NoDataReturnCode = 4;

        private static readonly object _lock = new object();

        /// <summary>
        /// STUB_MACHINE names the file; without it, machine.json beside this assembly is used.
        /// </summary>
        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("STUB_MACHINE");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetDirectoryName(typeof(Machine).Assembly.Location), "machine.json");
                }
                return path;
            }
        }

        public static JObject Read()
        {
            lock (_lock)
            {
                return JObject.Parse(File.ReadAllText(FilePath));
            }
        }

        /// <summary>
        /// The BIOS command call: EC register reads and writes for command type 0x45; command 2
        /// stores the input as the data that command 1 of that type returns, where that read
        /// exists; any other call returns the stored bytes cut or zero-padded to outputSize.
        /// </summary>
        public static int Call(int command, int commandType, int inputSize, byte[] input, int outputSize, out byte[] output)
        {
            lock (_lock)
            {
                JObject machine = Read();
                output = new byte[outputSize];

                if (commandType == EcCommandType)
                {
                    return CallEc(machine, command, input, output);
                }

                JObject bios = machine["bios"] as JObject ?? new JObject();
                if (command == 2)
                {
                    JProperty read = FindBiosData(bios, 1, commandType);
                    if (read == null)
                    {
                        return NoDataReturnCode;
                    }
                    byte[] data = new byte[inputSize];
                    Array.Copy(input ?? new byte[0], data, Math.Min(inputSize, input?.Length ?? 0));
                    read.Value = ToHex(data);
                    Write(machine);
                    return 0;
                }

                JProperty stored = FindBiosData(bios, command, commandType);
                if (stored == null)
                {
                    return NoDataReturnCode;
                }
                byte[] bytes = FromHex(stored.Value);
                Array.Copy(bytes, output, Math.Min(bytes.Length, outputSize));
                return 0;
            }
        }

        private static int CallEc(JObject machine, int command, byte[] input, byte[] output)
        {
            JObject ec = (JObject)machine["ec"];
            JObject registers = (JObject)ec["registers"];
            string offset = input[0].ToString();

            if (command == 2)
            {
                // The EC's own status registers ignore what the host writes to them.
                bool readOnly = ec["readOnly"] != null && ec["readOnly"].Values<int>().Contains(input[0]);
                if (!readOnly)
                {
                    registers[offset] = input[2];
                    Write(machine);
                }
                return 0;
            }

            if (command == 1 && registers[offset] != null)
            {
                if (output.Length > 0)
                {
                    output[0] = registers[offset].Value<byte>();
                }
                return 0;
            }

            return NoDataReturnCode;
        }

        /// <summary>
        /// Instances of a WMI class; a filter of the form Name='value' keeps those whose property
        /// equals the value (WMI compares names and strings without case). Null for a class the
        /// machine does not have.
        /// </summary>
        public static List<JObject> WmiInstances(string wmiClass, string property, string value)
        {
            JObject wmi = Read()["wmi"] as JObject;
            JToken instances = wmi?.GetValue(wmiClass, StringComparison.OrdinalIgnoreCase);
            if (instances == null)
            {
                return null;
            }
            return instances.Children<JObject>()
                .Where(instance => property == null ||
                    string.Equals((string)instance.GetValue(property, StringComparison.OrdinalIgnoreCase), value, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        public static byte[] FromHex(JToken token)
        {
            string hex = token.Type == JTokenType.Array ? string.Concat(token.Values<string>()) : (string)token;
            hex = new string(hex.Where(Uri.IsHexDigit).ToArray());
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }

        private static void Write(JObject machine)
        {
            File.WriteAllText(FilePath, machine.ToString());
        }

        /// <summary>
        /// Keys are "command:commandType", each number decimal or 0x-prefixed hex.
        /// </summary>
        private static JProperty FindBiosData(JObject bios, int command, int commandType)
        {
            return bios.Properties().FirstOrDefault(p =>
            {
                string[] parts = p.Name.Split(':');
                return parts.Length == 2 && ParseNumber(parts[0]) == command && ParseNumber(parts[1]) == commandType;
            });
        }

        private static long ParseNumber(string text)
        {
            text = text.Trim();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToInt64(text.Substring(2), 16) : long.Parse(text);
        }
    }
}
