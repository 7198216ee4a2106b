/*
 * Runs through the CaslSdkHandler queries, then Platform, Diagnostics and the two event classes,
 * printing every result as "name: value". Command-line arguments become a dictionary of optional
 * setter values. Each setter runs only when its argument is present, and just before the matching
 * getter, so the getter shows the effect of the write. The run ends by registering a battery
 * handler and a privacy-panel handler. It waits up to five seconds for one event from each, then
 * unregisters both with the same delegate instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalraRio;
using Ixvevo.Bridge.Client.SDKs.CaslSDK;
using Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands;
using Ixvevo.Bridge.Client.SDKs.CaslSDK.Events;

namespace CaslSdkExample
{
    /// <summary>
    /// Does what a COM client of CaslSdkHandler does, then the SDK calls the handler does not
    /// reach. Setters run only for the values given as name=value arguments: scancode, privacy,
    /// warranty, chargecontrol, chargeoverride.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Keys are lower-cased and values kept as typed, so "Privacy=1" gives privacy to "1".
            // The split stops at the first '=', so a value may itself contain '='. An argument
            // without '=' makes pair[1] throw IndexOutOfRangeException. A name given twice makes
            // ToDictionary throw ArgumentException.
            Dictionary<string, string> set = args.Select(arg => arg.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0].ToLowerInvariant(), pair => pair[1]);

            ICaslSdkHandler handler = new CaslSdkHandler();
            handler.RegFreeCOMHello("CaslSdkExample");
            Print("GetUsbcSupported", handler.GetUsbcSupported());
            Print("GetNumberOfUsbPorts", handler.GetNumberOfUsbPorts());
            Print("GetSizeOfUsbPort", handler.GetSizeOfUsbPort());
            Print("GetBasicUsbSupport", handler.GetBasicUsbSupport());
            Print("GetUsb31Gen2Support", handler.GetUsb31Gen2Support());
            Print("GetUsbUpstreamPowerDeliverySupport", handler.GetUsbUpstreamPowerDeliverySupport());
            Print("GetUsbDownstreamPowerDeliverySupport", handler.GetUsbDownstreamPowerDeliverySupport());
            Print("GetUsbDisplayPortSupport", handler.GetUsbDisplayPortSupport());
            Print("GetUsbThunderboltSupport", handler.GetUsbThunderboltSupport());
            Print("GetUsbDisplayPortLaneX2Support", handler.GetUsbDisplayPortLaneX2Support());
            Print("GetUsbDisplayPortLaneX4Support", handler.GetUsbDisplayPortLaneX4Support());
            Print("GetUsbMaxUpstreamPower", handler.GetUsbMaxUpstreamPower());
            Print("GetUsbMaxDownstreamPower", handler.GetUsbMaxDownstreamPower());
            Print("GetSingleScanCodeSupported", handler.GetSingleScanCodeSupported());
            if (set.ContainsKey("scancode"))
            {
                // ulong.Parse throws FormatException for a non-numeric value, ending the run
                // before the remaining calls.
                Print("SetSingleScanCode", handler.SetSingleScanCode(ulong.Parse(set["scancode"])));
            }
            Print("GetSingleScanCode", handler.GetSingleScanCode());
            Print("GetLastHotKey", handler.GetLastHotKey());
            if (set.ContainsKey("privacy"))
            {
                Print("SetPrivacyPanelState", handler.SetPrivacyPanelState(int.Parse(set["privacy"])));
            }
            Print("GetPrivacyPanelState", handler.GetPrivacyPanelState());
            Print("GetSmartAdapterStatus", handler.GetSmartAdapterStatus());

            Platform platform = new Platform();
            string manufacturer = null, modelName = null;
            // Each call returns a result and fills its ref string; both are printed, and a string
            // left null prints as nothing after the space.
            Print("Platform.GetManufacturer", platform.GetManufacturer(ref manufacturer) + " " + manufacturer);
            Print("Platform.GetModelName", platform.GetModelName(ref modelName) + " " + modelName);

            // The using block disposes Diagnostics at its end, before the event part starts.
            using (Diagnostics diagnostics = new Diagnostics())
            {
                if (set.ContainsKey("warranty"))
                {
                    Print("Diagnostics.SetWarranty", diagnostics.SetWarranty(set["warranty"]));
                }
                string warranty = null;
                Print("Diagnostics.GetWarranty", diagnostics.GetWarranty(ref warranty) + " " + warranty);

                if (set.ContainsKey("chargecontrol"))
                {
                    Print("Diagnostics.SetBatteryChargeControl", diagnostics.SetBatteryChargeControl(ulong.Parse(set["chargecontrol"])));
                }
                // Starts at 0, so the printed value is 0 when the call leaves it unchanged.
                ulong chargeControl = 0;
                Print("Diagnostics.GetBatteryChargeControl", diagnostics.GetBatteryChargeControl(ref chargeControl) + " " + chargeControl);

                if (set.ContainsKey("chargeoverride"))
                {
                    Print("Diagnostics.SetBatteryChargeControlOverride", diagnostics.SetBatteryChargeControlOverride(ulong.Parse(set["chargeoverride"])));
                }
                ulong chargeOverride = 0;
                Print("Diagnostics.GetBatteryChargeControlOverride", diagnostics.GetBatteryChargeControlOverride(ref chargeOverride) + " " + chargeOverride);

                // The three objects are filled through ref by GetBatteryTest and printed field by
                // field below.
                HPBatteryResults results = new HPBatteryResults();
                HPBatteryProperties properties = new HPBatteryProperties();
                HPBatteryVariables variables = new HPBatteryVariables();
                Print("Diagnostics.GetBatteryTest", diagnostics.GetBatteryTest(0, ref results, ref properties, ref variables, false));
                Print("  results (overall, logic, charge)", results.uiOverallTestResult + ", " + results.uiLogicTestResult + ", " + results.uiChargeTestResult);
                Print("  capacity (design, full, remaining) mAh", properties.DesignCapacity + ", " + properties.FullChargeCapacity + ", " + properties.RemainingCapacity);
                Print("  cycles, temperature C, voltage mV, current mA", properties.CycleCount + ", " + properties.Temperature + ", " + properties.Voltage + ", " + properties.Current);
                Print("  manufacturer, serial, CT label", properties.Manufacturer + ", " + properties.SerialNumber + ", " + properties.CTLabel);
                Print("  warranty years, design cycles, charge capacity %", variables.WarrantyLength + ", " + variables.DesignCycleCount + ", " + variables.ChargeCapacity);
            }

            // Counts 2, one per handler. Each handler calls Signal, and a third Signal after the
            // count reaches 0 would throw InvalidOperationException inside that handler.
            CountdownEvent received = new CountdownEvent(2);
            // The delegates are kept in variables because UnRegister must be given the same
            // instances that Register got.
            EventHandler<CaslEventArgs<int>> onBattery = (sender, e) => { Print("BatteryEvent", e.Data); received.Signal(); };
            EventHandler<CaslEventArgs<string>> onPrivacyPanel = (sender, e) => { Print("PrivacyPanelEvent", e.Data); received.Signal(); };
            BatteryEvent batteryEvent = new BatteryEvent();
            PrivacyPanelEvent privacyPanelEvent = new PrivacyPanelEvent();
            Print("BatteryEvent.Register", batteryEvent.Register(onBattery));
            Print("PrivacyPanelEvent.Register", privacyPanelEvent.Register(onPrivacyPanel));
            // The return value is ignored, so unregistering goes ahead after five seconds whether
            // or not both events came.
            received.Wait(TimeSpan.FromSeconds(5));
            Print("BatteryEvent.UnRegister", batteryEvent.UnRegister(onBattery));
            Print("PrivacyPanelEvent.UnRegister", privacyPanelEvent.UnRegister(onPrivacyPanel));
        }

        private static void Print(string name, object value)
        {
            // Main and both event handlers print through here; the lock lets one of them write at
            // a time.
            lock (typeof(Program))
            {
                Console.WriteLine(name + ": " + value);
            }
        }
    }
}
