using System;
using System.IO;
using System.Linq;
using Solnerel.Types;

namespace Utilities.Device
{
    /// <summary>
    /// The device's clock settings through timedatectl; the NTP server is the NTP= line of
    /// timesyncd's configuration file. A timedatectl call that fails throws ExternalProcessException.
    /// </summary>
    public static class DeviceTime
    {
        private const string TimeSyncConfigurationFile = "/etc/systemd/timesyncd.conf";

        /// <summary>
        /// A zone name that has no DeviceTimeZone gives NotSpecified.
        /// </summary>
        public static DeviceTimeZone RetrieveTimeZone()
        {
            string timeZoneName = new TimeDateCtlParser(TimeDateCtl("status")).TimeZoneName;
            return DeviceTimeHelper.TimeZoneBySubpath.TryGetValue(timeZoneName, out var timeZone) ? timeZone : DeviceTimeZone.NotSpecified;
        }

        public static void ChangeTimeZone(DeviceTimeZone timeZone)
        {
            TimeDateCtl("set-timezone " + DeviceTimeHelper.SubpathByTimeZone[timeZone]);
        }

        public static bool IsNtpEnabled()
        {
            return new TimeDateCtlParser(TimeDateCtl("status")).IsNTPEnabled;
        }

        public static void EnableNTP(bool enable)
        {
            TimeDateCtl("set-ntp " + (enable ? "true" : "false"));
        }

        /// <summary>
        /// Empty when the file or its NTP= line is missing.
        /// </summary>
        public static string GetNTPServerAddress()
        {
            if (!File.Exists(TimeSyncConfigurationFile))
                return string.Empty;
            return File.ReadAllLines(TimeSyncConfigurationFile).Where(l => l.StartsWith("NTP=")).Select(l => l.Substring(4).Trim()).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Writes the NTP= line in the [Time] section; false when the file is missing or can't be written.
        /// </summary>
        public static bool SetNTPServerAddress(string address)
        {
            if (!File.Exists(TimeSyncConfigurationFile))
                return false;
            try
            {
                var lines = File.ReadAllLines(TimeSyncConfigurationFile).Where(l => !l.StartsWith("NTP=")).ToList();
                int timeSection = lines.FindIndex(l => l.Trim() == "[Time]");
                if (timeSection == -1)
                {
                    lines.Add("[Time]");
                    timeSection = lines.Count - 1;
                }
                lines.Insert(timeSection + 1, "NTP=" + (address ?? string.Empty));
                File.WriteAllLines(TimeSyncConfigurationFile, lines);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static string TimeDateCtl(string arguments)
        {
            if (DeviceHelper.ExecuteProcess("timedatectl", arguments, ProcessStartType.Wait, out string output, false, out string errorOutput) != 0)
                throw new ExternalProcessException("timedatectl failed.", "timedatectl " + arguments, errorOutput);
            return output;
        }
    }
}
