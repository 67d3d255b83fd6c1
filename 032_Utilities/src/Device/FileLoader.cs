/*
 * Reads the device's saved configuration from fixed JSON files and folders, and turns each one
 * into an object with ServiceStack's FromJson. The static constructor creates one shared instance,
 * which callers reach through Instance. The class keeps no state apart from its logger, so its
 * methods can be called in any order. Each loader first checks that its file or folder exists. If
 * it is missing, the loader returns null, an empty collection or a built-in default, and often
 * logs a warning. FileSaver writes to the same paths. Both classes clear the three Ethernet
 * interface entries of the common settings, so those values never travel through the main settings
 * file.
 */
using AppAndDevice;
using Solnerel.Types;
using NLog;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilities.Device;

namespace Utilities.Device
{
    /// <summary>
    /// Represents the singleton class used to serialize different objects, from Json files.
    /// </summary>
    internal sealed class FileLoader
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Runs once before the type is first used, so Instance is already set when any caller
        /// reads it.
        /// </summary>
        static FileLoader()
        {
            FileLoader.Instance = new FileLoader();
        }

        private FileLoader()
        {
        }

        /// <summary>
        /// Gets the singleton instance of the <see cref="FileLoader"/> class.
        /// </summary>
        public static FileLoader Instance { get; private set; }

        /// <summary>
        /// Loads the device settings.
        /// </summary>
        /// <typeparam name="T">The device settings type to load.</typeparam>
        /// <returns>The device settings or null if the settings does not exists.</returns>
        public T LoadSettings<T>() where T : IDeviceSettings
        {
            // When the file is missing this stays default(T), which is null for a class type, so
            // the null-conditional check below skips the clearing.
            T settings = default(T);

            if (File.Exists("/rw/config/Solnerel.Settings.json"))
            {
                settings = File.ReadAllText("/rw/config/Solnerel.Settings.json").FromJson<T>();
            }
            else
            {
                Log.Warn("File at /rw/config/Solnerel.Settings.json doesn't exist.");
            }

            // The Ethernet interface entries are dropped after reading, so whatever the file holds
            // for them is ignored. Per-interface settings such as MTU are kept in
            // network-settings.json and read by LoadNetworkSettingsFile.
            if (settings?.CommonSettings != null)
            {
                settings.CommonSettings.EthernetInterface = null;
                settings.CommonSettings.FirstEthernetInterface = null;
                settings.CommonSettings.SecondEthernetInterface = null;
            }

            return settings;
        }

        /// <summary>
        /// Loads the local settings.
        /// </summary>
        /// <returns>The local settings.</returns>
        public LocalSettings LoadLocalSettings()
        {
            LocalSettings settings = null;

            if (File.Exists("/rw/config/Solnerel.LocalSettings.json"))
            {
                settings = File.ReadAllText("/rw/config/Solnerel.LocalSettings.json").FromJson<LocalSettings>();
            }
            else
            {
                Log.Warn("File at /rw/config/Solnerel.LocalSettings.json doesn't exist.");
            }

            return settings;
        }

        /// <summary>
        /// Loads the physical layout.
        /// </summary>
        /// <param name="deviceType">The device type.</param>
        /// <returns>The physical layout.</returns>
        public PhysicalMonitorsLayout LoadPhysicalLayout(DetailedDeviceType deviceType)
        {
            PhysicalMonitorsLayout physicalLayout = null;

            // If a layout file exists it always takes priority. The device type is used only when
            // the file is absent.
            if (File.Exists("/rw/config/PhysicalLayout.json"))
            {
                physicalLayout = File.ReadAllText("/rw/config/PhysicalLayout.json").FromJson<PhysicalMonitorsLayout>();
            }
            else if (deviceType != DetailedDeviceType.Unknown)
            {
                // Quad devices get a one-by-four layout over Display0 to Display3, and dual
                // devices get one-by-two over Display0 and Display1. Any other known type leaves
                // the result null.
                if (deviceType.IsQuad())
                {
                    physicalLayout = new PhysicalMonitorsLayout(MonitorsLayout.OneByFour, new List<RxDisplayOutputId>() { RxDisplayOutputId.Display0, RxDisplayOutputId.Display1, RxDisplayOutputId.Display2, RxDisplayOutputId.Display3 });
                }
                else if (deviceType.IsDual())
                {
                    physicalLayout = new PhysicalMonitorsLayout(MonitorsLayout.OneByTwo, new List<RxDisplayOutputId>() { RxDisplayOutputId.Display0, RxDisplayOutputId.Display1 });
                }
                else
                {
                    Log.Warn("The device type is specified but it's not a dual or a quad.");
                }
            }
            else
            {
                Log.Warn("File at /rw/config/PhysicalLayout.json doesn't exist or device type is unknown.");
            }

            return physicalLayout;
        }

        /// <summary>
        /// Loads the network settings file.
        /// </summary>
        /// <returns>The network settings file.</returns>
        public CompleteNetworkSettings LoadNetworkSettingsFile()
        {
            // When the file is missing this returns null and logs no warning, unlike the settings
            // loaders above.
            CompleteNetworkSettings completeNetworkSettings = null;

            if (File.Exists("/rw/config/network-settings.json"))
            {
                completeNetworkSettings = File.ReadAllText("/rw/config/network-settings.json").FromJson<CompleteNetworkSettings>();
            }

            return completeNetworkSettings;
        }

