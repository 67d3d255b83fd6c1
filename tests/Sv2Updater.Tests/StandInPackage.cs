/*
 * Builds a temporary update package on disk for the updater tests. AddDevice writes a device
 * description folder and appends that folder to the StandIn list. AddFile writes a random payload
 * with its MD5 sum file, and the constructor adds the one device and the two payloads that
 * contents.json names. Tests hand Folder and StandIn to the updater and read Events afterwards,
 * and Dispose removes the whole tree.
 */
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
        /// <summary>The USBHID_STANDIN setting: every device added.</summary>
        public string StandIn { get; private set; }

        public StandInPackage(string txVersion = "4.5-3", string rxVersion = "4.6-12", string packageVersion = "4.6-12")
        {
            // This call must come first: creating the device folder also creates Folder, which the
            // AddFile writes below need.
            AddDevice("device", "A1", "001d", txVersion, rxVersion);
            AddFile("tx.bin", true);
            AddFile("rx.bin", true);
            File.WriteAllText(Path.Combine(Folder, "contents.json"), "[" +
                "{\"FileName\":\"tx.bin\",\"DevicePath\":\"/fw/tx.bin\",\"Version\":\"" + packageVersion + "\",\"DeviceId\":\"7514\"}," +
                "{\"FileName\":\"rx.bin\",\"DevicePath\":\"/fw/rx.bin\",\"Version\":\"" + packageVersion + "\",\"DeviceId\":\"7517\"}]");
        }

        /// <summary>
        /// A stand-in TX paired with an RX (its serial with R first), with the vendor id the updater asks for.
        /// </summary>
        public void AddDevice(string name, string serial, string productId, string txVersion = "4.6-12", string rxVersion = "4.6-12")
        {
            // The remote serial swaps the first character for R, so "A1" gives "R1"; an empty
            // serial makes Substring throw.
            string folder = Path.Combine(Folder, name), remote = "R" + serial.Substring(1);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "device.txt"), string.Join("\n", "vendorid=18ea", "productid=" + productId, "serial=" + serial,
                "version=" + txVersion, "deviceid=7514", "usbservice=9", "pcb=PCB-" + serial, "subsysid=SUB-" + serial, "remote.serial=" + remote,
                "remote.version=" + rxVersion, "remote.deviceid=7517", "remote.pcb=PCB-" + remote, "remote.subsysid=SUB-" + remote,
                "storage=storage", "storage.standard=1"));
            // Folders are joined with the platform path separator, in the order they were added.
            StandIn = StandIn == null ? folder : StandIn + Path.PathSeparator + folder;
        }

        public void AddFile(string name, bool signed, int size = 16)
        {
            byte[] data = new byte[size];
            // A fresh GUID fills the first 16 bytes so each payload differs; a size below 16 makes
            // CopyTo throw, and any bytes past 16 stay zero.
            Guid.NewGuid().ToByteArray().CopyTo(data, 0);
            File.WriteAllBytes(Path.Combine(Folder, name), data);
            using (MD5 md5 = MD5.Create())
            {
                // The sum line uses md5sum's layout of lowercase hex, two spaces and the file
                // name; an unsigned file gets a sum that isn't its data's hash, and a repeated
                // name overwrites both files.
                byte[] sum = signed ? md5.ComputeHash(data) : new byte[16];
                File.WriteAllText(Path.Combine(Folder, name + ".md5"), BitConverter.ToString(sum).Replace("-", string.Empty).ToLower() + "  " + name + "\n");
            }
        }

        public string Events { get { string f = Path.Combine(DeviceFolder, "events.log"); return File.Exists(f) ? File.ReadAllText(f) : string.Empty; } }

        public void Dispose()
        {
            // Delete errors are swallowed so cleanup never fails a test.
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
