using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading;
using Matrox;
using UsbHid.USB;
using static Matrox.MatroxSv2FirmwareComponents;

namespace Sv2Updater
{
    /// <summary>
    /// One device found on USB, with the remote unit paired to it if any. It talks to the device in
    /// text commands over HID reports (one newline-ended command, response lines ended by an empty
    /// line) and reports progress as "identifier: text" through the update delegate.
    /// </summary>
    public class UsbUpdaterClient
    {
        public enum Status
        {
            NotFound,
            Locked,
            Unsupported,
            RequiresUpdate,
            UpToDate,
            UpdateProcessFailed
        }

        /// <summary>
        /// Set by /ex: every command and response is written to the console.
        /// </summary>
        public static bool extraLogging = false;

        public UpdatePackageContents updatePackage;
        public UpdatePackageContents remoteUpdatePackage;

        private const int ChunkSize = 1536;
        private readonly UsbHidDevice device;
        private readonly UpdateDelegate progress;
        private readonly ResourceManager resources;
        private Dictionary<string, string> info = new Dictionary<string, string>();

        public UsbUpdaterClient(string devicePath, string sourceFolder, List<UpdatePackageContents> fileContentsList, UpdateDelegate progress,
            ResourceManager resources, bool updateAllSelectedComponents, bool lockDevicesToUpdate)
        {
            this.progress = progress;
            this.resources = resources;
            device = new UsbHidDevice(devicePath);
            if (!Reconnect())
            {
                SerialNumber = devicePath;
                Report(SerialNumber, -1, "ADDITEM");
                DeviceStatus = Status.NotFound;
                RemoteDeviceStatus = Status.NotFound;
                return;
            }
            Report(SerialNumber, -1, "ADDITEM");
            Report(SerialNumber, -1, resources.GetString("DeviceIdentifiedAs") + " " + Info("deviceid"));
            updatePackage = FindPackage(fileContentsList, Info("deviceid"));
            DeviceStatus = GetStatus(updatePackage, Version, updateAllSelectedComponents);
            RemoteDeviceStatus = Status.NotFound;
            if (!string.IsNullOrWhiteSpace(RemoteSerialNumber))
            {
                Report(RemoteSerialNumber, -1, "ADDITEM");
                Report(RemoteSerialNumber, -1, resources.GetString("DeviceIdentifiedAs") + " " + Info("remote.deviceid"));
                remoteUpdatePackage = FindPackage(fileContentsList, Info("remote.deviceid"));
                RemoteDeviceStatus = GetStatus(remoteUpdatePackage, RemoteVersion, updateAllSelectedComponents);
            }
            if (lockDevicesToUpdate && (DeviceStatus == Status.RequiresUpdate || RemoteDeviceStatus == Status.RequiresUpdate)
                && !Lock(true, RemoteDeviceStatus != Status.NotFound, false))
            {
                DeviceStatus = Status.Locked;
                if (RemoteDeviceStatus != Status.NotFound)
                {
                    RemoteDeviceStatus = Status.Locked;
                }
            }
        }

        #region Properties

        public string SerialNumber { get { return Info("serial"); } private set { info["serial"] = value; } }
        public string Version { get { return Info("version"); } }
        public string RemoteSerialNumber { get { return Info("remote.serial"); } }
        public string RemoteVersion { get { return Info("remote.version"); } }
        public string PcbNumber { get { return Info("pcb"); } }
        public string SubsysID { get { return Info("subsysid"); } }
        public string RemotePcbNumber { get { return Info("remote.pcb"); } }
        public string RemoteSubsysID { get { return Info("remote.subsysid"); } }
        public Status DeviceStatus { get; private set; }
        public Status RemoteDeviceStatus { get; private set; }
        public VersionInformation UsbServiceVersion
        {
            get
            {
                int version;
                int.TryParse(Info("usbservice"), out version);
                return new VersionInformation { CurrentVersion = version };
            }
        }
        /// <summary>
        /// False when the device shows its storage (and log files) only once rebooted in expert mode.
        /// </summary>
        public bool CanMountStorageDeviceInStandard { get { return Info("storage.standard") == "1" || Info("storage.standard").ToLower() == "true"; } }
        public int LogZipFileCount { get; private set; }

