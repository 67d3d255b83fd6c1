/*
 * Exposes audio-input and HDCP switches as boolean getters and setters over a modprobe options
 * file. Each setter builds a key-to-value map and hands it to SetOptionState. That method rewrites
 * the effective options line in place, or appends a new line when none exists and the caller asks
 * for creation. Each getter checks for an exact key=value substring on that same line. Both paths
 * find the line through GetEffectiveOptionsLineIndex, and file-access errors are logged and
 * reported as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Versioning;
using NLog;
using Utilities.Device;
using System.Security;

namespace Solnerel.Device
{
    /// <summary>
    /// Reads and edits the qualetro kernel module options in its modprobe configuration file. Only the
    /// last uncommented "options qualetro" line counts.
    /// </summary>
    public static class Sv2Configuration
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private const string Sv2ConfFilePath = "/etc/modprobe.d/qualetro.conf";

        private const string Sv2OptionText = "options qualetro";
        private const string DisableAudioInputAssignmentText = "disable_audio_input";
        private const string EnableHdcpAssignmentText = "enable_hdcp";
        private const string ForceHdcpOutputMaskAssignmentText = "force_hdcp_output_mask";
        private const string EnableKsvManualText = "enable_ksv_manual";

        private const string EnableText = "1";
        private const string DisableText = "0";
        private const string LineCommentText = "#";
        private const string EqualText = "=";

        /// <summary>
        /// The option is inverted: enabling audio writes disable_audio_input=0. Because !enable is
        /// passed, a missing options line is created only when audio is being disabled.
        /// </summary>
        public static bool EnableAudio(bool enable)
        {
            var valueToSetByAssignment = new Dictionary<string, string>(1)
            {
                [DisableAudioInputAssignmentText] = enable ? DisableText : EnableText,
            };

            return SetOptionState(!enable, valueToSetByAssignment);
        }

        public static bool IsAudioEnabled()
        {
            // With no file, no effective line or no disable_audio_input=1, audio counts as
            // enabled.
            return !GetOptionState(DisableAudioInputAssignmentText, EnableText);
        }

        /// <summary>
        /// All three HDCP keys are written together. A missing options line is created only when
        /// HDCP is being turned on.
        /// </summary>
        public static bool EnableHdcp(bool enable)
        {
            var valueToSetByAssignment = new Dictionary<string, string>(3)
            {
                [EnableHdcpAssignmentText] = enable ? EnableText : DisableText,
                [ForceHdcpOutputMaskAssignmentText] = enable ? "15" : "0",
                [EnableKsvManualText] = enable ? EnableText : DisableText,
            };

            return SetOptionState(enable, valueToSetByAssignment);
        }

        public static bool IsHdcpEnabled()
        {
            // True only when the effective line contains the exact text enable_hdcp=1; spaces
            // around the equals sign give false.
            return GetOptionState(EnableHdcpAssignmentText, EnableText);
        }

        /// <summary>
        /// The enable flag only decides whether a new line may be created; an existing effective
        /// line is always edited. It returns true when enable is false and nothing was written.
        /// </summary>
        private static bool SetOptionState(bool enable, Dictionary<string, string> valueToSetByAssignment)
        {
            try
            {
                if (File.Exists(Sv2ConfFilePath))
                {
                    var lines = new List<string>(File.ReadAllLines(Sv2ConfFilePath));

                    var lineNumber = GetEffectiveOptionsLineIndex(lines.ToArray());
                    if (lineNumber != -1)
                    {
                        // Split() with no arguments splits on whitespace, so tokens look like
                        // key=value.
                        var arguments = lines[lineNumber].Split();

                        foreach (var pair in valueToSetByAssignment)
                        {
                            var lineContainsArgument = false;

                            foreach (var argument in arguments)
                            {
                                // Matching is by substring, and only the first matching token is
                                // rewritten. Replace swaps every identical copy of that token in
                                // the line, so enable_hdcp=0 becomes enable_hdcp=1. A key with no
                                // matching token is appended after a space.
                                if (argument.Contains(pair.Key))
                                {
                                    lineContainsArgument = true;
                                    lines[lineNumber] = lines[lineNumber].Replace(argument, pair.Key + EqualText + pair.Value);
                                    break;
                                }
                            }

                            if (!lineContainsArgument)
                                lines[lineNumber] = lines[lineNumber] + " " + pair.Key + EqualText + pair.Value;
                        }

                        // When the last line has text, an element holding Environment.NewLine is
                        // added, so the file ends in blank lines. A later call sees a
                        // whitespace-only last line and adds none.
                        if (!string.IsNullOrWhiteSpace(lines.Last()))
                            lines.Add(Environment.NewLine);

                        File.WriteAllLines(Sv2ConfFilePath, lines);

                        return true;
                    }
                }

                // Reached when the file is missing or has no effective options line.
                if (enable)
                {
                    var sb = new StringBuilder(Sv2OptionText, 128);
                    foreach (var pair in valueToSetByAssignment)
                    {
                        sb.Append(" " + pair.Key + EqualText + pair.Value);
                    }
                    sb.AppendLine();

                    File.AppendAllText(Sv2ConfFilePath, sb.ToString());
                }

                return true;
            }
            catch (Exception ex) when (ex is ArgumentException
                                       || ex is ArgumentNullException
                                       || ex is PathTooLongException
                                       || ex is DirectoryNotFoundException
                                       || ex is IOException
                                       || ex is UnauthorizedAccessException
                                       || ex is SecurityException)
            {
                Log.Error("Failed to write /etc/modprobe.d/qualetro.conf", ex);
                return false;
            }
        }

        private static bool GetOptionState(string optionAssignementText, string valueToMatch)
        {
            try
            {
                if (File.Exists(Sv2ConfFilePath))
                {
                    var lines = File.ReadAllLines(Sv2ConfFilePath);

                    var lineNumber = GetEffectiveOptionsLineIndex(lines);
                    if (lineNumber != -1)
                    {
                        return lines[lineNumber].Contains(optionAssignementText + EqualText + valueToMatch);
                    }
                }

                return false;
            }
            catch (Exception ex) when (ex is ArgumentException
                                       || ex is ArgumentNullException
                                       || ex is PathTooLongException
                                       || ex is DirectoryNotFoundException
                                       || ex is IOException
                                       || ex is UnauthorizedAccessException
                                       || ex is SecurityException)
            {
                Log.Error("Failed to read /etc/modprobe.d/qualetro.conf", ex);
                return false;
            }
        }

        /// <summary>
        /// Scans from the end so that the last uncommented options line wins. Lines are trimmed
        /// first, so indentation does not hide one. Example: with ["options qualetro
        /// enable_hdcp=1", "# options qualetro enable_hdcp=0"] the result is 0.
        /// </summary>
        private static int GetEffectiveOptionsLineIndex(string[] lines)
        {
            for (int lineNumber = lines.Length - 1; lineNumber >= 0 ; lineNumber--)
            {
                var line = lines[lineNumber].Trim();
                if (!line.StartsWith(LineCommentText) && line.StartsWith(Sv2OptionText))
                    return lineNumber;
            }

            return -1;
        }
    }
}
