/*
 * Declares the IUnknown-based COM contract, with a fixed GUID, that CaslSdkHandler implements:
 * USB-C capability reads, single scan code and last hotkey access, privacy panel state, and smart
 * adapter status.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.ZENSANOR.CalraRio
{
    /// <summary>
    /// Interface function containg methods for various IXVEVO BIOS API(s)
    /// </summary>
    [Guid("D03C2FC5-7E7E-4BE1-85C6-C579F534AECA")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICaslSdkHandler
    {
        /// <summary>
        /// For an IUnknown interface, methods occupy vtable slots in declaration order, so
        /// reordering or inserting members changes the layout that existing COM clients expect.
        /// </summary>
        bool GetUsbcSupported();
        int GetNumberOfUsbPorts();
        int GetSizeOfUsbPort();
        bool GetBasicUsbSupport();
        bool GetUsb31Gen2Support();

        bool GetUsbUpstreamPowerDeliverySupport();
        bool GetUsbDownstreamPowerDeliverySupport();
        bool GetUsbDisplayPortSupport();
        bool GetUsbThunderboltSupport();
        bool GetUsbDisplayPortLaneX2Support();
        bool GetUsbDisplayPortLaneX4Support();
        int GetUsbMaxUpstreamPower();
        int GetUsbMaxDownstreamPower();
        void RegFreeCOMHello(string message);

        bool GetSingleScanCodeSupported();
        ulong GetSingleScanCode();
        bool SetSingleScanCode(UInt64 ulSingleScanCode);
        ulong GetLastHotKey();
        int GetPrivacyPanelState();
        bool SetPrivacyPanelState(int iStatus);

        ulong GetSmartAdapterStatus(); 
    }
}
