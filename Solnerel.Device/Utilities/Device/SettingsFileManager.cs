using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using ServiceStack;
using Solnerel.Types;

namespace Utilities.Device
{
    /// <summary>
    /// The saved settings files of the device, one file (or folder) per kind of settings, in JSON
    /// under /rw/config: device settings, local settings, physical layout, network settings, known
    /// units, digitizer settings, display layouts and aggregation configurations (per user, or common).
    /// </summary>
    public sealed class SettingsFileManager
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private const string UsersFolder = "/rw/config/Users";
        private const string CommonAggregationsFolder = "/rw/config/aggregations";
        private const string LayoutsFolder = "/usr/local/QUALETRO/Layouts";
        private const string PointToPointModeFile = "/rw/config/PointToPointMode";

        /// <summary>File of each kind of settings, by type name (the local settings type is the receiver's own).</summary>
        private static readonly Dictionary<string, string> FileByTypeName = new Dictionary<string, string>
        {
            { nameof(RxSavedSettings), "/rw/config/Solnerel.Settings.json" },
            { nameof(TxSavedSettings), "/rw/config/Solnerel.Settings.json" },
            { "LocalSettings", "/rw/config/Solnerel.LocalSettings.json" },
            { nameof(PhysicalMonitorsLayout), "/rw/config/PhysicalLayout.json" },
            { nameof(CompleteNetworkSettings), "/rw/config/network-settings.json" },
            { nameof(DigitizerSettings), "/rw/config/Solnerel.Digitizer.json" },
            { typeof(List<string>).Name, "/rw/config/KnownTXUnits" },
        };

        private SettingsFileManager()
        {
        }

        public static SettingsFileManager Instance { get; } = new SettingsFileManager();

        /// <summary>
        /// Loads the settings of type <typeparamref name="T"/>; default when the file doesn't exist. Aggregation
        /// configurations are the user's, or the common ones when <paramref name="isAdmin"/>; without a saved
        /// physical layout, the default one of <paramref name="deviceType"/> is returned.
        /// </summary>
        public T Load<T>(string userName = null, DetailedDeviceType deviceType = DetailedDeviceType.None, bool isAdmin = false)
        {
            object settings;
            if (typeof(T) == typeof(List<AggregationConfigurationSaved>))
            {
                string folder = AggregationFolder(userName, isAdmin);
                settings = Directory.Exists(folder)
                    ? Directory.EnumerateFiles(folder, "*.config").Select(file => File.ReadAllText(file).FromJson<AggregationConfigurationSaved>()).ToList()
                    : new List<AggregationConfigurationSaved>();
            }
            else if (typeof(T) == typeof(Dictionary<int, DisplayOutputLayoutRegions>))
            {
                settings = LoadDisplayLayouts();
            }
            else
            {
                string path = FileOf<T>();
                if (!File.Exists(path))
                {
                    Log.Warn($"File at {path} doesn't exist.");
                    return typeof(T) == typeof(PhysicalMonitorsLayout) ? (T)(object)DefaultPhysicalLayout(deviceType) : default(T);
                }
                settings = File.ReadAllText(path).FromJson<T>();
                // Ethernet interface data is never kept in the settings file.
                ClearEthernetInterfaces(settings as IDeviceSettings);
            }
            return (T)settings;
        }

