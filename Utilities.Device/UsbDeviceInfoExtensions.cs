/*
 * Builds a USB device key by joining GeneratedID and BusID with an underscore.
 */
using Solnerel.Types;
using System;

namespace Utilities.Device
{
  public static class UsbDeviceInfoExtensions
  {
    public static String GetIdentificationID(this USBDeviceInfo usbDeviceInfo)
    {
      return usbDeviceInfo.GeneratedID + "_" + usbDeviceInfo.BusID;
    }
  }
}
