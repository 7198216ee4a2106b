/*
 * Reads and writes hot-key values through a BIOS WMI command helper, wrapping each asynchronous
 * call in a synchronous method that returns a bool. Each method runs the helper on the thread
 * pool, blocks for its result and checks the "returnCode" field for zero. The read methods then
 * convert the "returnData" bytes into the caller's ulong. GetSingleScanCodeSupported reuses
 * GetSingleScanCode and reports only whether that read succeeded. No state is kept between calls.
 */
using System;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper;
using Ixvevo.Bridge.Client.SDKs.WMISDK;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands
{
    public class HotKeys
    {
        /// <summary>
        /// Reads four bytes from source 9 and converts them into ulSingleScanCode. Returns true
        /// only when the return code is zero and the conversion reports success; any exception is
        /// caught and yields false.
        /// </summary>
        public bool GetSingleScanCode(ref ulong ulSingleScanCode)
        {
            bool status = false;

            try
            {
                // Query Single Scan Code
                var task = Task.Run(async () =>
                {
                    int command = Constants.BIOS_COMMAND_READ;
                    int sourceId = 9;
                    int inparams = 0;
                    byte[] inbuffer = null;
                    int outbuffersize = 4;

                    return await WMIHelper.ExecuteBiosWmiCommandAsync(
                        command,
                        sourceId,
                        inparams,
                        inbuffer,
                        outbuffersize
                    ).ConfigureAwait(false);
                });
                // Task.Run plus ConfigureAwait(false) lets this synchronous method block on Wait
                // without the awaited helper needing the calling thread's context to finish.
                task.Wait();

                // Parse the result
                var queryResult = task.Result;
                if (queryResult["returnCode"].ToObject<int>() == 0)
                {
                    byte[] outdata = queryResult["returnData"].ToObject<byte[]>();

                    // status takes the conversion's own result, so a zero return code can still
                    // end in false if the returned bytes are not converted.
                    status = CaslSdkHelper.ConvertByteToWord(outdata, ref ulSingleScanCode);
                }
            }
            catch (Exception)
            {
            }

            return status;
        }

        /// <summary>
        /// The returned bool only says whether probing threw; the support answer goes to
        /// bSupported, and the scan code that was read is discarded.
        /// </summary>
        public bool GetSingleScanCodeSupported(ref bool bSupported)
        {
            bool status = true;
            ulong ulSinglehotkey = 0;

            try
            {
                // Support is taken to mean that a read of the single scan code succeeded.
                bSupported = GetSingleScanCode(ref ulSinglehotkey);
            }
            catch (Exception)
            {
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Writes the value as a 4-byte payload to source 9 and expects no output data; returns
        /// true only when the return code is zero.
        /// </summary>
        public bool SetSingleScanCode(ulong ulSingleScanCode)
        {
            bool status = false;

            try
            {
                // Set Single Scan Code
                var task = Task.Run(async () =>
                {
                    int command = Constants.BIOS_COMMAND_WRITE;
                    int sourceId = 9;
                    int inparams = 4;
                    byte[] inbuffer = new byte[4];
                    // Fills the 4-byte buffer from the value; inparams above matches that buffer
                    // length.
                    CaslSdkHelper.ConvertWordToBytes(ulSingleScanCode, inbuffer);
                    int outbuffersize = 0;

                    return await WMIHelper.ExecuteBiosWmiCommandAsync(
                        command,
                        sourceId,
                        inparams,
                        inbuffer,
                        outbuffersize
                    ).ConfigureAwait(false);
                });
                task.Wait();

                var setResult = task.Result;
                if (setResult["returnCode"].ToObject<int>() == 0)
                {
                    status = true;
                }
            }
            catch
            {
            }

            return status;
        }

        /// <summary>
        /// Same read as GetSingleScanCode, but from source 10, and the converted value goes to
        /// ulLastHotKey.
        /// </summary>
        public bool GetLastHotKey(ref ulong ulLastHotKey)
        {
            bool status = false;

            try
            {
                // Query Output Key Value
                var task = Task.Run(async () =>
                {
                    int command = Constants.BIOS_COMMAND_READ;
                    int sourceId = 10;
                    int inparams = 0;
                    byte[] inbuffer = null;
                    int outbuffersize = 4;

                    return await WMIHelper.ExecuteBiosWmiCommandAsync(
                        command,
                        sourceId,
                        inparams,
                        inbuffer,
                        outbuffersize
                    ).ConfigureAwait(false);
                });
                task.Wait();

                // Parse the result
                var queryResult = task.Result;
                if (queryResult["returnCode"].ToObject<int>() == 0)
                {
                    byte[] outdata = queryResult["returnData"].ToObject<byte[]>();

                    status = CaslSdkHelper.ConvertByteToWord(outdata, ref ulLastHotKey);
                }
            }
            catch (Exception)
            {
            }

            return status;
        }
    }
}
