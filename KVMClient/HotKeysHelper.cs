using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Solnerel.Types;

namespace KVMClient
{
    /// <summary>
    /// Static helper class for HotKeys
    /// </summary>
    public static class HotKeysHelper
    {
        /// <summary>
        /// Key combination errors returned will reference which key combination failed and a description of the error. Holds the source of the key combination i.e.
        /// whether it is FocusDisplay or Resync, FullReset, OSD, QuickOSD etc. and a description of the error
        /// </summary>
        public class ErrorDescription
        {
            private List<string> errors;
            
            /// <summary>
            /// Initialize a new instance of ErrorDescription
            /// </summary>
            /// <param name="source">Source of the key combination particular to this error</param>
            /// <param name="errors">List of error descriptions for this source</param>
            public ErrorDescription(string source, IList<string> errors)
            {
                // Null or whitespace sources are stored as empty so that GroupBy on Source never
                // sees null.
                this.Source = String.IsNullOrWhiteSpace(source) ? String.Empty : source;
                // Copies the list so later changes to the caller's list do not show up in Errors.
                this.errors = errors?.ToList() ?? new List<string>();
            }

            /// <summary>
            /// Source of the key combination errors.
            /// </summary>
            public string Source { get; }

            /// <summary>
            /// List of errors
            /// </summary>
            public ReadOnlyCollection<string> Errors
            {
                get
                {
                    // Wraps the internal list on every read so callers cannot change it.
                    return new ReadOnlyCollection<string>(this.errors);
                }
            }
        }

        /// <summary>
        /// HotkeysSettings validation response
        /// </summary>
        public class HotKeysSettingsValidationResponse
        {
            private List<ErrorDescription> errorDescriptions;
            
            /// <summary>
            /// Initialize a new instance of the HotKeysSettingsValidationResponse class
            /// </summary>
            /// <param name="isValid">Flag indicating validity or not of hotkey settings</param>
            /// <param name="errorDescriptions">List of error descriptions</param>
            public HotKeysSettingsValidationResponse(bool isValid, IList<ErrorDescription> errorDescriptions)
            {
                this.IsValid = isValid;
                this.errorDescriptions = errorDescriptions?.ToList() ?? new List<ErrorDescription>();
            }

            /// <summary>
            /// Flag indicating pass/fail of the hotkeys settings validation logic
            /// </summary>
            public bool IsValid { get; }
            
            /// <summary>
            /// List of all the errors, grouped by the source of those errors.
            /// </summary>
            public ReadOnlyCollection<ErrorDescription> ErrorDescriptions
            {
                get
                {
                    return new ReadOnlyCollection<ErrorDescription>(this.errorDescriptions);
                }
            }
        }

        /// <summary>
        /// Structure to hold a key combination and the UUIDs of Transmitters that have that key combination as the transmitter invoke
        /// e.g. Used for duplicate key combinations across all the Transmitter invokes.
        /// </summary>
        public class DuplicateElement
        {
            /// <summary>
            /// Initialize a new instance of DuplicateElement
            /// </summary>
            /// <param name="keyCombination">The key combination that is duplicated</param>
            /// <param name="uuids">The UUIDs that this key combination is duplicated across</param>
            public DuplicateElement(KeyCombination keyCombination, IList<string> uuids)
            {
                this.KeyCombination = keyCombination;
                // Throws if uuids is null, unlike the other constructors, which accept null.
                this.Uuids = uuids.ToList();
            }

            /// <summary>
            /// The key combination that is duplicated
            /// </summary>
            public KeyCombination KeyCombination { get; private set; }

            /// <summary>
            /// The UUIDs that the key combination is duplicated across
            /// </summary>
            public List<string> Uuids { get; private set; }
        }

        /// <summary>
        /// List of allowed dead keys for the key combination (only FUNCTION1, FUNCTION2, LEFTMETA, LEFTSHIFT,
        /// RIGHTSHIFT, LEFTCTRL keys)
        /// </summary>
        private static readonly Key[] AllowedDeadKeys =
        {
            Key.LeftShift,
            Key.RightShift,
            Key.LeftControl,
            Key.LeftMeta,
            Key.F1,
            Key.F2
        };

