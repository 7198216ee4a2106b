/*
 * Declares the methods a COM client calls to query USB-C port capabilities and power limits, read
 * or set a single scan code and a privacy panel state, and read the last hot key and a smart
 * adapter status.
 */
using System;
using System.Runtime.InteropServices;
using log4net;

namespace CalraRio
{
    /// <summary>
    /// The fixed GUID identifies this interface to COM, and IUnknown-only binding means clients
    /// call it through its vtable, not IDispatch late binding.
    /// </summary>
    [ComVisible(true)]
    [Guid("D03C2FC5-7E7E-4BE1-85C6-C579F534AECA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICaslSdkHandler
    {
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
        bool GetSingleScanCodeSupported();
        UInt64 GetSingleScanCode();
        bool SetSingleScanCode(UInt64 ulSingleScanCode);
        UInt64 GetLastHotKey();
        int GetPrivacyPanelState();
        bool SetPrivacyPanelState(int iStatus);
        UInt64 GetSmartAdapterStatus();

        void RegFreeCOMHello(string message);
    }
}
