using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using AppAndDevice;
using NLog;
using ServiceStack;
using ServiceStack.Auth;
using ServiceStack.Data;
using ServiceStack.OrmLite;

namespace Utilities.Device
{
    /// <summary>
    /// Runs the device's command-line tools.
    /// </summary>
    public static class DeviceHelper
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Runs a process; returns its exit code (0 at once for Launch), -1 when it cannot start.
        /// </summary>
        public static int ExecuteProcess(string fileName, string arguments = "", ProcessStartType startType = ProcessStartType.Wait, LoggerExt logger = null)
        {
            return ExecuteProcess(fileName, arguments, startType, out _, false, out _, logger);
        }

        /// <summary>
        /// Runs a process and hands back what it wrote to its standard output and error, trimmed
        /// when trimOutput is set.
        /// </summary>
        public static int ExecuteProcess(string fileName, string arguments, ProcessStartType startType, out string output, bool trimOutput, out string errorOutput, LoggerExt logger = null)
        {
            output = string.Empty;
            errorOutput = string.Empty;
            bool launchOnly = startType == ProcessStartType.Launch;
            bool sudo = startType == ProcessStartType.Sudo && Environment.UserName != "root";

            var startInfo = new ProcessStartInfo(sudo ? "sudo" : fileName, sudo ? $"{fileName} {arguments}" : arguments ?? string.Empty)
            {
                UseShellExecute = false,
                RedirectStandardOutput = !launchOnly,
                RedirectStandardError = !launchOnly,
            };

            try
            {
                using (var process = Process.Start(startInfo))
                {
                    if (launchOnly)
                        return 0;

                    var errorTask = process.StandardError.ReadToEndAsync();
                    output = process.StandardOutput.ReadToEnd();
                    errorOutput = errorTask.Result;
                    process.WaitForExit();

                    if (trimOutput)
                    {
                        output = output.Trim();
                        errorOutput = errorOutput.Trim();
                    }

                    return process.ExitCode;
                }
            }
            catch (Exception e) when (e is Win32Exception || e is InvalidOperationException)
            {
                (logger ?? Log).Error($"Unable to run {fileName} {arguments}", e);
                return -1;
            }
        }

        /// <summary>
        /// The accounts of the device's user database (the web API's, in this process) with their roles.
        /// </summary>
        public static Dictionary<string, List<string>> GetRolesByAuthorizedAccount()
        {
            var dbFactory = HostContext.AppHost?.Container.TryResolve<IDbConnectionFactory>()
                            ?? throw new InvalidOperationException("The user database is not open.");
            using (var db = dbFactory.OpenDbConnection())
            {
                return db.Select<UserAuth>().ToDictionary(u => u.UserName, u => u.Roles ?? new List<string>());
            }
        }
    }
}
