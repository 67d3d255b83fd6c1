// Stand-in for the UsbHid library (not served by NuGet): device discovery, handed on to HidSharp,
// plus the stand-in devices named by the USBHID_STANDIN setting (see StandInDevice).
using System;
using System.Collections.Generic;
using System.Linq;
using HidSharp;
using HidSharp.Utility;

namespace UsbHid.USB.Classes
{
    public static class DeviceDiscovery
    {
        public static int numberOfDevicesFound;
        public static List<string> listOfDevicePathNames = new List<string>();

        static DeviceDiscovery()
        {
            // HidSharp's watch thread is ended at exit before Mono suspends the other threads: caught
            // waking from HidSharp's own exit handler, it deadlocks Mono's Environment.Exit.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => HidSharpLibrary.ManualShutdown().WaitOne(5000);
        }

        /// <summary>Lists the HID devices with this vendor and product id; true when one is found.</summary>
        public static bool FindHidDevices(int vendorId, int productId)
        {
            var paths = new List<string>();
            try
            {
                paths.AddRange(DeviceList.Local.GetHidDevices(vendorId, productId).Select(d => d.DevicePath));
            }
            catch (System.Exception)
            {
                // No HID support on this host (no hidraw/udev): only stand-in devices are listed.
            }
            paths.AddRange(StandInDevice.Paths(vendorId, productId));
            listOfDevicePathNames = paths;
            numberOfDevicesFound = paths.Count;
            return numberOfDevicesFound > 0;
        }
    }
}