        /// <summary>
        /// This method checks to make sure that the HotKeysSettings are valid
        /// - make sure that the HotKey key combination is valid
        /// </summary>
        /// <param name="hotKeysSettings">HotKeysSettings to validate</param>
        /// <returns>HotKeysSettingsValidationResponse that holds IsValid flag and error descriptions</returns>
        public static HotKeysSettingsValidationResponse AreHotKeysSettingsValid(HotKeysSettings hotKeysSettings)
        {
            // Copies the transmitter map so the settings object is not changed by the extra
            // entries added below.
            var uuidsToKeyCombinations = new Dictionary<string, KeyCombination>(hotKeysSettings.TransmitterInvokesByUuid);

            foreach (var item in hotKeysSettings.UsbFocusHotkeyPerDisplayOutput)
            {
                // Add throws ArgumentException if a display output's string form matches an
                // existing transmitter UUID or one of the OSD keys.
                uuidsToKeyCombinations.Add(item.Key.ToString(), item.Value);
            }

            // The OSD hotkeys join the same map so duplicates against transmitter and display
            // hotkeys are found too.
            uuidsToKeyCombinations.Add("OSDInvoke", hotKeysSettings.OSDInvoke);
            uuidsToKeyCombinations.Add("OSDQuickInvoke", hotKeysSettings.OSDQuickInvoke);
            
            var hotKeyErrors = uuidsToKeyCombinations.Select(i =>
                {
                    var currentErrors = new List<string>();
                    var isValidKeyCombination = HotKeysHelper.IsValidKeyCombinationWithDescription(i.Value);
                    if (!isValidKeyCombination.Item1)
                    {
                        currentErrors.Add(isValidKeyCombination.Item2);
                    }
                    // Each source has at most one validity error, because validation stops at the
                    // first failed rule.
                    return new ErrorDescription(i.Key, currentErrors);
                }
            ).Where(i => i.Errors.Count > 0).ToList();

            var combinedErrors = new List<ErrorDescription>();
            var duplicates = HotKeysHelper.FindDuplicates(uuidsToKeyCombinations);
            if (duplicates.Item1)
            {
                // Expands each duplicate group to one error per member that names the other
                // members. For example if A, B and C share a combination, A gets errors for B and
                // C.
                combinedErrors = duplicates.Item2.SelectMany(i =>
                {
                    return i.Uuids.Select(j =>
                        {
                            return new Tuple<string, List<string>>(j, i.Uuids.Where(k => k != j).ToList());
                        }
                    );
                }).Select(i =>
                {
                    return new ErrorDescription(i.Item1, i.Item2.Select(j => "Duplicate with key combination of " + j).ToList());
                }).ToList();
            }

            // Combine the list of errors based on source
            var combinedHotKeyErrors = hotKeyErrors.Union(combinedErrors).GroupBy(i => i.Source).Select(i =>
                {
                    return new ErrorDescription(i.Key, i.SelectMany(j => j.Errors).ToList());
                }
            ).ToList();

            return new HotKeysSettingsValidationResponse(combinedHotKeyErrors.Count == 0, combinedHotKeyErrors);
        }

        /// <summary>
        /// This method checks to find any duplicate key combinations in the TransmitterInvokes key combinations
        /// </summary>
        /// <param name="transmitterInvokes">TransmitterInvokes key combinations to search for duplicates</param>
        /// <returns>Tuple(bool, List[DuplicateElements])</returns>
        public static Tuple<bool, List<DuplicateElement>> FindDuplicates(IDictionary<string, KeyCombination> transmitterInvokes)
        {
            // Grouping uses KeyCombination equality. None and null are excluded, so several
            // unassigned hotkeys are not reported as duplicates.
            var duplicateElementsList = transmitterInvokes.GroupBy(ti => ti.Value)
                                            .Where(group => group.Count() > 1 && group.Key != KeyCombination.None && group.Key != null)
                                            .Select(group => new DuplicateElement(group.Key, group.Select(x => x.Key).ToList())).ToList();

            return new Tuple<bool, List<DuplicateElement>>(duplicateElementsList.Count > 0, duplicateElementsList);
        }

        /// <summary>
        /// This method checks to make sure that the key combination is valid
        /// -- Supports only one key combination, unlike keyboard which supports multiple keys being pressed simultaneously(2-Key rollover)
        /// -- Supports only one active key and upto two dead keys
        /// -- At least one dead key must be present to support this key combination
        /// </summary>
        /// <param name="keyCombination">Key combination structure containing a set of active and dead keys</param>
        /// <returns>Returns true if key combination is valid, else false</returns>
        public static bool IsValidKeyCombination(KeyCombination keyCombination)
        {
            return HotKeysHelper.IsValidKeyCombinationWithDescription(keyCombination).Item1;
        }

