using Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands
{
    public class SmartAdapter
    {
        /// <summary>
        /// The adapter status word; on failure the ref argument is left as passed in.
        /// </summary>
        public bool GetStatus(ref ulong ulStatus)
        {
            byte[] outdata;
            return BiosCommand.Execute(Constants.BIOS_COMMAND_READ, Constants.BIOS_SOURCE_SMART_ADAPTER, null, 4, out outdata) &&
                   CaslSdkHelper.ConvertByteToWord(outdata, ref ulStatus);
        }
    }
}
