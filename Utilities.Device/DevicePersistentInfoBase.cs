/*
 * Loads key/value settings from up to four files through a reader that derived classes supply, and
 * merges them into one lookup table. A derived class must call Initialize before any lookup,
 * because CombinedPersistentInfo stays null until then. The first two sources each fall back to a
 * second path only when the first read returns null. Missing sources are skipped, and on a
 * duplicate key the later source wins.
 */
using System.Collections.Generic;

namespace Utilities.Device
{
    /// <summary>
    /// Provides derived classes with the base implementation of updated info1.gg/info2.gg devices
    /// </summary>
    public abstract class DevicePersistentInfoBase
    {
        public DevicePersistentInfoBase()
        {}

        protected static readonly string Info1 = "/etc/device/info1.gg";
        protected static readonly string Info1Alt = "/rw/firmware/info1.gg";

        protected static readonly string Info2 = "/etc/device/info2.gg";
        protected static readonly string Info2Alt = "/rw/firmware/info2.gg";

        protected static readonly string Info3 = "/rw/firmware/info3.gg";
        protected static readonly string Info4 = "/rw/firmware/info4.gg";

        public Dictionary<string, string> CombinedPersistentInfo { get; private set; }
        protected Dictionary<string, string> PersistentInfo1 { get; private set; }
        protected Dictionary<string, string> PersistentInfo2 { get; private set; }
        protected Dictionary<string, string> PersistentInfo3 { get; private set; }
        protected Dictionary<string, string> PersistentInfo4 { get; private set; }

        public string GetDictionaryValueOrDefault(Dictionary<string, string> dict, string key, string defaultValue = null)
        {
            // The key is upper-cased before lookup, so a match needs the stored key to be upper
            // case too; "serial" finds "SERIAL" but not "Serial".
            if (dict.TryGetValue(key.ToUpperInvariant(), out string value))
            {
                return value;
            }

            return defaultValue;
        }

        public string GetValueFromCombinedPersistentInfo(string key, string defaultValue = null)
        {
            return GetDictionaryValueOrDefault(CombinedPersistentInfo, key, defaultValue);
        }

        /// <summary>
        /// Returning null marks a file as unavailable. For the first two sources this triggers the
        /// fallback path, and any source still null is left out of the merge.
        /// </summary>
        protected abstract Dictionary<string, string> GetPersistentInfoFromFile(string filePath);

        protected void Initialize()
        {
            PersistentInfo1 = GetPersistentInfoFromFile(Info1) ?? GetPersistentInfoFromFile(Info1Alt);
            PersistentInfo2 = GetPersistentInfoFromFile(Info2) ?? GetPersistentInfoFromFile(Info2Alt);
            PersistentInfo3 = GetPersistentInfoFromFile(Info3);
            PersistentInfo4 = GetPersistentInfoFromFile(Info4);

            List<Dictionary<string, string>> dictionaries = new List<Dictionary<string, string>>();
            if (PersistentInfo1 != null) dictionaries.Add(PersistentInfo1);
            if (PersistentInfo2 != null) dictionaries.Add(PersistentInfo2);
            if (PersistentInfo3 != null) dictionaries.Add(PersistentInfo3);
            if (PersistentInfo4 != null) dictionaries.Add(PersistentInfo4);

            CombinedPersistentInfo = MergeDictionaries(dictionaries);
        }

        private Dictionary<string, string> MergeDictionaries(List<Dictionary<string, string>> list)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(40);
            foreach (Dictionary<string, string> item in list)
            {
                foreach (string itemKey in item.Keys)
                {
                    // Sources are copied in list order and the indexer overwrites, so a key
                    // present in both PersistentInfo1 and PersistentInfo4 keeps the
                    // PersistentInfo4 value.
                    dict[itemKey] = item[itemKey];
                }
            }

            return dict;
        }
    }
}
