using System;
using System.IO;
using System.Text.RegularExpressions;
using Solnerel.Types;

namespace Utilities.Device
{
    public static class LogGenerator
    {
        public static PackageDetails GeneratePackageLogsFile(LogFileType logFileType)
        {
            return GeneratePackageFile(logFileType, null);
        }

        /// <summary>
        /// Runs the compression script for the requested log type, with the package password when
        /// one is given, and reports the archive's size and its web path. An unknown type returns
        /// an empty PackageDetails with no Result set.
        /// </summary>
        public static PackageDetails GeneratePackageFile(LogFileType logFileType, string password)
        {
            string logFileTypeString = GetLogFileTypeString(logFileType);
            if (string.IsNullOrWhiteSpace(logFileTypeString))
            {
                return new PackageDetails();
            }

            var packageDetails = new PackageDetails { LogType = logFileTypeString };

            // Quoted as a process's arguments are split, so that the script gets the password unchanged: each quote
            // is escaped, and the backslashes before a quote or at the end are doubled.
            string arguments = password == null ? logFileTypeString
                : logFileTypeString + " \"" + Regex.Replace(Regex.Replace(password, "(\\\\*)\"", "$1$1\\\""), "(\\\\+)\\z", "$1$1") + "\"";
            var result = DeviceHelper.ExecuteProcess("/usr/local/bin/compress_logs.sh", arguments, ProcessStartType.Wait, out string output, false, out string error, null);
            if (result == 0)
            {
                packageDetails.Result = new Result(ResultValue.Ok, logFileTypeString + " package creation");

                // The script's output is taken to be the archive file name, followed by a trailing
                // newline that is removed here.
                string archivePath = output.TrimEnd('\n');
                // Audit archives live in the audits folder. Both "logs" and "public_logs" archives
                // are looked up in the logs folder.
                string folderPath = logFileTypeString == "audits" ? logFileTypeString : "logs";

                // The archive is checked on disk under the web root, but FilePath is stored
                // relative to that root so it can be used as a download URL.
                var fileInfo = new FileInfo(Path.Combine("/usr/share/apache2/htdocs/files/", folderPath, archivePath));
                if (fileInfo.Exists)
                {
                    packageDetails.Size = fileInfo.Length;

                    if (folderPath == "logs")
                    {
                        packageDetails.FilePath = Path.Combine("/files/logs/", archivePath);
                    }
                    else
                    {
                        packageDetails.FilePath = Path.Combine("/files/audits/", archivePath);
                    }
                }
                else
                {
                    // The script exit code of 0 is overridden here, because a missing archive
                    // cannot be downloaded.
                    packageDetails.Result = new Result(ResultValue.Error, logFileTypeString + " package creation", " generation succeded but file doesn't exist");
                }
            }
            else
            {
                packageDetails.Result = new Result(ResultValue.Error, "GeneratePackageLogsFile", "Unable to create " + logFileTypeString + " package.");
            }

            return packageDetails;
        }

        /// <summary>
        /// The returned string is both the script argument and the LogType label, so changing it
        /// changes both.
        /// </summary>
        private static string GetLogFileTypeString(LogFileType logFileType)
        {
            switch (logFileType)
            {
                case LogFileType.DebugLogs:
                    return "logs";

                case LogFileType.Audits:
                    return "audits";

                case LogFileType.PublicLogs:
                    return "public_logs";

                default:
                    return null;
            }
        }
    }
}
