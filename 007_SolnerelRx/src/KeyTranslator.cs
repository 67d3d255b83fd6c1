/*
 * Converts in both directions between keyboard Key values and the text shown for keyboard
 * shortcuts, and builds the combined text of a whole KeyCombination. Three static dictionaries
 * hold the mappings: modifier keys to long and short names, shortcut text to Key, and Key to
 * shortcut text. The modifier names and the None and ScrollLock entries come from
 * StringHelper.LoadString. For that reason, the static constructor fills the dictionaries once and
 * subscribes to LanguageHelper.LanguageChanged so they are rebuilt whenever the language changes.
 * BuildString reads the modifier names through ToGenericString and the active key through ToOSD.
 */
using System;
using System.Collections.Generic;
using Solnerel.Types;
using System.Linq;

namespace Solnerel.Rx
{
    internal static class KeyTranslator
    {
        /// <summary>
        /// Chooses between the long and short modifier names in ToGenericString, and between the "
        /// + " and "+" separators in BuildString.
        /// </summary>
        public enum KeyLength
        {
            LongVersion,
            ShortVersion
        }

        /// <summary>
        /// Static field initializers run before this body, so the dictionaries already exist when
        /// LoadDictionaries first clears and replaces them.
        /// </summary>
        static KeyTranslator()
        {
            LoadDictionaries();
            LanguageHelper.LanguageChanged += LanguageHelper_LanguageChanged;
        }

        static void LoadDictionaries()
        {
            // The existing instance is emptied and then swapped for a new one built from the
            // strings of the current language. The collection initializer uses Add, which relies
            // on the eight enum keys being distinct.
            genericDeadKeys.Clear();
            genericDeadKeys = new Dictionary<Key, (string, string)>
            {
                { Key.LeftAlt, (StringHelper.LoadString("KeyboardShortcut_LeftAlt"), StringHelper.LoadString("KeyboardShortcut_LeftAlt_Short")) },
                { Key.RightAlt, (StringHelper.LoadString("KeyboardShortcut_RightAlt"), StringHelper.LoadString("KeyboardShortcut_RightAlt_Short")) },
                { Key.LeftControl, (StringHelper.LoadString("KeyboardShortcut_LeftControl"), StringHelper.LoadString("KeyboardShortcut_LeftControl_Short")) },
                { Key.LeftWindows, (StringHelper.LoadString("KeyboardShortcut_LeftWin"), StringHelper.LoadString("KeyboardShortcut_LeftWin_Short")) },
                { Key.RightControl, (StringHelper.LoadString("KeyboardShortcut_RightControl"), StringHelper.LoadString("KeyboardShortcut_RightControl_Short")) },
                { Key.LeftShift, (StringHelper.LoadString("KeyboardShortcut_LeftShift"), StringHelper.LoadString("KeyboardShortcut_LeftShift_Short")) },
                { Key.RightShift, (StringHelper.LoadString("KeyboardShortcut_RightShift"), StringHelper.LoadString("KeyboardShortcut_RightShift_Short")) },
                { Key.RightWindows, (StringHelper.LoadString("KeyboardShortcut_RightWin"), StringHelper.LoadString("KeyboardShortcut_RightWin_Short")) },
            };

            // Indexer initializers assign rather than add. If the localized None or ScrollLock
            // text equals one of the literal keys below, the later literal entry overwrites it
            // instead of throwing.
            ExtioSettingsFromString = new Dictionary<string, Key>
            {
                [StringHelper.LoadString("KeyboardShortcut_None")] = Key.NA,
                [StringHelper.LoadString("KeyboardShortcut_ScrollLock")] = Key.ScrollLock,
                ["A"] = Key.A,
                ["B"] = Key.B,
                ["C"] = Key.C,
                ["D"] = Key.D,
                ["E"] = Key.E,
                ["F"] = Key.F,
                ["G"] = Key.G,
                ["H"] = Key.H,
                ["I"] = Key.I,
                ["J"] = Key.J,
                ["K"] = Key.K,
                ["L"] = Key.L,
                ["M"] = Key.M,
                ["N"] = Key.N,
                ["O"] = Key.O,
                ["P"] = Key.P,
                ["Q"] = Key.Q,
                ["R"] = Key.R,
                ["S"] = Key.S,
                ["T"] = Key.T,
                ["U"] = Key.U,
                ["V"] = Key.V,
                ["W"] = Key.W,
                ["X"] = Key.X,
                ["Y"] = Key.Y,
                ["Z"] = Key.Z,
                ["1"] = Key.Number1,
                ["2"] = Key.Number2,
                ["3"] = Key.Number3,
                ["4"] = Key.Number4,
                ["5"] = Key.Number5,
                ["6"] = Key.Number6,
                ["7"] = Key.Number7,
                ["8"] = Key.Number8,
                ["9"] = Key.Number9,
                ["0"] = Key.Number0,
                ["F1"] = Key.F1,
                ["F2"] = Key.F2,
                ["F3"] = Key.F3,
                ["F4"] = Key.F4,
                ["F5"] = Key.F5,
                ["F6"] = Key.F6,
                ["F7"] = Key.F7,
                ["F8"] = Key.F8,
                ["F9"] = Key.F9,
                ["F10"] = Key.F10,
                ["F11"] = Key.F11,
                ["F12"] = Key.F12
            };

            // Reverse of the map above. Again, only the None and ScrollLock entries depend on the
            // language.
            StringFromExtioSettings = new Dictionary<Key, string>
            {
                [Key.NA] = StringHelper.LoadString("KeyboardShortcut_None"),
                [Key.ScrollLock] = StringHelper.LoadString("KeyboardShortcut_ScrollLock"),
                [Key.Number0] = "0",
                [Key.Number1] = "1",
                [Key.Number2] = "2",
                [Key.Number3] = "3",
                [Key.Number4] = "4",
                [Key.Number5] = "5",
                [Key.Number6] = "6",
                [Key.Number7] = "7",
                [Key.Number8] = "8",
                [Key.Number9] = "9",
                [Key.F1] = "F1",
                [Key.F2] = "F2",
                [Key.F3] = "F3",
                [Key.F4] = "F4",
                [Key.F5] = "F5",
                [Key.F6] = "F6",
                [Key.F7] = "F7",
                [Key.F8] = "F8",
                [Key.F9] = "F9",
                [Key.F10] = "F10",
                [Key.F11] = "F11",
                [Key.F12] = "F12",
                [Key.A] = "A",
                [Key.B] = "B",
                [Key.C] = "C",
                [Key.D] = "D",
                [Key.E] = "E",
                [Key.F] = "F",
                [Key.G] = "G",
                [Key.H] = "H",
                [Key.I] = "I",
                [Key.J] = "J",
                [Key.K] = "K",
                [Key.L] = "L",
                [Key.M] = "M",
                [Key.N] = "N",
                [Key.O] = "O",
                [Key.P] = "P",
                [Key.Q] = "Q",
                [Key.R] = "R",
                [Key.S] = "S",
                [Key.T] = "T",
                [Key.U] = "U",
                [Key.V] = "V",
                [Key.W] = "W",
                [Key.X] = "X",
                [Key.Y] = "Y",
                [Key.Z] = "Z"
            };
        }
        /// <summary>
        /// Rebuilding replaces the dictionaries. After that, None or ScrollLock text saved in the
        /// old language no longer maps back through ToSettings and yields Key.NA.
        /// </summary>
        static void LanguageHelper_LanguageChanged(object sender, EventArgs e)
        {
            LoadDictionaries();
        }

