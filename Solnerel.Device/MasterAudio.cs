using System;
using System.Collections.Generic;
using System.IO;

namespace Solnerel.Device
{
   /// <summary>
   /// Implements control of master audio output via DSP firmware for analogue, on- and off-board embedded and extracted digital audio.
   /// </summary>
   public static class MasterAudio
   {
      const string ControlDisableAudioFilePath = "/etc/modprobe.d/qualetro.conf";
      const string DisableAudioInputAssignmentText = "disable_audio_input=";

      /// <summary>
      /// Enables/disables master audio.
      /// The system may need to be restarted before any changes to take effect.
      /// </summary>
      /// <param name="enable">If set to <c>true</c> enable master audio, else disable.</param>
      /// <returns>True if system configuration for master audio was succesfully changed, or false if the change failed.</returns>
      public static bool Enable(bool enable)
      {
         return SetDisableAudioState(!enable);
      }

      /// <summary>
      /// Gets the current state of master audio.
      /// </summary>
      /// <returns>True if master audio is currently enabled, or false if master audio is currently disabled.</returns>
      public static bool IsEnabled()
      {
         return !GetDisableAudioState();
      }

      private static bool SetDisableAudioState(bool disable)
      {
         if (File.Exists(ControlDisableAudioFilePath))
         {
            string[] fileLines = File.ReadAllLines(ControlDisableAudioFilePath);
            string newValue = DisableAudioInputAssignmentText + (disable ? "1" : "0");
            int optionsLineIndex = GetEffectiveOptionsLineIndex(fileLines);

            // Only taken when no uncommented "options qualetro" line exists; the file itself must
            // already exist, or false is returned.
            if (optionsLineIndex == -1) // Not found so need to add
            {
               // The leading newline keeps the new options line separate from a last line that
               // lacks a trailing newline.
               File.AppendAllText(ControlDisableAudioFilePath, Environment.NewLine + "options qualetro " + newValue); // file should always end in newline
            }
            else
            {
               // Only the exact opposite value is replaced, so a line holding some other value,
               // such as "=2", is written back unchanged.
               if (fileLines[optionsLineIndex].Contains(DisableAudioInputAssignmentText)) // Replace existing
                  fileLines[optionsLineIndex] = fileLines[optionsLineIndex].Replace(DisableAudioInputAssignmentText + (disable ? "0" : "1"), newValue);
               else // Append
                  fileLines[optionsLineIndex] += " " + newValue; // join comma-separated options w/ space padding for readability

               // Rewriting all lines keeps every other line in the file as it was.
               File.WriteAllLines(ControlDisableAudioFilePath, fileLines);
            }

            // True means only that the write raised no exception, and the driver reads the file
            // only on reload, so it may not be in effect yet.
            return true; // We don't actually know if the modification is valid, but we wrote what the user requested w/o exceptions, so...
         }
         return false;
      }

      private static bool GetDisableAudioState()
      {
         if (File.Exists(ControlDisableAudioFilePath))
         {
            string[] fileLines = File.ReadAllLines(ControlDisableAudioFilePath);
            int optionsLineIndex = GetEffectiveOptionsLineIndex(fileLines);

            if (optionsLineIndex != -1)
            {
               // Any value other than 1 counts as enabled, and so does a missing file or a missing
               // options line.
               return fileLines[optionsLineIndex].Contains(DisableAudioInputAssignmentText + "1");
            }
         }
         return false;
      }

      /// <summary>
      /// Parses the qualetro module configuration file as lines, looking for uncommented qualetro options and returns the index corresponding to the last line containing
      /// an assignment for the <see cref="DisableAudioInputAssignmentText"/> value.
      /// If the options are found but no <see cref="DisableAudioInputAssignmentText"/> parameter is assigned, the line index will correspond to the options line.
      /// If no (valid) qualetro options are found, -1 is returned.
      /// </summary>
      /// <param name="lines">The lines to traverse.</param>
      private static int GetEffectiveOptionsLineIndex(string[] lines)
      {
         int lastOptionsLineIndex = -1;
         int lastDisableAudioAssignmentLineIndex = -1;
         for (int i = 0; i < lines.Length; i++)
         {
            string s = lines[i].Trim();
            // Split() with no separators breaks on any whitespace, so tabs or repeated spaces
            // still leave "options" and "qualetro" as the first two words.
            string[] lineWords = s.Split(); // don't split options across lines, so split by whitespace only
            List<string> args = new List<string>();
            foreach (string word in lineWords)
            {
               if (word.Length > 0) args.Add(word);
            }

            // A commented line starts with "#", so its first word is never exactly "options" and
            // it is skipped.
            if (args.Count >= 2 && args[0] == "options" && args[1] == "qualetro")
            {
               lastOptionsLineIndex = i;
               if (s.Contains(DisableAudioInputAssignmentText))
                  lastDisableAudioAssignmentLineIndex = i;
            }
         }
         // A later options line without the assignment does not win over an earlier one that has
         // it, so reads and writes both act on the assignment.
         if (lastDisableAudioAssignmentLineIndex == -1)
            return lastOptionsLineIndex;
         return lastDisableAudioAssignmentLineIndex;

      }

   }
}
