// Stand-in for the USB device itself (not served by NuGet): a plain device kept in a folder named by
// the USBHID_STANDIN setting (folders separated by the path separator). Its device.txt holds its
// key=value state (vendorid, productid, serial, version, deviceid, remote.serial …); it answers one text command per
// newline-ended message, in 64-byte reports, with response lines ended by an empty line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UsbHid.USB
{
    internal class StandInDevice
    {
        private const string Prefix = "standin:";
        private readonly string folder;
        private readonly List<byte> received = new List<byte>();
        private readonly Queue<byte[]> pending = new Queue<byte[]>();
        private MemoryStream image;
        private string imageTarget, imageVersion;

        private StandInDevice(string folder)
        {
            this.folder = folder;
        }

        /// <summary>The stand-in devices with this vendor and product id (vendorid, productid in hex).</summary>
        public static IEnumerable<string> Paths(int vendorId, int productId)
        {
            string setting = Environment.GetEnvironmentVariable("USBHID_STANDIN") ?? string.Empty;
            return setting.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)
                .Where(f => File.Exists(Path.Combine(f, "device.txt")) && new StandInDevice(f).HasIds(vendorId, productId))
                .Select(f => Prefix + Path.GetFullPath(f));
        }

        public static bool IsStandInPath(string path)
        {
            return path.StartsWith(Prefix);
        }

        public static StandInDevice Open(string path)
        {
            string folder = path.Substring(Prefix.Length);
            return File.Exists(Path.Combine(folder, "device.txt")) ? new StandInDevice(folder) : null;
        }

        public void Receive(byte[] report)
        {
            received.AddRange(report.Where(b => b != 0));
            int end = received.IndexOf((byte)'\n');
            if (end < 0)
            {
                return;
            }
            string command = Encoding.UTF8.GetString(received.Take(end).ToArray());
            received.RemoveRange(0, end + 1);
            byte[] response = Encoding.UTF8.GetBytes(string.Join("\n", Answer(command.Trim())) + "\n\n");
            for (int i = 0; i < response.Length; i += UsbHidDevice.ReportLength)
            {
                pending.Enqueue(response.Skip(i).Take(UsbHidDevice.ReportLength).ToArray());
            }
        }

        public byte[] Send()
        {
            return pending.Count > 0 ? pending.Dequeue() : null;
        }

        private IEnumerable<string> Answer(string command)
        {
            string[] words = command.Split(' ');
            var state = Load();
            string remote = words.Length > 1 && words[1] == "remote" ? "remote." : string.Empty;
            switch (words[0])
            {
                case "info":
                    state["storage"] = Path.Combine(folder, Get(state, "storage"));
                    return state.Select(p => p.Key + "=" + p.Value);
                case "bootpath":
                    return new[] { Get(state, "bootpath") };
                case "lock":
                    string owner = Get(state, remote + "lock");
                    if (owner != string.Empty && owner != words[2] && words[3] != "1")
                    {
                        return new[] { "error locked by " + owner };
                    }
                    state[remote + "lock"] = words[2];
                    break;
                case "unlock":
                    state[remote + "lock"] = string.Empty;
                    break;
                case "begin":
                    imageTarget = remote;
                    imageVersion = words[2];
                    image = new MemoryStream();
                    return new[] { "ok" };
                case "data":
                    byte[] chunk = Convert.FromBase64String(words[1]);
                    image.Write(chunk, 0, chunk.Length);
                    return new[] { "ok" };
                case "end":
                    using (var md5 = MD5.Create())
                    {
                        string sum = BitConverter.ToString(md5.ComputeHash(image.ToArray())).Replace("-", string.Empty);
                        if (!sum.Equals(words[1], StringComparison.OrdinalIgnoreCase))
                        {
                            return new[] { "error md5" };
                        }
                    }
                    File.WriteAllBytes(Path.Combine(folder, imageTarget + "firmware.bin"), image.ToArray());
                    state[imageTarget + "version"] = imageVersion;
                    Event("updated " + imageTarget + "firmware to " + imageVersion);
                    break;
                case "reboot":
                    if (remote == string.Empty)
                    {
                        state["bootpath"] = words[2] == "expert" ? "/dev/mmcblk0p1" : "/dev/mmcblk0p2";
                    }
                    Event("reboot " + words[1] + " " + words[2]);
                    break;
                case "reset":
                    Event("factory reset " + words[1]);
                    break;
                case "createlogs":
                    string storage = Path.Combine(folder, Get(state, "storage"));
                    Directory.CreateDirectory(storage);
                    string zip = Path.Combine(storage, Get(state, "serial") + "_logs.zip");
                    File.Delete(zip);
                    Directory.CreateDirectory(Path.Combine(folder, "logs"));
                    ZipFile.CreateFromDirectory(Path.Combine(folder, "logs"), zip);
                    return new[] { Directory.GetFiles(storage, "*.zip").Length.ToString() };
                case "mount":
                case "dismount":
                    return new[] { "ok" };
                default:
                    return new[] { "error unknown command" };
            }
            Save(state);
            return new[] { "ok" };
        }

        private bool HasIds(int vendorId, int productId)
        {
            var state = Load();
            int vendor, product;
            return int.TryParse(Get(state, "vendorid"), NumberStyles.HexNumber, null, out vendor) && vendor == vendorId
                && int.TryParse(Get(state, "productid"), NumberStyles.HexNumber, null, out product) && product == productId;
        }

        private static string Get(Dictionary<string, string> state, string key)
        {
            string value;
            return state.TryGetValue(key, out value) ? value : string.Empty;
        }

        private void Event(string text)
        {
            File.AppendAllText(Path.Combine(folder, "events.log"), DateTime.Now.ToString("s") + " " + text + "\n");
        }

        private Dictionary<string, string> Load()
        {
            return File.ReadAllLines(Path.Combine(folder, "device.txt"))
                .Where(l => l.Contains('='))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        }

        private void Save(Dictionary<string, string> state)
        {
            File.WriteAllLines(Path.Combine(folder, "device.txt"), state.Select(p => p.Key + "=" + p.Value));
        }
    }
}