        /// <summary>
        /// Saves <paramref name="settings"/> to its file. An aggregation configuration goes to the user's folder
        /// under its name, or to the common folder under its UUID when <paramref name="isAdmin"/>.
        /// </summary>
        public void Save<T>(T settings, string userName = null, bool isAdmin = false)
        {
            string path;
            if (settings is AggregationConfigurationSaved aggregation)
            {
                string folder = AggregationFolder(userName, isAdmin);
                Directory.CreateDirectory(folder);
                path = EnsureInside(folder, Path.Combine(folder, $"{(isAdmin ? aggregation.Uuid : aggregation.Name)}.config"));
            }
            else
            {
                path = FileOf<T>();
                ClearEthernetInterfaces(settings as IDeviceSettings);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            File.WriteAllText(path, settings.ToJson());
        }

        public Result RemoveUserAggregationConfiguration(string configurationName, string userName)
        {
            string folder = AggregationFolder(userName, false);
            string path = EnsureInside(folder, Path.Combine(folder, $"{configurationName}.config"));
            if (!File.Exists(path))
            {
                return new Result(ResultValue.LookupFailed, nameof(RemoveUserAggregationConfiguration), path);
            }
            File.Delete(path);
            return new Result(ResultValue.Success);
        }

        public Result RemoveAggregationFolderForUser(string userName)
        {
            string folder = EnsureInside(UsersFolder, Path.Combine(UsersFolder, userName ?? string.Empty));
            if (!Directory.Exists(folder))
            {
                return new Result(ResultValue.LookupFailed, nameof(RemoveAggregationFolderForUser), folder);
            }
            Directory.Delete(folder, true);
            return new Result(ResultValue.Success);
        }

        public void CreatePointToPointModeFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PointToPointModeFile));
            File.WriteAllText(PointToPointModeFile, string.Empty);
        }

        private static string FileOf<T>()
        {
            if (!FileByTypeName.TryGetValue(typeof(T).Name, out string path))
            {
                throw new NotSupportedException($"No settings file for {typeof(T).FullName}");
            }
            return path;
        }

        private static string AggregationFolder(string userName, bool isAdmin)
        {
            return isAdmin ? CommonAggregationsFolder
                           : EnsureInside(UsersFolder, Path.Combine(UsersFolder, userName ?? string.Empty, "AggregationConfigurations"));
        }

        /// <summary>A user or configuration name can't lead out of its folder.</summary>
        private static string EnsureInside(string folder, string path)
        {
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            if (!fullPath.StartsWith(fullFolder, StringComparison.Ordinal))
            {
                throw new ArgumentException($"{path} is outside {folder}");
            }
            return fullPath;
        }

        private static void ClearEthernetInterfaces(IDeviceSettings settings)
        {
            if (settings?.CommonSettings != null)
            {
                settings.CommonSettings.EthernetInterface = null;
                settings.CommonSettings.FirstEthernetInterface = null;
                settings.CommonSettings.SecondEthernetInterface = null;
            }
        }

        private static PhysicalMonitorsLayout DefaultPhysicalLayout(DetailedDeviceType deviceType)
        {
            if (deviceType.IsQuad())
            {
                return new PhysicalMonitorsLayout(MonitorsLayout.OneByFour, new List<RxDisplayOutputId> { RxDisplayOutputId.Display0, RxDisplayOutputId.Display1, RxDisplayOutputId.Display2, RxDisplayOutputId.Display3 });
            }
            if (deviceType.IsDual())
            {
                return new PhysicalMonitorsLayout(MonitorsLayout.OneByTwo, new List<RxDisplayOutputId> { RxDisplayOutputId.Display0, RxDisplayOutputId.Display1 });
            }
            return null;
        }

        private static Dictionary<int, DisplayOutputLayoutRegions> LoadDisplayLayouts()
        {
            // The built-in default comes first: a layout file with the same ID doesn't replace it.
            var layouts = new Dictionary<int, DisplayOutputLayoutRegions> { [DisplayOutputLayoutRegions.Default.Id] = DisplayOutputLayoutRegions.Default };
            if (Directory.Exists(LayoutsFolder))
            {
                foreach (string file in Directory.EnumerateFiles(LayoutsFolder, "*.layout"))
                {
                    DisplayOutputLayoutRegions layout = File.ReadAllText(file).FromJson<DisplayOutputLayoutRegions>();
                    if (!layouts.TryAdd(layout.Id, layout))
                    {
                        Log.Warn($"Layout {file} not added, ID {layout.Id} already in use.");
                    }
                }
            }
            return layouts;
        }
    }
}
