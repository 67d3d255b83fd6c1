using System;
using System.IO;
using System.Security.Cryptography;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sv2Updater.Tests
{
    /// <summary>
    /// A temporary folder with an update package (TX firmware for 7514, RX firmware for 7517) and a
    /// stand-in device (TX A1, paired with RX R1).
    /// </summary>
    public class StandInPackage : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "sv2test-" + Guid.NewGuid().ToString("N"));
        public string DeviceFolder { get { return Path.Combine(Folder, "device"); } }
        public string DevicePath { get { return "standin:" + DeviceFolder; } }

        public StandInPackage(string txVersion = "4.5-3", string rxVersion = "4.6-12", string packageVersion = "4.6-12")
        {
            Directory.CreateDirectory(DeviceFolder);
            File.WriteAllText(Path.Combine(DeviceFolder, "device.txt"), string.Join("\n", "serial=A1", "version=" + txVersion, "deviceid=7514",
                "usbservice=9", "remote.serial=R1", "remote.version=" + rxVersion, "remote.deviceid=7517", "storage=storage", "storage.standard=1"));
            AddFile("tx.bin", true);
            AddFile("rx.bin", true);
            File.WriteAllText(Path.Combine(Folder, "contents.json"), "[" +
                "{\"FileName\":\"tx.bin\",\"DevicePath\":\"/fw/tx.bin\",\"Version\":\"" + packageVersion + "\",\"DeviceId\":\"7514\"}," +
                "{\"FileName\":\"rx.bin\",\"DevicePath\":\"/fw/rx.bin\",\"Version\":\"" + packageVersion + "\",\"DeviceId\":\"7517\"}]");
        }

        public void AddFile(string name, bool signed)
        {
            byte[] data = Guid.NewGuid().ToByteArray();
            File.WriteAllBytes(Path.Combine(Folder, name), data);
            using (MD5 md5 = MD5.Create())
            {
                byte[] sum = signed ? md5.ComputeHash(data) : new byte[16];
                File.WriteAllText(Path.Combine(Folder, name + ".md5"), BitConverter.ToString(sum).Replace("-", string.Empty).ToLower() + "  " + name + "\n");
            }
        }

        public string Events { get { string f = Path.Combine(DeviceFolder, "events.log"); return File.Exists(f) ? File.ReadAllText(f) : string.Empty; } }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
