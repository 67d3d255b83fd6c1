/*
 * Turns audio input and HDCP on or off by editing the qualetro options line in the modprobe config
 * file, and reports their state by reading that line back. Setters call SetOptionState, which
 * rewrites the effective line in place. If no such line exists, SetOptionState appends one only
 * when the requested state differs from what a missing line implies. Getters call GetOptionState,
 * which looks for an exact name=value text. Both locate the line through
 * GetEffectiveOptionsLineIndex and turn file-system exceptions into a logged false.
 * StreamingStatistics carries encoder counters from StreamingServer.CreateStatistics.
 */
using AppAndDevice;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Solnerel.Device
{
    /// <summary>
    /// Reads and edits the "options qualetro" line of the modprobe config. Only the last uncommented
    /// such line counts.
    /// </summary>
    static public class Sv2Configuration
    {
        /// <summary>
        /// The driver option is inverted: enable == true writes disable_audio_input=0, and enable
        /// == false writes disable_audio_input=1.
        /// </summary>
        public static bool EnableAudio(bool enable)
        {
            Dictionary<string, string> assignmentNameToValueToSet = new Dictionary<string, string>(1);

            bool disableAudio = !enable;
            assignmentNameToValueToSet[DisableAudioInputAssignmentText] = disableAudio ? EnableText : DisableText;

            // Passing disableAudio as the enable flag means that a missing options line is created
            // only to turn audio off, because a missing line already reads as audio enabled.
            return SetOptionState(disableAudio, assignmentNameToValueToSet);
        }

        /// <summary>
        /// A missing file, a missing line, a missing assignment or a read error all make
        /// GetOptionState return false, so each of these reports audio as enabled.
        /// </summary>
        public static bool IsAudioEnabled()
        {
            // The audio is enabled if the value is set to 0 -> the value "1" must be tested
            return !GetOptionState(DisableAudioInputAssignmentText, EnableText);
        }

        /// <summary>
        /// Enabling writes enable_hdcp=1, force_hdcp_output_mask=15 and enable_ksv_manual=1.
        /// Disabling writes 0 for all three, the mask included.
        /// </summary>
        public static bool EnableHdcp(bool enable)
        {
            Dictionary<string, string> assignmentNameToValueToSet = new Dictionary<string, string>(3)
            {
                [EnableHdcpAssignmentText] = enable ? EnableText : DisableText,
                [ForceHdcpOutputMaskAssignmentText] = enable ? "15" : DisableText,
                [EnableKsvManualText] = enable ? EnableText : DisableText
            };

            return SetOptionState(enable, assignmentNameToValueToSet);
        }

        /// <summary>
        /// Only enable_hdcp is checked; the mask and KSV assignments are not read.
        /// </summary>
        public static bool IsHdcpEnabled()
        {
            return GetOptionState(EnableHdcpAssignmentText, EnableText);
        }

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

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
        /// Returns true both after rewriting the file and when nothing needed writing. It returns
        /// false only when one of the listed exceptions is caught.
        /// </summary>
        private static bool SetOptionState(bool enable, Dictionary<string, string> valueToSetByAssignment)
        {
            try
            {
                if (File.Exists(Sv2ConfFilePath))
                {
                    List<string> configLines = new List<string>(File.ReadAllLines(Sv2ConfFilePath));
                    int optionLineIndex = GetEffectiveOptionsLineIndex(configLines.ToArray());

                    if (optionLineIndex != -1)
                    {
                        // Split() with no arguments splits on whitespace, so each name=value pair
                        // becomes its own token.
                        string[] tokens = configLines[optionLineIndex].Split();

                        foreach (var kvp in valueToSetByAssignment)
                        {
                            bool alreadyFound = false;

                            foreach (var token in tokens)
                            {
                                // Matching is by substring, so the first token containing the key
                                // is replaced. String.Replace then swaps every occurrence of that
                                // token's text in the line.
                                if (token.Contains(kvp.Key))
                                {
                                    alreadyFound = true;
                                    configLines[optionLineIndex] = configLines[optionLineIndex].Replace(token,
                                                                   kvp.Key + EqualText + kvp.Value);
                                    break;
                                }
                            }

                            if (!alreadyFound)
                            {
                                // Example: "options qualetro disable_audio_input=0" with HDCP
                                // enabled gains " enable_hdcp=1", " force_hdcp_output_mask=15" and
                                // " enable_ksv_manual=1".
                                configLines[optionLineIndex] += " " + kvp.Key + EqualText + kvp.Value;
                            }
                        }

                        // When the last line is not blank, an extra line holding a newline is
                        // added before WriteAllLines, so the file ends in blank content.
                        if (!string.IsNullOrWhiteSpace(configLines.Last()))
                        {
                            configLines.Add(Environment.NewLine);
                        }

                        File.WriteAllLines(Sv2ConfFilePath, configLines);

                        return true;
                    }
                }

                // Reached when the file or its effective options line is missing. A new line is
                // written only when the caller's flag is true.
                if (enable)
                {
                    StringBuilder sb = new StringBuilder(Sv2OptionText, 128);

                    foreach (var kvp in valueToSetByAssignment)
                    {
                        sb.Append(" " + kvp.Key + EqualText + kvp.Value);
                    }

                    sb.AppendLine();

                    File.AppendAllText(Sv2ConfFilePath, sb.ToString());
                }

                return true;
            }
            catch (Exception ex) when (ex is ArgumentException               ||
                                       ex is ArgumentNullException           ||
                                       ex is PathTooLongException            ||
                                       ex is DirectoryNotFoundException      ||
                                       ex is IOException                     ||
                                       ex is UnauthorizedAccessException     ||
                                       ex is System.Security.SecurityException)
            {
                Log.Error($"Failed to write {Sv2ConfFilePath}", ex, nameof(SetOptionState));

                return false;
            }
        }

        /// <summary>
        /// Requires the assignment with no spaces around "=", which is the form SetOptionState
        /// writes.
        /// </summary>
        private static bool GetOptionState(string optionAssignementText, string valueToMatch)
        {
            try
            {
                if (File.Exists(Sv2ConfFilePath))
                {
                    string[] configLines = File.ReadAllLines(Sv2ConfFilePath);
                    int optionLineIndex = GetEffectiveOptionsLineIndex(configLines);

                    if (optionLineIndex != -1)
                    {
                        return configLines[optionLineIndex].Contains(optionAssignementText + EqualText + valueToMatch);
                    }
                }

                return false;
            }
            catch (Exception ex) when (ex is ArgumentException               ||
                                       ex is ArgumentNullException           ||
                                       ex is PathTooLongException            ||
                                       ex is DirectoryNotFoundException      ||
                                       ex is IOException                     ||
                                       ex is UnauthorizedAccessException     ||
                                       ex is System.Security.SecurityException)
            {
                Log.Error($"Failed to read {Sv2ConfFilePath}", ex, nameof(GetOptionState));

                return false;
            }
        }

        private static int GetEffectiveOptionsLineIndex(string[] lines)
        {
            // Scans from the end so that the last matching line wins. Lines are trimmed first, so
            // leading indentation still matches. Returns -1 for an empty array or when no line
            // matches.
            for (int lineIndex = lines.Length - 1; lineIndex >=0; lineIndex--)
            {
                string line = lines[lineIndex].Trim();

                if (!line.StartsWith(LineCommentText) && line.StartsWith(Sv2OptionText))
                {
                    return lineIndex;
                }
            }

            return -1;
        }

    }

    /// <summary>
    /// An immutable snapshot of video and audio encoder counters.
    /// </summary>
    public class StreamingStatistics
    {
        /// <summary>
        /// Produces all-zero counters.
        /// </summary>
        public StreamingStatistics()
        {
            VideoDuration = 0;
            VideoFramesEncoded = 0;
            VideoBytesEncoded = 0;
            AudioDuration = 0;
            AudioSamplesEncoded = 0;
            AudioBytesEncoded = 0;
        }

        public StreamingStatistics(ulong videoDuration, ulong videoFramesEncoded, ulong videoBytesEncoded,
                                   ulong audioDuration, ulong audioSamplesEncoded, ulong audioBytesEncoded)
        {
            VideoDuration = videoDuration;
            VideoFramesEncoded = videoFramesEncoded;
            VideoBytesEncoded = videoBytesEncoded;
            AudioDuration = audioDuration;
            AudioSamplesEncoded = audioSamplesEncoded;
            AudioBytesEncoded = audioBytesEncoded;
        }

        public ulong VideoDuration { get; }
        public ulong VideoFramesEncoded { get; }
        public ulong VideoBytesEncoded { get; }

        public ulong AudioDuration { get; }
        public ulong AudioSamplesEncoded { get; }
        public ulong AudioBytesEncoded { get; }
    }
}
