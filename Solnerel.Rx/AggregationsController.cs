/*
 * Keeps the receiver's saved aggregation configurations as JSON files, one `.config` file per
 * entry. Shared entries are read into a list by Init. Callers then query that list under a lock,
 * and Add, Update and Remove write the file first and update the list afterwards. Per-user entries
 * are never cached: they are read from disk or deleted there on each call. Init must run before
 * the getters, or they see an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppAndDevice;
using ServiceStack;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Rx
{
    /// <summary>
    /// Saved aggregation configurations of the receiver: the shared ones, one file per uuid under
    /// /rw/config/aggregations, and the per-user ones, one file per name under
    /// /rw/config/Users/{user}/AggregationConfigurations.
    /// </summary>
    internal class AggregationsController
    {
        private const string AggregationsPath = "/rw/config/aggregations";
        private const string UsersPath = "/rw/config/Users";
        private const string UserAggregationsFolder = "AggregationConfigurations";

        /// <summary>
        /// Shared by all instances; used only to report failures and the load count.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Guards both the list and the shared folder, so a file write and the matching list change
        /// happen as one step.
        /// </summary>
        private readonly object syncLock = new object();
        private readonly bool isPointToPointEnabled;
        /// <summary>
        /// Init replaces the whole list. Save and Remove edit it in place, under syncLock.
        /// </summary>
        private List<AggregationConfigurationSaved> aggregations = new List<AggregationConfigurationSaved>();

        public AggregationsController(bool isPointToPointEnabled)
        {
            this.isPointToPointEnabled = isPointToPointEnabled;
        }

        /// <summary>
        /// Loads the shared configurations from disk.
        /// </summary>
        public void Init()
        {
            lock (syncLock)
            {
                // LoadFolder finishes before the assignment, so an exception while reading any
                // file leaves the previous list in place and propagates out of Init.
                aggregations = LoadFolder(AggregationsPath);
            }
            Log.Debug($"{aggregations.Count} aggregation(s) loaded, point-to-point={isPointToPointEnabled}");
        }

        public List<AggregationConfigurationSaved> GetList()
        {
            lock (syncLock)
            {
                // Returns a shallow copy, so callers can enumerate it without the lock. The
                // entries themselves are the same objects the controller holds.
                return new List<AggregationConfigurationSaved>(aggregations);
            }
        }

        public AggregationConfigurationSaved Get(string uuid)
        {
            lock (syncLock)
            {
                // Gives null when no entry has this uuid. IsPresent relies on that null.
                return aggregations.FirstOrDefault(a => a.Uuid == uuid);
            }
        }

        public bool IsPresent(string uuid)
        {
            return Get(uuid) != null;
        }

        public Result Add(string name, ConnectionMapping mapping, string uuid)
        {
            // Save replaces any entry with the same uuid, so Add of a known uuid overwrites it
            // just as Update would.
            return Save(new AggregationConfigurationSaved(name, mapping, uuid), nameof(Add));
        }

        public Result Update(string name, ConnectionMapping mapping, string uuid)
        {
            return Save(new AggregationConfigurationSaved(name, mapping, uuid), nameof(Update));
        }

        public Result Remove(string uuid)
        {
            lock (syncLock)
            {
                try
                {
                    // The file is deleted before the list is touched. If the delete throws, the
                    // entry stays in memory and a Failure carries the exception message.
                    File.Delete(Path.Combine(AggregationsPath, uuid + ".config"));
                    // Removes every entry with the uuid, so duplicates loaded from disk go too.
                    aggregations.RemoveAll(a => a.Uuid == uuid);
                    return new Result(ResultValue.Success, nameof(Remove));
                }
                catch (Exception ex)
                {
                    Log.Error($"Unable to remove aggregation {uuid}", ex);
                    return new Result(ResultValue.Failure, nameof(Remove), ex.Message);
                }
            }
        }

        /// <summary>
        /// Per-user configurations, keyed by the user folder name; a user without any gets an empty
        /// list.
        /// </summary>
        public Dictionary<string, List<AggregationConfigurationSaved>> RetrievePerUserAggregations()
        {
            // Each call rescans the disk, without syncLock, and nothing is cached.
            var aggregationsPerUser = new Dictionary<string, List<AggregationConfigurationSaved>>();
            if (Directory.Exists(UsersPath))
            {
                foreach (var userFolder in new DirectoryInfo(UsersPath).EnumerateDirectories())
                {
                    // A user folder without the configuration subfolder gets an empty list from
                    // LoadFolder, not a missing key.
                    aggregationsPerUser.Add(userFolder.Name, LoadFolder(Path.Combine(userFolder.FullName, UserAggregationsFolder)));
                }
            }
            return aggregationsPerUser;
        }

        public Result RemoveUserAggregationConfiguration(string name, string userName)
        {
            try
            {
                // Per-user entries are named by configuration name, not uuid, and no in-memory
                // list changes here.
                File.Delete(Path.Combine(UsersPath, userName, UserAggregationsFolder, name + ".config"));
                return new Result(ResultValue.Success, nameof(RemoveUserAggregationConfiguration));
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to remove aggregation {name} of user {userName}", ex);
                return new Result(ResultValue.Failure, nameof(RemoveUserAggregationConfiguration), ex.Message);
            }
        }

        private Result Save(AggregationConfigurationSaved configuration, string procName)
        {
            lock (syncLock)
            {
                try
                {
                    // Creates the folder on first save, so a receiver that started with no folder
                    // can still store entries.
                    Directory.CreateDirectory(AggregationsPath);
                    File.WriteAllText(Path.Combine(AggregationsPath, configuration.Uuid + ".config"), configuration.ToJson());
                    // Drops the old entry with the same uuid before adding, so the list keeps one
                    // entry per uuid. This runs only after the write succeeded.
                    aggregations.RemoveAll(a => a.Uuid == configuration.Uuid);
                    aggregations.Add(configuration);
                    return new Result(ResultValue.Success, procName);
                }
                catch (Exception ex)
                {
                    Log.Error($"Unable to save aggregation {configuration.Name}", ex);
                    return new Result(ResultValue.Failure, procName, ex.Message);
                }
            }
        }

        private static List<AggregationConfigurationSaved> LoadFolder(string path)
        {
            var configurations = new List<AggregationConfigurationSaved>();
            // A missing folder yields an empty list rather than an error.
            if (Directory.Exists(path))
            {
                foreach (var file in new DirectoryInfo(path).EnumerateFiles("*.config"))
                {
                    // Any file ending in `.config` is parsed, whatever its name, so the stored
                    // Uuid, not the file name, identifies the entry.
                    configurations.Add(File.ReadAllText(file.FullName).FromJson<AggregationConfigurationSaved>());
                }
            }
            return configurations;
        }
    }
}