        #endregion

        #region Jobs

        /// <summary>
        /// Sends each needed package: local unit first, then the remote one through it; then unlocks both.
        /// </summary>
        public void StartUpdateProcess()
        {
            if (DeviceStatus == Status.RequiresUpdate)
            {
                DeviceStatus = SendPackage(SerialNumber, "local", updatePackage) ? Status.UpToDate : Status.UpdateProcessFailed;
            }
            if (RemoteDeviceStatus == Status.RequiresUpdate)
            {
                RemoteDeviceStatus = SendPackage(RemoteSerialNumber, "remote", remoteUpdatePackage) ? Status.UpToDate : Status.UpdateProcessFailed;
            }
            Reconnect();
            Unlock();
        }

        public bool Lock(bool local, bool remote, bool allowLockTakeOver)
        {
            string address = Environment.MachineName;
            bool result = true;
            if (local)
            {
                result &= Ask("lock local " + address + (allowLockTakeOver ? " 1" : " 0")) == "ok";
            }
            if (remote && !string.IsNullOrWhiteSpace(RemoteSerialNumber))
            {
                result &= Ask("lock remote " + address + (allowLockTakeOver ? " 1" : " 0")) == "ok";
            }
            return result;
        }

        public void Unlock()
        {
            Ask("unlock local");
            if (!string.IsNullOrWhiteSpace(RemoteSerialNumber))
            {
                Ask("unlock remote");
            }
        }

        /// <summary>
        /// Reboots the local (TX) or remote (RX) unit, in expert mode (storage shown) or normal mode.
        /// </summary>
        public void Reboot(bool expertMode, bool local, bool waitForReconnect)
        {
            Ask("reboot " + (local ? "local" : "remote") + (expertMode ? " expert" : " normal"));
            if (waitForReconnect)
            {
                WaitForReconnect();
            }
        }

        public void Reset(bool local, bool waitForReconnect)
        {
            Ask("reset " + (local ? "local" : "remote"));
            if (waitForReconnect)
            {
                WaitForReconnect();
            }
        }

        public void CreateLogZipFiles()
        {
            int count;
            int.TryParse(Ask("createlogs"), out count);
            LogZipFileCount = count;
        }

        public bool Reconnect()
        {
            List<string> response;
            if (!device.Connect() || RunCommands(new[] { "info" }, out response) != 0)
            {
                return false;
            }
            info = response.Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
            return true;
        }

        public int GetBootPath(out string bootPath, bool reconnect)
        {
            if (reconnect && !device.IsConnected)
            {
                device.Connect();
            }
            bootPath = Ask("bootpath");
            return bootPath == null ? -1 : 0;
        }

        public void MountDriveWithZipFiles(int index)
        {
            Ask("mount " + index);
        }

        public void DismountStorageDevice()
        {
            Ask("dismount");
        }

        /// <summary>
        /// The device's storage as the host shows it (the folder its files are in, such as the root of
        /// the drive it is mounted at), waited for up to 30 s.
        /// </summary>
        public StorageDrive FindStorageDrive(bool waitForDrive, int index)
        {
            var drive = new StorageDrive { RootDirectory = new DirectoryInfo(Info("storage")) };
            for (int tries = waitForDrive ? 30 : 1; tries > 1 && !drive.RootDirectory.Exists; tries--)
            {
                Thread.Sleep(1000);
                drive.RootDirectory.Refresh();
            }
            return drive;
        }

        public class StorageDrive
        {
            public DirectoryInfo RootDirectory { get; set; }
        }

