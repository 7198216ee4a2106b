// Stand-in for the BIOS bridge SMBIOS SDK (Ixvevo.Bridge.Client.SDKs.SmbiosSDK), which is not in
// this repository: parses the raw SMBIOS table that the simulated laptop (Machine) holds.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Stubs;

namespace Ixvevo.Bridge.Client.SDKs.SmbiosSDK
{
    public static class SMBiosHelper
    {
        /// <summary>
        /// For every structure of the type, the byte at the offset of its formatted area is a
        /// string number (1-based, 0 for none) into the structure's string set.
        /// </summary>
        public static Task<List<string>> ReadString(int type, int offset)
        {
            return Task.Run(() =>
            {
                byte[] table = Machine.FromHex(Machine.Read()["smbios"]);
                List<string> result = new List<string>();
                int position = 0;

                // Each structure: type, length of the formatted area, handle (2 bytes), the rest
                // of the formatted area, then strings that each end in NUL and a closing NUL.
                while (position + 4 <= table.Length)
                {
                    int structureType = table[position];
                    int length = table[position + 1];
                    if (length < 4 || position + length > table.Length)
                    {
                        break;
                    }

                    List<string> strings = new List<string>();
                    int next = position + length;
                    if (next < table.Length && table[next] == 0)
                    {
                        next += 2;
                    }
                    else
                    {
                        while (next < table.Length && table[next] != 0)
                        {
                            int end = Array.IndexOf(table, (byte)0, next);
                            if (end < 0)
                            {
                                end = table.Length;
                            }
                            strings.Add(Encoding.ASCII.GetString(table, next, end - next));
                            next = end + 1;
                        }
                        next++;
                    }

                    if (structureType == type && offset < length)
                    {
                        int number = table[position + offset];
                        if (number > 0 && number <= strings.Count)
                        {
                            result.Add(strings[number - 1]);
                        }
                    }

                    // Type 127 ends the table.
                    if (structureType == 127)
                    {
                        break;
                    }
                    position = next;
                }
                return result;
            });
        }
    }
}
