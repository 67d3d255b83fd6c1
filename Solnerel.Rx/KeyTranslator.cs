/*
 * Translates keyboard keys to and from the text used for shortcut settings and on-screen display,
 * and builds a full shortcut label from a key combination. Three static dictionaries hold the
 * mappings, with localized entries taken from StringHelper. All three are rebuilt from scratch
 * whenever LanguageHelper reports a language change. BuildString combines modifier names from the
 * dead-key table with the active key's text from StringFromExtioSettings.
 */
using System;
using Solnerel.Types;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Solnerel.Rx
{
    internal static class KeyTranslator
    {
        /// <summary>
        /// Selects which of the two modifier names BuildString uses, and whether parts are joined
        /// with " + " or "+".
        /// </summary>
        public enum KeyLength
        {
            LongVersion = 0,
            ShortVersion = 1
        }

        /// <summary>
        /// Maps a key to its display text; keys not listed here show the localized None text
        /// through ToOSD.
        /// </summary>
        public static Dictionary<Key, string> StringFromExtioSettings { get; set; } = new Dictionary<Key, string>();
        /// <summary>
        /// Maps display text to a key using the default case-sensitive string comparer, so "a" is
        /// not found and ToSettings returns Key.None for it.
        /// </summary>
        private static Dictionary<string, Key> ExtioSettingsFromString { get; set; } = new Dictionary<string, Key>();
        /// <summary>
        /// Only the modifier keys listed in LoadDictionaries have an entry; any other dead key is
        /// left out of built labels.
        /// </summary>
        private static Dictionary<Key, (string LongString, string ShortString)> genericDeadKeys = new Dictionary<Key, (string LongString, string ShortString)>();

        /// <summary>
        /// Loading runs once before first use, and the subscription keeps the tables in step with
        /// later language changes.
        /// </summary>
        static KeyTranslator()
        {
            LoadDictionaries();
            LanguageHelper.LanguageChanged += LanguageHelper_LanguageChanged;
        }

        /// <summary>
        /// Unknown text falls back to Key.None instead of throwing.
        /// </summary>
        public static Key ToSettings(string key)
        {
            if (!ExtioSettingsFromString.TryGetValue(key, out Key settingsKey))
            {
                settingsKey = Key.None;
            }

            return settingsKey;
        }

        /// <summary>
        /// Keys missing from StringFromExtioSettings, such as the modifiers, show the localized
        /// None text.
        /// </summary>
        public static string ToOSD(Key key)
        {
            if (!StringFromExtioSettings.TryGetValue(key, out string OSDString))
            {
                OSDString = StringHelper.LoadString("KeyboardShortcut_None");
            }

            return OSDString;
        }

        /// <summary>
        /// For example, dead keys {LeftControl, LeftAlt} with active key F1 in the long form give
        /// the two long modifier names joined by " + ", then " + F1". The short form uses the short
        /// names and "+". With no dead keys the result is just "F1".
        /// </summary>
        public static string BuildString(KeyCombination keyCombination, KeyLength keyLength)
        {
            // A null combination yields the localized None text rather than throwing.
            if (keyCombination == null)
            {
                return StringHelper.LoadString("KeyboardShortcut_None");
            }

            var shortCutString = new StringBuilder();
            var count = 0;

            var joiner = keyLength == KeyLength.LongVersion ? " + " : "+";
            var result = ToGenericString(keyCombination.DeadKeys, keyLength);
            foreach (var deadKey in result)
            {
                // The joiner goes only between names, and count ends as the number of names
                // written.
                if (count++ > 0)
                {
                    shortCutString.Append(joiner);
                }

                shortCutString.Append(deadKey);
            }

            // One more joiner separates the last modifier from the active key, but only when at
            // least one modifier was written.
            if (count > 0)
            {
                shortCutString.Append(joiner);
            }

            shortCutString.Append(ToOSD(keyCombination.ActiveKey));

            return shortCutString.ToString();
        }

        /// <summary>
        /// Each table is replaced by a new dictionary, so anyone holding an old reference keeps the
        /// previous language's text.
        /// </summary>
        private static void LoadDictionaries()
        {
            genericDeadKeys.Clear();
            genericDeadKeys = new Dictionary<Key, (string LongString, string ShortString)>
            {
                { Key.LeftAlt,      (StringHelper.LoadString("KeyboardShortcut_LeftAlt"),       StringHelper.LoadString("KeyboardShortcut_LeftAlt_Short")) },
                { Key.RightAlt,     (StringHelper.LoadString("KeyboardShortcut_RightAlt"),      StringHelper.LoadString("KeyboardShortcut_RightAlt_Short")) },
                { Key.LeftControl,  (StringHelper.LoadString("KeyboardShortcut_LeftControl"),   StringHelper.LoadString("KeyboardShortcut_LeftControl_Short")) },
                { Key.LeftMeta,     (StringHelper.LoadString("KeyboardShortcut_LeftWin"),       StringHelper.LoadString("KeyboardShortcut_LeftWin_Short")) },
                { Key.RightControl, (StringHelper.LoadString("KeyboardShortcut_RightControl"),  StringHelper.LoadString("KeyboardShortcut_RightControl_Short")) },
                { Key.LeftShift,    (StringHelper.LoadString("KeyboardShortcut_LeftShift"),     StringHelper.LoadString("KeyboardShortcut_LeftShift_Short")) },
                { Key.RightShift,   (StringHelper.LoadString("KeyboardShortcut_RightShift"),    StringHelper.LoadString("KeyboardShortcut_RightShift_Short")) },
                { Key.RightMeta,    (StringHelper.LoadString("KeyboardShortcut_RightWin"),      StringHelper.LoadString("KeyboardShortcut_RightWin_Short")) },
            };

            // The localized None and ScrollLock texts are keys here. Because the initializer uses
            // Add, a localized text equal to another key would throw while loading.
            ExtioSettingsFromString = new Dictionary<string, Key>
            {
                { StringHelper.LoadString("KeyboardShortcut_None"), Key.None },
                { StringHelper.LoadString("KeyboardShortcut_ScrollLock"), Key.ScrollLock },
                { "A", Key.A }, { "B", Key.B }, { "C", Key.C}, { "D", Key.D },
                { "E", Key.E }, { "F", Key.F }, { "G", Key.G}, { "H", Key.H },
                { "I", Key.I }, { "J", Key.J }, { "K", Key.K}, { "L", Key.L },
                { "M", Key.M }, { "N", Key.N }, { "O", Key.O}, { "P", Key.P },
                { "Q", Key.Q }, { "R", Key.R }, { "S", Key.S}, { "T", Key.T },
                { "U", Key.U }, { "V", Key.V }, { "W", Key.W}, { "X", Key.X },
                { "Y", Key.Y }, { "Z", Key.Z },
                { "1", Key.One }, { "2",  Key.Two }, { "3", Key.Three}, { "4", Key.Four },
                { "5", Key.Five}, { "6",  Key.Six }, { "7", Key.Seven}, { "8", Key.Eight },
                { "9", Key.Nine}, { "0", Key.Zero },
                { "F1", Key.F1},  { "F2",  Key.F2 }, { "F3", Key.F3},   { "F4", Key.F4 },
                { "F5", Key.F5},  { "F6",  Key.F6 }, { "F7", Key.F7},   { "F8", Key.F8 },
                { "F9", Key.F9},  { "F10", Key.F10}, { "F11",Key.F11 }, { "F12",Key.F12 },

            };

            // Mirrors the table above, so ToSettings(ToOSD(k)) returns k for every key listed.
            StringFromExtioSettings = new Dictionary<Key, string>
            {
                { Key.None, StringHelper.LoadString("KeyboardShortcut_None") },
                { Key.ScrollLock, StringHelper.LoadString("KeyboardShortcut_ScrollLock") },

                { Key.Zero, "0" }, { Key.One, "1" }, { Key.Two, "2" }, { Key.Three, "3" },
                { Key.Four, "4" }, { Key.Five, "5" }, { Key.Six, "6" }, { Key.Seven, "7" },
                { Key.Eight, "8" }, { Key.Nine, "9" },

                { Key.F1, "F1"},  { Key.F2,  "F2" }, { Key.F3, "F3"},   { Key.F4, "F4" },
                { Key.F5, "F5"},  { Key.F6,  "F6" }, { Key.F7, "F7"},   { Key.F8, "F8" },
                { Key.F9, "F9"},  { Key.F10, "F10"}, { Key.F11,"F11" }, { Key.F12,"F12" },

                { Key.A, "A" }, { Key.B, "B" }, { Key.C, "C"}, { Key.D, "D" },
                { Key.E, "E" }, { Key.F, "F" }, { Key.G, "G"}, { Key.H, "H" },
                { Key.I, "I" }, { Key.J, "J" }, { Key.K, "K"}, { Key.L, "L" },
                { Key.M, "M" }, { Key.N, "N" }, { Key.O, "O"}, { Key.P, "P" },
                { Key.Q, "Q" }, { Key.R, "R" }, { Key.S, "S"}, { Key.T, "T" },
                { Key.U, "U" }, { Key.V, "V" }, { Key.W, "W"}, { Key.X, "X" },
                { Key.Y, "Y" }, { Key.Z, "Z" },
            };
        }

        /// <summary>
        /// Rebuilds all tables so that later lookups and labels use the new language.
        /// </summary>
        private static void LanguageHelper_LanguageChanged(object sender, EventArgs e) => LoadDictionaries();

        /// <summary>
        /// Keys without a dead-key entry are skipped, so a combination whose modifiers are all
        /// unknown yields no names.
        /// </summary>
        private static IEnumerable<string> ToGenericString(IEnumerable<Key> keys, KeyLength keyLength)
        {
            // A set, so two keys whose loaded names are equal produce that name once.
            var result = new HashSet<string>();

            foreach (var key in keys)
            {
                if (genericDeadKeys.TryGetValue(key, out (string LongString, string ShortString) deadKeysName))
                {
                    var name = keyLength == KeyLength.LongVersion ? deadKeysName.LongString : deadKeysName.ShortString;
                    result.Add(name);
                }
            }

            return result;
        }
    }
}
