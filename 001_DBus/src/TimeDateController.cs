using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppAndDevice;
using NLog;
using Tmds.DBus;

namespace DBus
{
    /// <summary>
    /// Clock settings through systemd's timedate1 service on the system bus; the NTP server is
    /// written to timesyncd's configuration file.
    /// </summary>
    public class TimeDateController : ITimeDateController
    {
        internal const string TimeSyncConfigurationFile = "/etc/systemd/timesyncd.conf";
        private const string TimeDateObjectPath = "/org/freedesktop/timedate1";

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private Connection dbusConnection;
        private ITimeDateService service;
        private IDisposable propertiesWatch;

        public TimeDateController()
        {
            dbusConnection = new Connection(Address.System);
            dbusConnection.ConnectAsync().Wait();
            service = dbusConnection.CreateProxy<ITimeDateService>(DBusObjects.TimeDateService, TimeDateObjectPath);
            propertiesWatch = service.WatchPropertiesAsync(_ => FireTimeDateChanged()).Result;
        }

        public event EventHandler<TimeDateChangedEventArgs> TimeDateChanged;

        public Task SetNTPAsync(bool state) => service.SetNTPAsync(state, false);

        public Task SetTimezoneAsync(string timeZone) => service.SetTimezoneAsync(timeZone, false);

        public Task SetTimeAsync(DateTime newTime)
        {
            long usecUtc = (newTime.ToUniversalTime() - DateTime.UnixEpoch).Ticks / 10;
            return service.SetTimeAsync(usecUtc, false, false);
        }

        public Task<bool> SetNTPServerAddressAsync(string address)
        {
            return Task.Run(() =>
            {
                try
                {
                    var lines = File.Exists(TimeSyncConfigurationFile) ? File.ReadAllLines(TimeSyncConfigurationFile).ToList() : new List<string> { "[Time]" };
                    lines.RemoveAll(l => l.StartsWith("NTP="));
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
                    Log.Error("Failed writing the NTP server address.", e);
                    return false;
                }
            });
        }

        public void FireFirstEventToInitializeObserver()
        {
            FireTimeDateChanged();
        }

        public void Dispose()
        {
            propertiesWatch?.Dispose();
            propertiesWatch = null;
            service = null;
            dbusConnection?.Dispose();
            dbusConnection = null;
        }

        internal static string ReadNTPServerAddress()
        {
            if (!File.Exists(TimeSyncConfigurationFile))
                return null;
            return File.ReadAllLines(TimeSyncConfigurationFile).Where(l => l.StartsWith("NTP=")).Select(l => l.Substring(4).Trim()).FirstOrDefault();
        }

        private void FireTimeDateChanged()
        {
            try
            {
                var properties = service.GetAllAsync().Result;
                bool? ntp = properties.TryGetValue("NTP", out var n) ? (bool)n : (bool?)null;
                string timeZone = properties.TryGetValue("Timezone", out var t) ? (string)t : null;
                bool? synchronized = properties.TryGetValue("NTPSynchronized", out var s) ? (bool)s : (bool?)null;
                TimeDateChanged?.Invoke(this, new TimeDateChangedEventArgs(ntp, timeZone, synchronized, ReadNTPServerAddress()));
            }
            catch (Exception e)
            {
                Log.Error("Failed reading the time settings.", e);
            }
        }
    }
}