        /// <summary>
        /// This method checks to make sure that the key combination is valid
        /// -- Supports only one key combination, unlike keyboard which supports multiple keys being pressed simultaneously(2-Key rollover)
        /// -- Supports only one active key and upto two dead keys
        /// -- At least one dead key must be present to support this key combination
        /// </summary>
        /// <param name="keyCombination">Key combination structure containing a set of active and dead keys</param>
        /// <returns>Returns true if key combination is valid, else false</returns>
        public static Tuple<bool, string> IsValidKeyCombinationWithDescription(KeyCombination keyCombination)
        {
            string description = "Key combination null or None";

            //Keycombination named None is still a valid key combination because it represents not having an assigned key combination
            if (keyCombination == null || keyCombination == KeyCombination.None)
            {
                return new Tuple<bool, string>(true, description);
            }
                
            // Active keys in the reserved and error range cannot be used
            if(keyCombination.ActiveKey >= Key.None && keyCombination.ActiveKey <= Key.ErrorUndefined)
            {
                description = "Invalid active key used";
                return new Tuple<bool, string>(false, description);
            }

            int countDeadKeys = keyCombination.DeadKeys.Count();
            // Despite its name this flag is true for either shift key.
            bool hasLSHIFT = keyCombination.DeadKeys.Contains(Key.LeftShift) || keyCombination.DeadKeys.Contains(Key.RightShift);
            bool hasBothShiftKeys = keyCombination.DeadKeys.Contains(Key.LeftShift) && keyCombination.DeadKeys.Contains(Key.RightShift);
            bool hasCtrlKeys = keyCombination.DeadKeys.Contains(Key.LeftControl) || keyCombination.DeadKeys.Contains(Key.RightControl);
            bool hasMetaKeys = keyCombination.DeadKeys.Contains(Key.LeftMeta) || keyCombination.DeadKeys.Contains(Key.RightMeta);

            // ScrollLock is the only active key allowed with no dead keys.
            if (countDeadKeys == 0 && keyCombination.ActiveKey != Key.ScrollLock)
            {
                description = "No dead keys used";
                return new Tuple<bool, string>(false, description);
            }

            if (countDeadKeys > 2)
            {
                description = "More than 2 dead keys used";
                return new Tuple<bool, string>(false, description);
            }

            //added support for scroll lock as Active key combination for Keyboard HotKeys
            if ((keyCombination.ActiveKey == Key.ScrollLock) && hasCtrlKeys && !hasLSHIFT && !hasMetaKeys)
            {
                description = "Can't use Ctrl+ScrollLock or Ctrl+Meta+ScrollLock key combination";
                return new Tuple<bool, string>(false, description);
            }

            if (keyCombination.ActiveKey == Key.NOSYMBOL)
            {
                description = "Cannot use Ctrl+ScrollLock or Cancel key combination";
                return new Tuple<bool, string>(false, description);
            }

            // Only including full key combinations for now since we have to have atleast one Dead Key
            if (countDeadKeys == 1 && hasLSHIFT && keyCombination.ActiveKey != Key.ScrollLock)
            {
                description = "Cannot use only 'shift' dead key in a key combination except with ScrollLock as the active key";
                return new Tuple<bool, string>(false, description);
            }

            if (hasBothShiftKeys)
            {
                description = "Cannot use both 'shift' dead keys";
                return new Tuple<bool, string>(false, description);
            }

            if (KeyCombination.WindowsReserved.Contains(keyCombination))
            {
                description = "Key combination not supported";
                return new Tuple<bool, string>(false, description);
            }

            // RIGHTCTRL and RIGHTMETA count for the Ctrl and Meta checks above but are not in
            // AllowedDeadKeys, so they fail here.
            foreach (var item in keyCombination.DeadKeys)
            {
                if (!Array.Exists(HotKeysHelper.AllowedDeadKeys, k => k == item))
                {
                    description = "Invalid dead key used";
                    return new Tuple<bool, string>(false, description);
                }
            }

            return new Tuple<bool, string>(true, description);
        }
    }
}