        static Dictionary<Key, (string LongVersion, string ShortVersion)> genericDeadKeys = new Dictionary<Key, (string, string)>();

        /// <summary>
        /// Public and settable, so outside code can replace the Key-to-text map used by ToOSD and
        /// BuildString. Any such replacement lasts only until the next language change rebuilds it.
        /// </summary>
        public static Dictionary<Key, string> StringFromExtioSettings { set; get; } = new Dictionary<Key, string>();

        static Dictionary<string, Key> ExtioSettingsFromString { set; get; } = new Dictionary<string, Key>();

        /// <summary>
        /// Any text not in the map returns Key.NA. This includes a lowercase letter, because the
        /// dictionary uses the default case-sensitive string comparer. A null argument makes
        /// TryGetValue throw ArgumentNullException.
        /// </summary>
        public static Key ToSettings(string key)
        {
            if (ExtioSettingsFromString.TryGetValue(key, out var value))
                return value;
            else
                return Key.NA;
        }

        /// <summary>
        /// Keys with no entry, such as the modifier keys, fall back to the localized None text.
        /// </summary>
        public static string ToOSD(Key key)
        {
            if (StringFromExtioSettings.TryGetValue(key, out var value))
                return value;
            else
                return StringHelper.LoadString("KeyboardShortcut_None");
        }

        /// <summary>
        /// Example: dead keys LeftControl and LeftShift with active key F5 give the two modifier
        /// names followed by "F5". These are joined as "name + name + F5" in the long version and
        /// "name+name+F5" in the short one. If the active key has no text, the string ends with the
        /// None text.
        /// </summary>
        public static string BuildString(KeyCombination keyCombination, KeyLength keyLength)
        {
            if (keyCombination == null)
                return StringHelper.LoadString("KeyboardShortcut_None");

            var list = new List<string>(ToGenericString(keyCombination.DeadKeys, keyLength)) { ToOSD(keyCombination.ActiveKey) };
            return string.Join(keyLength == KeyLength.LongVersion ? " + " : "+", list);
        }

        /// <summary>
        /// Keys missing from genericDeadKeys are skipped silently. Collecting into a HashSet means
        /// two keys with identical localized text appear only once.
        /// </summary>
        static IEnumerable<string> ToGenericString(IEnumerable<Key> keys, KeyLength keyLength)
        {
            var stringKeys = new HashSet<string>();

            foreach (var key in keys)
            {
                if (genericDeadKeys.TryGetValue(key, out var displayedKeys))
                {
                    var keyValue = keyLength == KeyLength.LongVersion ? displayedKeys.LongVersion : displayedKeys.ShortVersion;
                    stringKeys.Add(keyValue);
                }
            }

            return stringKeys;
        }
    }
}
