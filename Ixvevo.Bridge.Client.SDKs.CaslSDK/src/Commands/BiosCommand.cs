using System;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.WMISDK;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands
{
    /// <summary>
    /// One BIOS WMI command, run and waited on as HotKeys does it; false when the call fails or
    /// its return code is not 0.
    /// </summary>
    internal static class BiosCommand
    {
        internal static bool Execute(int command, int sourceId, byte[] inbuffer, int outbuffersize, out byte[] outdata)
        {
            outdata = null;
            try
            {
                var task = Task.Run(async () =>
                {
                    return await WMIHelper.ExecuteBiosWmiCommandAsync(
                        command,
                        sourceId,
                        inbuffer == null ? 0 : inbuffer.Length,
                        inbuffer,
                        outbuffersize
                    ).ConfigureAwait(false);
                });
                task.Wait();

                var queryResult = task.Result;
                if (queryResult["returnCode"].ToObject<int>() == 0)
                {
                    outdata = queryResult["returnData"].ToObject<byte[]>();
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
