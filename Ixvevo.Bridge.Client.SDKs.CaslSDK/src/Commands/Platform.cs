/*
 * Gathers platform identity from SMBIOS and USB Type-C port capabilities from a BIOS WMI command,
 * exposing each as a synchronous method that returns a bool. Manufacturer and model are the first
 * string returned for SMBIOS structure type 1 at a given index. Both USB-C methods send the same
 * query and request a 0x80-byte reply. GetUsbcSupported looks only at the port count, while
 * GetUSBCConfiguration walks every per-port record and merges them into one USBTypeCInfo.
 * Failures, including caught exceptions, show up only as a false return.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.SmbiosSDK;
using Ixvevo.Bridge.Client.SDKs.WMISDK;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands
{
    /// <summary>
    /// Merged capabilities across all ports: each flag that GetUSBCConfiguration sets is true when
    /// at least one port reports it, and MaxDownstreamPower holds the largest per-port value.
    /// NumberOfPorts and SizeOfPort copy the first two reply bytes.
    /// </summary>
    public struct USBTypeCInfo
    {
        public int NumberOfPorts { get; set; }
        public int SizeOfPort { get; set; }
        public bool BasicUsbSupport { get; set; }
        public bool Usb31Gen2Support { get; set; }
        public bool Usb32Gen1Support { get; set; }
        public bool Usb32Gen2Support { get; set; }
        public bool Usb4Support { get; set; }
        public bool UpstreamPowerDeliverySupport { get; set; }
        public bool DownstreamPowerDeliverySupport { get; set; }
        public bool DisplayPortSupport { get; set; }
        public bool ThunderboltSupport { get; set; }
        public bool DisplayPortLaneX2Support { get; set; }
        public bool DisplayPortLaneX4Support { get; set; }
        public int MaxUpstreamPower { get; set; }
        public int MaxDownstreamPower { get; set; }
    }

    public class Platform
    {
        /// <summary>
        /// Returns true once the helper yields at least one string. An empty list throws on
        /// strings[0]; that exception is caught, so the method returns false and szManufacturer
        /// keeps its previous value.
        /// </summary>
        public bool GetManufacturer(ref string szManufacturer)
        {
            bool status = false;
            int index = 0x4;

            try
            {
                // From SMBios
                var task = Task.Run(async () =>
                {
                    return await SMBiosHelper.ReadString(
                        0x1, // SMBios Table 0x1 System Information.
                        index // Index for Manufacturer
                    ).ConfigureAwait(false);
                });
                task.Wait();

                // Parse the result
                List<string> strings = task.Result;
                szManufacturer = strings[0];
                status = true;
            }
            catch
            {
            }

            return status;
        }

        /// <summary>
        /// Same pattern as GetManufacturer but with string index 0x5; only the first returned
        /// string is used.
        /// </summary>
        public bool GetModelName(ref string szModelName)
        {
            bool status = false;
            int index = 0x5;

            try
            {
                // From SMBios
                var task = Task.Run(async () =>
                {
                    return await SMBiosHelper.ReadString(
                        0x1, // SMBios Table 0x1 System Information.
                        index // Index for modelname
                    ).ConfigureAwait(false);
                });
                task.Wait();

                // Parse the result
                List<string> strings = task.Result;
                szModelName = strings[0];
                status = true;
            }
            catch
            {
            }

            return status;
        }

        /// <summary>
        /// status reports whether the query returned code zero and the reply could be read;
        /// bSupported reports whether the reply lists any ports.
        /// </summary>
        public bool GetUsbcSupported(ref bool bSupported)
        {
            bool status = false;

            try
            {
                // Get Usbc Configuration
                var task = Task.Run(async () =>
                {
                    int command = 0x2000B;   //  131083
                    int sourceId = 0;
                    int inparams = 0;         //  No Data
                    byte[] inbuffer = null;
                    // The reply is 0x80 bytes, but this method reads only byte 0, the port count.
                    int outbuffersize = 0x80;  //  outdata buffer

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
                    bSupported = true;

                    // Get outdata from queryResult
                    byte[] outdata = queryResult["returnData"].ToObject<byte[]>();

                    // Checking number of ports
                    int numOfPorts = 0xff & outdata[0];

                    // Replaces the provisional true set above: for example, outdata[0] = 2 gives
                    // true and outdata[0] = 0 gives false.
                    bSupported = numOfPorts > 0 ? true : false;

                    status = true;
                }
            }
            catch (Exception)
            {
            }

            return status;
        }

        /// <summary>
        /// Issues the same query as GetUsbcSupported and decodes every per-port record. Returns
        /// true when the return code is zero and the loop completes.
        /// </summary>
        public bool GetUSBCConfiguration(ref USBTypeCInfo usbTypeCInfo)
        {
            bool status = false;

            // Reset all flags of usb Type C info
            usbTypeCInfo.NumberOfPorts = 0;
            // The struct comes in by ref, so every field is cleared first. A failed query
            // therefore leaves zeros rather than the caller's old values, and the loop below can
            // merge into a clean starting point.
            usbTypeCInfo.SizeOfPort = 0;
            usbTypeCInfo.BasicUsbSupport = false;
            usbTypeCInfo.Usb31Gen2Support = false;
            usbTypeCInfo.Usb32Gen1Support = false;
            usbTypeCInfo.Usb32Gen2Support = false;
            usbTypeCInfo.Usb4Support = false;
            usbTypeCInfo.UpstreamPowerDeliverySupport = false;
            usbTypeCInfo.DownstreamPowerDeliverySupport = false;
            usbTypeCInfo.DisplayPortSupport = false;
            usbTypeCInfo.ThunderboltSupport = false;
            usbTypeCInfo.DisplayPortLaneX2Support = false;
            usbTypeCInfo.DisplayPortLaneX4Support = false;
            usbTypeCInfo.MaxUpstreamPower = 0;
            usbTypeCInfo.MaxDownstreamPower = 0;

            try
            {
                // Get Usbc Configuration
                var task = Task.Run(async () =>
                {
                    int command = 0x2000B;   //  131083
                    int sourceId = 0;
                    int inparams = 0;         //  No Data
                    byte[] inbuffer = null;
                    int outbuffersize = 0x80;  //  outdata buffer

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
                    // Get outdata from queryResult
                    byte[] outdata = queryResult["returnData"].ToObject<byte[]>();

                    // Reply layout: byte 0 is the port count, byte 1 is the size of each per-port
                    // record, and the records begin at offset 2.
                    int totalPorts = outdata[0x0];
                    usbTypeCInfo.NumberOfPorts = totalPorts;

                    int usbCCapabilitySize = outdata[0x1];
                    usbTypeCInfo.SizeOfPort = usbCCapabilitySize;

                    // Example: 2 ports with a record size of 6 put the records at offsets 2 and 8.
                    // Each record is read at offsets +0, +1, +3 and +4 from its start.
                    int currentOffsetofPorts = 0x2;

                    // Zero ports skips the loop and still returns true with every field reset. A
                    // reply too short for the stated count throws IndexOutOfRangeException, which
                    // is caught, so the method returns false while fields from earlier ports stay
                    // merged.
                    for (int index = 0; index < totalPorts; index++)
                    {
                        byte portCapabilities = outdata[currentOffsetofPorts];

                        // Byte 0 of each record holds eight flags in bits 0 through 7. Each flag
                        // is only ever switched to true here, never back to false, so the result
                        // is an OR across all ports.
                        int basicUsb = (portCapabilities & 0x1) >> 0x0;
                        usbTypeCInfo.BasicUsbSupport = basicUsb == 0x1 ? true : usbTypeCInfo.BasicUsbSupport;

                        int usb31Gen2 = (portCapabilities & 0x2) >> 0x01;
                        usbTypeCInfo.Usb31Gen2Support = usb31Gen2 == 0x1 ? true : usbTypeCInfo.Usb31Gen2Support;

                        int upstreamPowerDelivery = (portCapabilities & 0x4) >> 0x02;
                        usbTypeCInfo.UpstreamPowerDeliverySupport = upstreamPowerDelivery == 0x1 ? true : usbTypeCInfo.UpstreamPowerDeliverySupport;

                        int downstreamPowerDelivery = (portCapabilities & 0x8) >> 0x03;
                        usbTypeCInfo.DownstreamPowerDeliverySupport = downstreamPowerDelivery == 0x1 ? true : usbTypeCInfo.DownstreamPowerDeliverySupport;

                        int displayPort = (portCapabilities & 0x010) >> 0x04;
                        usbTypeCInfo.DisplayPortSupport = displayPort == 0x1 ? true : usbTypeCInfo.DisplayPortSupport;

                        int thunderbolt = (portCapabilities & 0x020) >> 0x05;
                        usbTypeCInfo.ThunderboltSupport = thunderbolt == 0x1 ? true : usbTypeCInfo.ThunderboltSupport;

                        int usb32Gen1 = (portCapabilities & 0x040) >> 0x06;
                        usbTypeCInfo.Usb32Gen1Support = usb32Gen1 == 0x1 ? true : usbTypeCInfo.Usb32Gen1Support;

                        int usb32Gen2 = (portCapabilities & 0x080) >> 0x07;
                        usbTypeCInfo.Usb32Gen2Support = usb32Gen2 == 0x1 ? true : usbTypeCInfo.Usb32Gen2Support;

                        //usb4 support is 0x8th (LSB) bit of next byte
                        int usb4 = outdata[currentOffsetofPorts + 0x1] & 0x01;
                        usbTypeCInfo.Usb4Support = usb4 == 0x1 ? true : usbTypeCInfo.Usb4Support;

                        // Maximum Downstream Power: bits [9:0] of 5th, 4th bytes
                        short maxDownstreamPowerLsb = outdata[currentOffsetofPorts + 0x3];
                        short maxDownstreamPowerMsb = outdata[currentOffsetofPorts + 0x4];
                        // Bytes 3 and 4 of the record form a little-endian 16-bit value: for
                        // example, 0x2C and 0x01 give 0x012C = 300.
                        maxDownstreamPowerLsb |= (short)(maxDownstreamPowerMsb << 0x8);

                        // Only the low 10 bits count. With a high byte of 0xFC the value 0xFC2C
                        // masks to 0x02C = 44, and the mask also drops the sign bits when the
                        // short turns negative.
                        int maxDownstreamPower = maxDownstreamPowerLsb & 0x3ff;
                        // Keeps the largest downstream power seen across ports, starting from the
                        // reset value of 0.
                        usbTypeCInfo.MaxDownstreamPower = maxDownstreamPower > usbTypeCInfo.MaxDownstreamPower ?
                                                            maxDownstreamPower :
                                                            usbTypeCInfo.MaxDownstreamPower;

                        // Steps by the record size the reply reports rather than a fixed stride,
                        // so the next port is read from the start of its own record.
                        currentOffsetofPorts = currentOffsetofPorts + usbCCapabilitySize;
                    }
                    status = true;
                }
            }
            catch (Exception)
            {
            }

            return status;
        }
    }
}
