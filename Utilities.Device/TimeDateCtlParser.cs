using System;

namespace Utilities.Device
{
    /// <summary>
    /// Class to parse the output of the "timedatectl status" below is the output of the command
    /// <br>Local time: Mon 2024-03-04 18:55:01 UTC</br>
    /// <br>Universal time: Mon 2024-03-04 18:55:01 UTC</br>
    /// <br>RTC time: Mon 2024-03-04 13:47:05</br>
    /// <br>Time zone: UTC (UTC, +0000)</br>
    /// <br>System clock synchronized: no</br>
    /// <br>NTP service: inactive</br>
    /// <br>RTC in local TZ: no</br>
    /// </summary>
    internal class TimeDateCtlParser
    {
        public const string UnknownTimeZoneName = "n/a";

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeDateCtlParser"/> class by parsing the command output.
        /// </summary>
        /// <param name="outputContent">Output of the command to parse</param>
        public TimeDateCtlParser(string outputContent)
        {
            TimeZoneName = UnknownTimeZoneName;
            IsNTPEnabled = false;
            IsNTPSynchronized = false;

            // Splits on the platform newline and skips empty lines; other line endings leave lines
            // whole.
            var outputLines = outputContent.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in outputLines)
            {
                // Lines with more than one colon, such as the time lines, are ignored because they
                // split into more than two parts.
                var lineParts = line.Split(new char[] { ':' });
                if (lineParts.Length == 2)
                {
                    switch (lineParts[0].Trim().ToUpperInvariant())
                    {
                        case "TIME ZONE":
                            {
                                // "UTC (UTC, +0000)" becomes "UTC"; without a bracket the whole
                                // trimmed value is used.
                                int idx = lineParts[1].IndexOf('(');
                                if (idx > 0)
                                {
                                    TimeZoneName = lineParts[1].Substring(0, idx).Trim();
                                }
                                else
                                {
                                    TimeZoneName = lineParts[1].Trim();
                                }
                            }
                            break;
                        // Both key spellings set the same flag, accepting either label in the
                        // output.
                        case "NTP ENABLED":
                        case "NETWORK TIME ON":
                            IsNTPEnabled = lineParts[1].Trim().ToUpperInvariant() == "YES";
                            break;
                        case "NTP SERVICE":
                            IsNTPEnabled = lineParts[1].Trim().ToUpperInvariant() == "ACTIVE";
                            break;
                        case "NTP SYNCHRONIZED":
                        case "SYSTEM CLOCK SYNCHRONIZED":
                            IsNTPSynchronized = lineParts[1].Trim().ToUpperInvariant() == "YES";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the time zone name
        /// </summary>
        public string TimeZoneName { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the NTP option is enabled
        /// </summary>
        public bool IsNTPEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the NTP is synchronized
        /// </summary>
        public bool IsNTPSynchronized { get; private set; }
    }
}
