/*
 * Turns a SyslogServerSettings object into command-line flags for one shell script, and parses the
 * key=value output of a second script back into such an object. SetSyslogSettings checks the
 * enable flag, the certificate folder, the address kind, the port and the level before it runs
 * anything, and returns a Result whose code tells a missing certificate, a bad argument, a failed
 * DNS check and a failed script apart. GetSyslogServerSettings reads only the serveraddr,
 * serverport, bsd and rule keys. The level words the setter writes are the ones the reader maps
 * back, with "crit" read as fatal. The two methods share only the class logger.
 */
using AppAndDevice;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Solnerel.Types;
using Utilities.Internal.Shared;

namespace Utilities.Device
{
    /// <summary>
    /// Drives the syslog shell scripts to write and read remote audit-log forwarding settings.
    /// </summary>
    public static class SyslogServerSettingsHelper
    {
        public static Result SetSyslogSettings(SyslogServerSettings syslogServerSettings)
        {
            // Levels up to info map to "info"; anything above error maps to "crit".
            string LogLevelToString(LogLevel logLevel)
                =>
                logLevel switch
                {
                    <= LogLevel.LogLevelInfo => "info",
                    LogLevel.LogLevelWarning => "warning",
                    LogLevel.LogLevelError => "err",
                    _ => "crit"
                };
            // The builder starts empty, and each branch below appends its flags with their own
            // separating spaces.
            var syslogCommandArguments = new StringBuilder();

            if (syslogServerSettings.EnableAuditLogs == true)
            {
                // Enabling requires at least one .pem CA certificate; without one nothing is
                // changed.
                var certs = System.IO.Directory.GetFiles("/rw/config/syslog-ng/ca.d/", "*.pem");
                // GetFiles returns an array, so an empty folder gives zero matches and Any is
                // false.
                if (!certs.Any())
                {
                    var errorMessage =
                        "Unable to set syslog server settings - missing certificate.";
                    Log.Error(errorMessage);
                    // ERROR_NOT_FOUND lets callers tell a missing certificate apart from a bad
                    // address or port.
                    return new Result(ResultValue.ERROR_NOT_FOUND, nameof(SetSyslogSettings), errorMessage);
                }

                // IPv6 link-local addresses fall through to the hostname check.
                if (IPAddressStringHelper.IsIpv4UnicastAddress(syslogServerSettings.ServerAddress))
                {
                    // A literal IPv4 address is passed as it stands, with no DNS lookup.
                    syslogCommandArguments.Append(" --server-ip ")
                        .Append(syslogServerSettings.ServerAddress);
                }
                else if (IPAddressStringHelper.IsIpv6UnicastAddress(syslogServerSettings.ServerAddress)
                    && !IPAddressStringHelper.IsIpv6LinkLocalAddress(syslogServerSettings.ServerAddress))
                {
                    syslogCommandArguments.Append("--ipv6 --server-ip ")
                        .Append(syslogServerSettings.ServerAddress);
                }
                else if (DnsHostLookupHelper.IsHostValid(syslogServerSettings.ServerAddress))
                {
                    // IPv4 resolution is preferred; IPv6 is used only when no IPv4 address
                    // resolves.
                    if (DnsHostLookupHelper.TryGetHostAddressesIPv4(syslogServerSettings.ServerAddress, out _))
                    {
                        // The hostname itself is passed to the script. The lookup is used only to
                        // choose whether the --ipv6 flag is added.
                        syslogCommandArguments.Append(" --server-hostname ")
                            .Append(syslogServerSettings.ServerAddress);
                    }
                    else if (DnsHostLookupHelper.TryGetHostAddressesIPv6(syslogServerSettings.ServerAddress, out _))
                    {
                        syslogCommandArguments.Append(" --ipv6 --server-hostname ")
                            .Append(syslogServerSettings.ServerAddress);
                    }
                    else
                    {
                        // A name that is well formed but resolves to neither family is reported as
                        // an internal error, not as a bad argument.
                        return new Result(
                            ResultValue.ERROR_INTERNAL,
                            nameof(SetSyslogSettings),
                            "Failed to validate the server hostname with the DNS server");
                    }
                }
                else
                {
                    return new Result(
                        ResultValue.ERROR_BAD_ARGUMENT,
                        nameof(SetSyslogSettings),
                        "Invalid server hostname");
                }

                // The port is optional. A null, empty or whitespace value omits --server-port,
                // leaving the port to the script.
                if (!string.IsNullOrWhiteSpace(syslogServerSettings.ServerPort))
                {
                    // Validate the server port is a valid integer
                    if (uint.TryParse(syslogServerSettings.ServerPort, out var serverPort)
                        && serverPort <= 65535) // uint is already non-negative
                    {
                        // The original string is appended, not the parsed number. Any value from 0
                        // to 65535 that uint.TryParse accepts gets through, so "0514" passes as
                        // 514 but is written as "0514".
                        syslogCommandArguments.Append(" --server-port ")
                            .Append(syslogServerSettings.ServerPort);
                    }
                    else
                    {
                        return new Result(
                            ResultValue.ERROR_BAD_ARGUMENT,
                            nameof(SetSyslogSettings),
                            "Invalid server port");
                    }
                }
                if (syslogServerSettings.BsdFormat)
                {
                    syslogCommandArguments.Append(" --bsd");
                }
                // Inside the enabled branch this test is always true, so enabling always adds one
                // Audit rule.
                if (syslogServerSettings.EnableAuditLogs == true)
                {
                    var logLevelToSet = LogLevelToString(syslogServerSettings.AuditLogMinLevel);
                    // For example, LogLevelError gives " --rule any err Audit".
                    syslogCommandArguments.Append($" --rule any {logLevelToSet} Audit");
                }
            }
            else
            {
                // Disabling passes only -d, so address, port and level are ignored.
                syslogCommandArguments.Append(" -d");
            }
            // The call waits for the script to exit. Only its exit code is used; both out values
            // are discarded.
            var result = DeviceHelper.ExecuteProcess("/usr/local/bin/configure_syslog_server.sh", syslogCommandArguments.ToString(),
                                                 ProcessStartType.Wait, out _, true, out _);
            if (result != 0)
            {
                var errorMessage =
                    $"Unable to set syslog server settings - returned with exit code {result}";
                Log.Error(errorMessage);
                return new Result(ResultValue.ERROR_INTERNAL, nameof(SetSyslogSettings), errorMessage);
            }
            // R_OK is returned only when the script exits with code 0.
            return new Result(ResultValue.R_OK, nameof(SetSyslogSettings));
        }
        /// <summary>
        /// Defaults are returned when the script fails; audit logs stay disabled unless a rule line
        /// with category Audit is found.
        /// </summary>
        public static SyslogServerSettings GetSyslogServerSettings()
        {
            // An empty argument string is passed, and standard output is captured for parsing.
            var result = DeviceHelper.ExecuteProcess("/usr/local/bin/readconfig_syslog_server.sh", string.Empty,
                                                 ProcessStartType.Wait, out var stdOut, false, out _);
            // Keys missing from the output keep whatever the parameterless constructor sets.
            var syslogServerSettings = new SyslogServerSettings();
            if (result == 0) // Exit code OK
            {
                // Splitting on '\n' alone still handles "\r\n" output, because Trim below removes
                // the trailing '\r'.
                foreach (var line in stdOut.Split('\n'))
                {
                    // Lines must hold exactly one "="; values containing another "=" are skipped.
                    var splittedLine = line.Trim().Split('=');
                    // Keys are matched exactly and case-sensitively. A space before "=" is not
                    // trimmed, so "serveraddr =x" matches no key.
                    if (splittedLine.Length == 2)
                    {
                        if (splittedLine[0] == "serveraddr")
                        {
                            syslogServerSettings.ServerAddress = splittedLine[1].Trim();
                        }
                        else if (splittedLine[0] == "serverport")
                        {
                            syslogServerSettings.ServerPort = splittedLine[1].Trim();
                        }
                        else if (splittedLine[0] == "bsd")
                        {
                            // A non-numeric bsd value leaves BsdFormat unchanged, and any number
                            // other than 1 sets it false.
                            if (int.TryParse(splittedLine[1].Trim(), out var bsdParam))
                            {
                                syslogServerSettings.BsdFormat = bsdParam == 1;
                            }
                        }
                        else if (splittedLine[0] == "rule")
                        {
                            // The split is on single spaces, so doubled spaces create empty
                            // entries. The count is then not 3, and the rule is skipped.
                            var ruleValues = splittedLine[1].Trim().Split(' ');
                            // For "rule=any err Audit" the level is "err" and category "Audit";
                            // unknown level words read as fatal.
                            if (ruleValues.Length == 3) // expected format is 'rule any xxx Audit'
                            {
                                var logLevelString = ruleValues[1].Trim();
                                var category = ruleValues[2].Trim();
                                LogLevel logLevel = logLevelString  switch
                                { 
                                    "info" => LogLevel.LogLevelInfo,
                                    "warning" => LogLevel.LogLevelWarning,
                                    "err" => LogLevel.LogLevelError,
                                    _ => LogLevel.LogLevelFatal
                                };
                                // Rules with other categories are ignored. If several Audit rules
                                // appear, the last one sets the level.
                                if (category == "Audit")
                                {
                                    syslogServerSettings.EnableAuditLogs = true;
                                    syslogServerSettings.AuditLogMinLevel = logLevel;
                                }
                            }

                        }
                    }
                }
            }
            else
            {
                // On a non-zero exit code the error is only logged, and the default settings are
                // returned.
                Log.Error($"Error while reading the syslog configuration file. Error code is {result}.");
            }
            return syslogServerSettings;
        }
        /// <summary>
        /// The logger is shared by both methods and wraps the NLog logger named after this class.
        /// </summary>
        private static readonly AppAndDevice.LoggerExt Log =
            new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());
    }
}
