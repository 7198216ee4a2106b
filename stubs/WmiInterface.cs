// Stand-in for the WMI library that DataCollectionManager calls and verifies as an external
// assembly: its BIOS method call, answered by the simulated laptop (Machine).
using Stubs;

namespace DateCollection.Common
{
    public enum SizeOut : uint
    {
        SizeOutNone = 0,
        SizeOutBufferSize128 = 128,
        SizeOutBufferSize4096 = 4096
    }

    public class WmiInterface
    {
        /// <summary>
        /// True when the BIOS returned code 0; output then holds the number of bytes sizeOut names.
        /// </summary>
        public bool ExecuteWmiMethod(uint command, uint commandType, uint sizeIn, SizeOut sizeOut, byte[] input, out byte[] output)
        {
            return Machine.Call((int)command, (int)commandType, (int)sizeIn, input, (int)sizeOut, out output) == 0;
        }
    }
}
