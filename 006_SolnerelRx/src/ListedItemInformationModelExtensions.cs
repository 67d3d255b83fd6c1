using System;
using System.Collections.Generic;
using System.Text;

using Mono.Unix;

using Utilities.Device;

namespace Solnerel.Rx
{

    /// <summary>
    /// Extension methods for ListedItemInformationModel and MirrorSettingsInPointToPoint.
    /// </summary>
    public static class ListedItemInformationModelExtensions
    {
        /// <summary>
        /// Reports when settings in <paramref name="mirrorSettings"/> and <paramref name="listedItemInformationModel"/>
        /// do not agree.
        /// </summary>
        /// <param name="listedItemInformationModel">A ListedItemInformationModel object.</param>
        /// <param name="mirrorSettings">A MirrorSettingsInPointToPoint object.</param>
        /// <param name="settingsInMismatch">(OUT) The name(s) of the settings which are not in agreement, if any.</param>
        public static bool AreMirrorSettingsInMismatch(this ListedItemInformationModel listedItemInformationModel, MirrorSettingsInPointToPoint mirrorSettings, out string settingsInMismatch)
        {
            // Capacity 4 matches the four settings compared below, so the list never has to grow.
            List<string> allMismatchedSettings = new List<string>(4);
            // Stays null when nothing differs; callers get text only when the method returns true.
            settingsInMismatch = null;

            if (listedItemInformationModel.DisableAudio != mirrorSettings.DisableAudio)
            {
                // Names pass through Catalog so the report reads in the user's language.
                allMismatchedSettings.Add(Catalog.GetString("Disable audio"));
            }

            if (listedItemInformationModel.IsBondingEnabled != mirrorSettings.EnableNetworkBonding)
            {
                allMismatchedSettings.Add(Catalog.GetString("Enable network bonding"));
            }

            // Compared with != on whatever type PowerRecoveryPolicy has, so every distinct value
            // counts as a mismatch.
            if (listedItemInformationModel.PowerRecoveryPolicy != mirrorSettings.PowerRecoveryPolicy)
            {
                allMismatchedSettings.Add(Catalog.GetString("Power recovery policy"));
            }

            if (listedItemInformationModel.DisablePowerButton != mirrorSettings.DisablePowerButton)
            {
                allMismatchedSettings.Add(Catalog.GetString("Disable power button"));
            }

            bool areAnyMismatches = allMismatchedSettings.Count > 0;

            if (areAnyMismatches)
            {
                // Joins in check order, e.g. audio and power button differing gives "Disable
                // audio, Disable power button".
                string prep = String.Join(", ", allMismatchedSettings);
                // The whole sentence is translated as one format string, so translators can move
                // the list placeholder.
                settingsInMismatch = String.Format(Catalog.GetString("Settings in mismatch between receiver and transmitter: {0}"), prep);
            }

            return areAnyMismatches;
        }
    }

}