        /// <summary>
        /// Loads the user aggregation configurations.
        /// </summary>
        /// <returns>The user aggregation configurations.</returns>
        public List<AggregationConfigurationSaved> LoadUserAggregationConfigurations(string userName)
        {
            // The user name goes straight into the path, so it is resolved and checked against the
            // Users folder before anything is read.
            var path = string.Format("/rw/config/Users/{0}/AggregationConfigurations", userName);

            // The trailing separator makes the prefix test match whole folder names, so a sibling
            // folder such as UsersX cannot pass. Example: userName "../../x" resolves to
            // /rw/x/AggregationConfigurations and throws ArgumentException.
            var basePath = Path.GetFullPath("/rw/config/Users").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal))
            {
                throw new ArgumentException("The user folder must be inside /rw/config/Users.", nameof(userName));
            }

            return this.LoadAggregationConfigurations(path);
        }

        /// <summary>
        /// Load the admin aggregation configurations.
        /// </summary>
        /// <returns>The admin aggregation configurations</returns>
        public List<AggregationConfigurationSaved> LoadAdminAggregationConfigurations()
        {
            // Admin configurations live in one shared folder, not in a folder per user.
            return this.LoadAggregationConfigurations("/rw/config/aggregations");
        }

        /// <summary>
        /// Loads all user aggregation configurations.
        /// </summary>
        /// <returns>A dictionnary with the aggregation configurations. The key is the user name and the value is a list of aggregation configurations.</returns>
        public Dictionary<string, List<AggregationConfigurationSaved>> LoadAllUserAggregationConfigurations()
        {
            // The key is the user folder's name exactly as it appears on disk.
            Dictionary<string, List<AggregationConfigurationSaved>> data = new Dictionary<string, List<AggregationConfigurationSaved>>();

            Log.Debug("Inspecting user config folders.");

            if (Directory.Exists("/rw/config/Users"))
            {
                DirectoryInfo dir = new DirectoryInfo("/rw/config/Users");
                // Every user sub-folder gets an entry, with an empty list if it has no
                // AggregationConfigurations folder. Folder names within one directory are unique,
                // so Add never meets a duplicate key.
                foreach (DirectoryInfo info in dir.EnumerateDirectories())
                {
                    string path = string.Format("/rw/config/Users/{0}/AggregationConfigurations", info.Name);
                    var configurations = this.LoadAggregationConfigurations(path);

                    data.Add(info.Name, configurations);
                }
            }

            return data;
        }

        /// <summary>
        /// Loads the known units.
        /// </summary>
        /// <returns>The known units</returns>
        public List<string> LoadKnownUnits()
        {
            // Starting with an empty list means a missing file gives an empty list, not null, and
            // nothing is logged.
            var knownUnits = new List<string>();

            if (File.Exists("/rw/config/KnownTXUnits"))
            {
                knownUnits = File.ReadAllText("/rw/config/KnownTXUnits").FromJson<List<string>>();
            }

            return knownUnits;
        }

        /// <summary>
        /// Loads the digitizer settings.
        /// </summary>
        /// <returns>The digitizer settings.</returns>
        public DigitizerSettings LoadDigitizerSettings()
        {
            DigitizerSettings settings = null;

            if (File.Exists("/rw/config/Solnerel.Digitizer.json"))
            {
                settings = File.ReadAllText("/rw/config/Solnerel.Digitizer.json").FromJson<DigitizerSettings>();
            }
            else
            {
                Log.Warn("File at /rw/config/Solnerel.Digitizer.json doesn't exist.");
            }

            return settings;
        }

        /// <summary>
        /// Loads the Layouts.
        /// </summary>
        /// <returns>All the Layouts.</returns>
        public Dictionary<int, DisplayOutputLayoutRegions> LoadDisplayLayouts()
        {
            Dictionary<int, DisplayOutputLayoutRegions> data = new Dictionary<int, DisplayOutputLayoutRegions>(3);

            // default layouts
            data[DisplayOutputLayoutRegions.Default.Id] = DisplayOutputLayoutRegions.Default;

            Log.Debug("Inspecting layouts folder.");

            // The default layout is added before any file is read. A layout file that reuses the
            // default's Id is therefore skipped, and the built-in default always survives.
            if (Directory.Exists("/usr/local/QUALETRO/Layouts"))
            {
                DirectoryInfo dir = new DirectoryInfo("/usr/local/QUALETRO/Layouts");

                // Only files ending in .layout are read. When two files share an Id, the first one
                // enumerated is kept, and this code does not set the enumeration order.
                foreach (FileInfo file in dir.EnumerateFiles("*.layout"))
                {
                    Log.Debug("Reading layout " + file.FullName);
                    DisplayOutputLayoutRegions layout = File.ReadAllText(file.FullName).FromJson<DisplayOutputLayoutRegions>();

                    // do not overwrite layouts
                    if (!data.ContainsKey(layout.Id))
                    {
                        data[layout.Id] = layout;
                    }
                    else
                    {
                        Log.Warn(string.Format("Layout {0} not added, ID {1} already in use.", file.FullName, layout.Id));
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Used by both the user and the admin loaders. It reads every .config file in the folder
        /// into a list, and returns an empty list when the folder does not exist. Names and Uuids
        /// are not checked for duplicates.
        /// </summary>
        private List<AggregationConfigurationSaved> LoadAggregationConfigurations(string path)
        {
            Log.Debug(string.Format("Loading aggregation configs from {0}", path));

            List<AggregationConfigurationSaved> data = new List<AggregationConfigurationSaved>();

            if (Directory.Exists(path))
            {
                DirectoryInfo dir = new DirectoryInfo(path);

                foreach (FileInfo file in dir.EnumerateFiles("*.config"))
                {
                    var connectionMapping = File.ReadAllText(file.FullName).FromJson<AggregationConfigurationSaved>();
                    data.Add(connectionMapping);
                }
            }

            return data;
        }
    }
}
