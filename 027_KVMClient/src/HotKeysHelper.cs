/*
 * Validates hot-key settings. AreHotKeysSettingsValid gathers every configured combination into
 * one map keyed by a source name: the transmitter entries, one USB-focus entry per display output,
 * and the two OSD invokes. It checks each combination on its own with
 * IsValidKeyCombinationWithDescription and checks the map as a whole with FindDuplicates. Both
 * kinds of error are merged per source into ErrorDescription entries, and the settings are valid
 * only when no entry remains. A null or None combination passes every check and is never reported
 * as a duplicate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Solnerel.Types;

namespace KVMClient
{
    public static class HotKeysHelper
    {
        /// <summary>
        /// Only these modifier keys may appear as dead keys; any other dead key fails the last
        /// check of the validation.
        /// </summary>
        private static readonly Key[] AllowedDeadKeys =
        {
            Key.LeftShift,
            Key.RightShift,
            Key.LeftControl,
            Key.RightControl,
            Key.LeftAlt,
            Key.RightAlt,
            Key.LeftMeta,
            Key.RightMeta
        };

        public static HotKeysSettingsValidationResponse AreHotKeysSettingsValid(HotKeysSettings hotKeysSettings)
        {
            // Copies the transmitter map so the additions below leave the settings unchanged. Add
            // throws ArgumentException if a display-output name or an OSD name equals a key
            // already in the map.
            Dictionary<String, KeyCombination> transmitterInvokesByUuid
                = new Dictionary<String, KeyCombination>(hotKeysSettings.TransmitterInvokesByUuid);

            foreach (KeyValuePair<RxDisplayOutputId, KeyCombination> usbFocusHotkey in hotKeysSettings.UsbFocusHotkeyPerDisplayOutput)
            {
                transmitterInvokesByUuid.Add(usbFocusHotkey.Key.ToString(), usbFocusHotkey.Value);
            }

            transmitterInvokesByUuid.Add(nameof(hotKeysSettings.OSDInvoke), hotKeysSettings.OSDInvoke);
            transmitterInvokesByUuid.Add(nameof(hotKeysSettings.OSDQuickInvoke), hotKeysSettings.OSDQuickInvoke);

            // Each combination yields at most one message, for the first rule it breaks. Sources
            // without an error are filtered out.
            List<ErrorDescription> keyCombinationErrorsList = transmitterInvokesByUuid.Select(i =>
            {
                List<String> keyCombinationErrors = new List<String>();
                Tuple<Boolean, String> validationResult = IsValidKeyCombinationWithDescription(i.Value);

                if (!validationResult.Item1)
                {
                    keyCombinationErrors.Add(validationResult.Item2);
                }

                return new ErrorDescription(i.Key, keyCombinationErrors);
            }).Where(i => i.Errors.Count > 0).ToList();

            List<ErrorDescription> duplicateErrorsList = new List<ErrorDescription>();
            Tuple<Boolean, List<DuplicateElement>> duplicatesInfo = FindDuplicates(transmitterInvokesByUuid);

            if (duplicatesInfo.Item1)
            {
                // Every member of a duplicate group gets one message per other member. If A, B and
                // C share a combination, A gets messages naming B and C, B gets messages naming A
                // and C, and C gets messages naming A and B.
                duplicateErrorsList = duplicatesInfo.Item2
                    .SelectMany(i => i.Uuids
                    .Select(j => new
                    {
                        Source = j,
                        Errors = i.Uuids.Where(k => k != j).ToList()
                    }))
                    .Select(i => new ErrorDescription(i.Source, i.Errors
                    .Select(j => $"Duplicate with key combination of {j}").ToList()))
                    .ToList();
            }

            // Union removes nothing here because ErrorDescription compares by reference. Grouping
            // by Source merges a source's rule error and its duplicate errors into one entry.
            List<ErrorDescription> allErrorDescriptions
                = keyCombinationErrorsList.Union(duplicateErrorsList)
                    .GroupBy(i => i.Source)
                    .Select(i => new ErrorDescription(i.Key, i.SelectMany(j => j.Errors).ToList()))
                    .ToList();

            return new HotKeysSettingsValidationResponse(allErrorDescriptions.Count == 0, allErrorDescriptions);
        }

        public static Tuple<Boolean, List<DuplicateElement>> FindDuplicates(IDictionary<String, KeyCombination> transmitterInvokes)
        {
            // Groups sources by KeyCombination equality and drops groups of one, as well as the
            // None and null groups.
            List<DuplicateElement> duplicates = transmitterInvokes
                .GroupBy(ti => ti.Value)
                .Where(group => group.Count() > 1 && group.Key != KeyCombination.None && group.Key != null)
                .Select(group => new DuplicateElement(group.Key, group.Select(x => x.Key).ToList()))
                .ToList();

            return new Tuple<Boolean, List<DuplicateElement>>(duplicates.Count != 0, duplicates);
        }

        public static Boolean IsValidKeyCombination(KeyCombination keyCombination)
        {
            return IsValidKeyCombinationWithDescription(keyCombination).Item1;
        }

        /// <summary>
        /// The rules are checked in order, and the first failure is returned with its message; a
        /// combination that passes all of them gives true. ScrollLock is the only active key
        /// allowed with no dead keys or with Shift alone. Ctrl+A passes, Shift+A fails, and
        /// LeftShift+RightShift+ScrollLock fails the two-shift rule.
        /// </summary>
        public static Tuple<Boolean, String> IsValidKeyCombinationWithDescription(KeyCombination keyCombination)
        {
            String isValidDescription = "Key combination null or None";

            if (ReferenceEquals(keyCombination, null) || keyCombination == KeyCombination.None)
            {
                return new Tuple<bool, String>(true, isValidDescription);
            }

            // Rejects any active key whose value lies from Key.None through Key.ErrorUndefined,
            // inclusive.
            if (keyCombination.ActiveKey <= Key.ErrorUndefined 
                && keyCombination.ActiveKey >= Key.None)
            {
                isValidDescription = "Invalid active key used";
                return new Tuple<bool, String>(false, isValidDescription);
            }

            Int32 deadKeyCount = keyCombination.DeadKeys.Count();
            Boolean containingShift = keyCombination.DeadKeys.Contains(Key.LeftShift)
                                      || keyCombination.DeadKeys.Contains(Key.RightShift);
            Boolean containingOnlyRightShift = keyCombination.DeadKeys.Contains(Key.LeftShift)
                && keyCombination.DeadKeys.Contains(Key.RightShift);
            Boolean containingCtrl = keyCombination.DeadKeys.Contains(Key.LeftControl)
                                     || keyCombination.DeadKeys.Contains(Key.RightControl);
            // containingMeta is set by the Alt keys, not by the Meta keys.
            Boolean containingMeta = keyCombination.DeadKeys.Contains(Key.LeftAlt)
                                     || keyCombination.DeadKeys.Contains(Key.RightAlt);
            if (deadKeyCount == 0 && keyCombination.ActiveKey != Key.ScrollLock)
            {
                isValidDescription = "No dead keys used";
                return new Tuple<bool, String>(false, isValidDescription);
            }
            if (deadKeyCount > 2)
            {
                isValidDescription = "More than 2 dead keys used";
                return new Tuple<bool, String>(false, isValidDescription);
            }
            // Ctrl+ScrollLock alone fails here, while Ctrl+Shift+ScrollLock and
            // Ctrl+Alt+ScrollLock pass this rule.
            if (keyCombination.ActiveKey == Key.ScrollLock && (containingCtrl && !containingShift && !containingMeta))
            {
                isValidDescription = "Can't use Ctrl+ScrollLock or Ctrl+Meta+ScrollLock key combination";
                return new Tuple<bool, String>(false, isValidDescription);
            }
            if (keyCombination.ActiveKey == Key.Cancel)
            {
                isValidDescription = "Cannot use Ctrl+ScrollLock or Cancel key combination";
                return new Tuple<bool, String>(false, isValidDescription);
            }
            if (deadKeyCount == 1 && containingShift && keyCombination.ActiveKey != Key.ScrollLock)
            {
                isValidDescription = "Cannot use only 'shift' dead key in a key combination except with ScrollLock as the active key";
                return new Tuple<bool, String>(false, isValidDescription);
            }
            // True when LeftShift and RightShift are both present.
            if (containingOnlyRightShift)
            {
                isValidDescription = "Cannot use both 'shift' dead keys";
                return new Tuple<bool, String>(false, isValidDescription);
            }

            foreach (Key key in keyCombination.DeadKeys)
            {
                if (!Array.Exists(AllowedDeadKeys, k => k == key))
                {
                    isValidDescription = "Invalid dead key used";
                    return new Tuple<bool, String>(false, isValidDescription);
                }
            }

            return new Tuple<bool, String>(true, isValidDescription);
        }

        public class DuplicateElement
        {
            public DuplicateElement(KeyCombination keyCombination, IList<String> uuids)
            {
                KeyCombination = keyCombination;
                // Copies the list, so later changes to the caller's list do not show here.
                Uuids = uuids.ToList();
            }

            public KeyCombination KeyCombination { get; private set; }
            public List<String> Uuids { get; private set; }
        }

        public class ErrorDescription
        {
            private List<String> errors;

            public ErrorDescription(String source, IList<String> errors)
            {
                // A blank or whitespace source is stored as an empty string, and a null error list
                // becomes empty.
                Source = String.IsNullOrWhiteSpace(source) ? String.Empty : source;
                this.errors = errors?.ToList() ?? new List<String>();
            }

            public String Source { get; }
            /// <summary>
            /// Each read wraps the private list in a new read-only view, so callers cannot change
            /// the stored errors.
            /// </summary>
            public ReadOnlyCollection<String> Errors => new ReadOnlyCollection<String>(errors);
        }

        public class HotKeysSettingsValidationResponse
        {
            private List<ErrorDescription> errorDescriptions;

            public HotKeysSettingsValidationResponse(Boolean isValid, IList<ErrorDescription> errorDescriptions)
            {
                IsValid = isValid;
                // A null list becomes empty. IsValid is taken as given, not derived from the list.
                this.errorDescriptions = errorDescriptions?.ToList() ?? new List<ErrorDescription>();
            }

            public Boolean IsValid { get; }
            public ReadOnlyCollection<ErrorDescription> ErrorDescriptions => new ReadOnlyCollection<ErrorDescription>(errorDescriptions);
        }
    }
}