        /// <summary>
        /// Sends each command and collects the device's response lines. Returns 0 when every command
        /// was answered without error, 1 when one answered an error, -1 when one was not answered.
        /// </summary>
        public int RunCommands(IEnumerable<string> commands, out List<string> response)
        {
            response = new List<string>();
            int result = 0;
            lock (device)
            {
            foreach (string command in commands)
            {
                if (extraLogging)
                {
                    Console.WriteLine(device.DevicePath + " < " + command);
                }
                byte[] message = Encoding.UTF8.GetBytes(command + "\n");
                for (int i = 0; i < message.Length; i += UsbHidDevice.ReportLength)
                {
                    if (!device.SendMessage(message.Skip(i).Take(UsbHidDevice.ReportLength).ToArray()))
                    {
                        return -1;
                    }
                }
                var text = new StringBuilder();
                while (!text.ToString().EndsWith("\n\n"))
                {
                    byte[] report = device.ReadMessage();
                    if (report == null)
                    {
                        return -1;
                    }
                    text.Append(Encoding.UTF8.GetString(report.TakeWhile(b => b != 0).ToArray()));
                }
                string[] lines = text.ToString().TrimEnd('\n').Split('\n');
                if (extraLogging)
                {
                    Console.WriteLine(device.DevicePath + " > " + string.Join(" | ", lines));
                }
                if (lines[0].StartsWith("error"))
                {
                    result = 1;
                }
                response.AddRange(lines);
            }
            }
            return result;
        }

        #endregion

        #region Private Methods

        private string Info(string key)
        {
            string value;
            return info.TryGetValue(key, out value) ? value : string.Empty;
        }

        /// <summary>
        /// The first response line of one command, or null when the device does not answer.
        /// </summary>
        private string Ask(string command)
        {
            List<string> response;
            return RunCommands(new[] { command }, out response) < 0 ? null : response.FirstOrDefault();
        }

        private void Report(string identifier, int percentComplete, string text)
        {
            progress?.Invoke(percentComplete, identifier + ": " + text);
        }

        private void WaitForReconnect()
        {
            for (int tries = 0; tries < 60 && !Reconnect(); tries++)
            {
                Thread.Sleep(1000);
            }
        }

        private static UpdatePackageContents FindPackage(List<UpdatePackageContents> fileContentsList, string deviceId)
        {
            return fileContentsList.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c.DevicePath) && c.DeviceId == deviceId);
        }

        /// <summary>
        /// A device with no package is unsupported; one whose version differs from its package
        /// (newer or older) requires the update, and with /u=a every supported device does.
        /// </summary>
        private static Status GetStatus(UpdatePackageContents package, string version, bool updateAll)
        {
            if (package == null)
            {
                return Status.Unsupported;
            }
            return (updateAll || package.Version != version) ? Status.RequiresUpdate : Status.UpToDate;
        }

        /// <summary>
        /// Sends the package file in chunks; the device checks it against the MD5 sum of its .md5 file
        /// before installing it.
        /// </summary>
        private bool SendPackage(string identifier, string target, UpdatePackageContents package)
        {
            Report(identifier, 1, resources.GetString("StartingUpdateProcess"));
            byte[] data;
            string sum;
            try
            {
                data = File.ReadAllBytes(package.FileName);
                sum = File.ReadAllText(package.FileName + ".md5").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)[0];
            }
            catch (Exception)
            {
                Report(identifier, -100, resources.GetString("ErrorFilesMissing"));
                return false;
            }
            if (Ask("begin " + target + " " + package.Version + " " + data.Length) != "ok")
            {
                Report(identifier, -100, resources.GetString("ErrorDeviceCannotBeContacted"));
                return false;
            }
            int reported = 1;
            for (int sent = 0; sent < data.Length; sent += ChunkSize)
            {
                int length = Math.Min(ChunkSize, data.Length - sent);
                if (Ask("data " + Convert.ToBase64String(data, sent, length)) != "ok")
                {
                    Report(identifier, -100, resources.GetString("UpdateFailed"));
                    return false;
                }
                int percent = (int)(1 + 98L * (sent + length) / data.Length);
                if (percent != reported)
                {
                    reported = percent;
                    Report(identifier, percent, resources.GetString("CopyingUpdateFiles"));
                }
            }
            string result = Ask("end " + sum);
            if (result != "ok")
            {
                Report(identifier, -100, resources.GetString(result == "error md5" ? "MD5SumDoesNotMatch" : "UpdateFailed"));
                return false;
            }
            Report(identifier, -1, "UPDATED=" + package.Version);
            Report(identifier, 100, resources.GetString("UpdateCompletedSuccessfully"));
            return true;
        }

        #endregion
    }
}
