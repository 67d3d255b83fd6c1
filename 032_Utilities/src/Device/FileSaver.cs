/*
 * Writes the device's configuration objects as JSON to the same fixed files and folders that
 * FileLoader reads, replacing any existing file. The static constructor creates one instance,
 * exposed through Instance. Each aggregation configuration is written to its own file, and
 * EnsureInside checks the target path before any folder is created.
 */
using Solnerel.Types;
using NLog;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.IO;
using Utilities.Device;

namespace Utilities.Device
{
    /// <summary>
    /// Represents the singleton class used to save different objects, to Json files.
    /// </summary>
    internal sealed class FileSaver
    {
        static FileSaver()
        {
            FileSaver.Instance = new FileSaver();
        }

        private FileSaver()
        {
        }

        /// <summary>
        /// Gets the singleton instance of the <see cref="FileSaver"/> class.
        /// </summary>
        public static FileSaver Instance { get; private set; }

        /// <summary>
        /// Clears the three Ethernet interface entries on the caller's own object before writing,
        /// so the caller sees them as null afterwards. CommonSettings must not be null.
        /// </summary>
        public void SaveSettings<T>(T deviceSettingsSaved) where T : IDeviceSettings
        {
            deviceSettingsSaved.CommonSettings.EthernetInterface = null;
            deviceSettingsSaved.CommonSettings.FirstEthernetInterface = null;
            deviceSettingsSaved.CommonSettings.SecondEthernetInterface = null;

            File.WriteAllText("/rw/config/Solnerel.Settings.json", deviceSettingsSaved.ToJson());
        }

        public void SaveLocalSettings(LocalSettings localSettings)
        {
            File.WriteAllText("/rw/config/Solnerel.LocalSettings.json", localSettings.ToJson());
        }

        public void SavePhysicalLayout(PhysicalMonitorsLayout physicalLayout)
        {
            File.WriteAllText("/rw/config/PhysicalLayout.json", physicalLayout.ToJson());
        }

        /// <summary>
        /// The file is named after the configuration's Name, so saving another one with the same
        /// Name for the same user replaces it. Both the user folder and the file path are checked.
        /// A userName or Name containing parent-folder steps throws ArgumentException before any
        /// folder is created.
        /// </summary>
        public void SaveAggregationConfiguration(AggregationConfigurationSaved aggregationConfigurationSaved, string userName)
        {
            var fileName = string.Format("{0}.config", aggregationConfigurationSaved.Name);
            var path = EnsureInside("/rw/config/Users", string.Format("/rw/config/Users/{0}/AggregationConfigurations", userName));
            var filePath = EnsureInside(path, System.IO.Path.Combine(path, fileName));

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            File.WriteAllText(filePath, aggregationConfigurationSaved.ToJson());
        }

        /// <summary>
        /// Admin configurations are named by Uuid instead, so two with the same Name can both be
        /// kept. A Uuid with parent-folder steps is rejected.
        /// </summary>
        public void SaveAggregationConfiguration(AggregationConfigurationSaved aggregationConfigurationSaved)
        {
            var fileName = string.Format("{0}.config", aggregationConfigurationSaved.Uuid);
            var path = "/rw/config/aggregations";
            var filePath = EnsureInside(path, System.IO.Path.Combine(path, fileName));

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            File.WriteAllText(filePath, aggregationConfigurationSaved.ToJson());
        }

        public void SaveNetworkSettingsFile(CompleteNetworkSettings completeNetworkSettings)
        {
            File.WriteAllText("/rw/config/network-settings.json", completeNetworkSettings.ToJson());
        }

        public void SaveKnownUnits(IList<string> knownUnits)
        {
            File.WriteAllText("/rw/config/KnownTXUnits", knownUnits.ToJson());
        }

        public void SaveDigitizerSettings(DigitizerSettings digitizerSettings)
        {
            File.WriteAllText("/rw/config/Solnerel.Digitizer.json", digitizerSettings.ToJson());
        }

        /// <summary>
        /// Resolves both paths and requires the target to start with the base folder followed by a
        /// separator, which keeps sibling folders with the same prefix from passing. On success it
        /// returns the path as given, not the resolved one.
        /// </summary>
        private static string EnsureInside(string baseFolder, string path)
        {
            var basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal))
            {
                throw new ArgumentException(string.Format("The path must be inside {0}.", baseFolder), nameof(path));
            }

            return path;
        }
    }
}
