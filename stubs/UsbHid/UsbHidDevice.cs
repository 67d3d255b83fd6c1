// Stand-in for the UsbHid library (not served by NuGet): one HID device opened by path. Reports go
// through HidSharp for a real device, or to the stand-in device for a stand-in path.
using System;
using System.Linq;
using HidSharp;

namespace UsbHid.USB
{
    public class UsbHidDevice : IDisposable
    {
        public const int ReportLength = 64;
        private HidStream stream;
        private StandInDevice standIn;

        public UsbHidDevice(string devicePath)
        {
            DevicePath = devicePath;
        }

        public string DevicePath { get; private set; }

        public bool IsConnected { get { return stream != null || standIn != null; } }

        public bool Connect()
        {
            Disconnect();
            if (StandInDevice.IsStandInPath(DevicePath))
            {
                standIn = StandInDevice.Open(DevicePath);
                return standIn != null;
            }
            try
            {
                var device = DeviceList.Local.GetHidDevices().FirstOrDefault(d => d.DevicePath == DevicePath);
                if (device != null && device.TryOpen(out stream))
                {
                    stream.ReadTimeout = 5000;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            stream = null;
            return false;
        }

        public void Disconnect()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
            standIn = null;
        }

        /// <summary>Sends one output report (report id 0, then up to 64 bytes of data).</summary>
        public bool SendMessage(byte[] data)
        {
            if (standIn != null)
            {
                standIn.Receive(data);
                return true;
            }
            if (stream == null)
            {
                return false;
            }
            var report = new byte[ReportLength + 1];
            Array.Copy(data, 0, report, 1, Math.Min(data.Length, ReportLength));
            try
            {
                stream.Write(report);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Reads one input report's data, or null when none comes.</summary>
        public byte[] ReadMessage()
        {
            if (standIn != null)
            {
                return standIn.Send();
            }
            if (stream == null)
            {
                return null;
            }
            try
            {
                var report = stream.Read();
                return report.Skip(1).ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
