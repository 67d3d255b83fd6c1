/*
 * Loads localized resource strings, fills in device-info placeholders, and provides helpers that
 * scan Gtk tree models. The key-based LoadString reads text from ResxManager, turns escaped line
 * breaks into real ones, and replaces %Token% markers with values from the shared
 * DevicePersistentInfo instance. The enum overload builds its key from the enum and goes through
 * that same path. The tree-model extensions walk the top-level rows with GetIterFirst and
 * IterNext, matching column 0 against a string or StreamId, or reading a ListStoreItemInfo from
 * column 1. Some of them first unwrap a TreeModelFilter to reach its child model.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using Utilities.Device;

namespace Solnerel.Rx
{
    public static class StringHelper
    {
        private static readonly string ModelNameToken = "%ModelName%";
        private static readonly string ManufacturerNameToken = "%ManufacturerName%";
        private static readonly string ModelDescriptionToken = "%ModelDescription%";
        private static readonly string ManufacturerUrlToken = "%ManufacturerUrl%";
        private static readonly string ModelUrlToken = "%ModelUrl%";
        private static readonly string TransmitterNameToken = "%TransmitterName%";
        private static readonly string ReceiverNameToken = "%ReceiverName%";

        /// <summary>
        /// The values are read on every LoadString call, so a substitution reflects the device info
        /// current at that moment.
        /// </summary>
        public static readonly DevicePersistentInfo PersistentInfo = DevicePersistentInfo.Instance;

        public static string LoadString(string key)
        {
            // A null or whitespace key is returned as it is, with no resource lookup.
            if (string.IsNullOrWhiteSpace(key))
            {
                return key;
            }
            string str = ResxManager.LoadString(key);

            //for multi-line messages
            if (str != null)
            {
                // Resource text stores a line break as the two characters backslash and n, so
                // "A\nB" in the file becomes two display lines.
                str = str.Replace("\\n", "\n");
            }

            if (!string.IsNullOrWhiteSpace(str))
            {
                // A token is replaced only when the matching device value is non-blank; otherwise
                // the %Token% text stays in the result. Each later check also scans text already
                // substituted, so a model name containing %ManufacturerName% would have that token
                // replaced too.
                if (str.Contains(ModelNameToken) && !string.IsNullOrWhiteSpace(PersistentInfo.ModelName))
                {
                    str = str.Replace(ModelNameToken, PersistentInfo.ModelName);
                }
                if (str.Contains(ManufacturerNameToken) && !string.IsNullOrWhiteSpace(PersistentInfo.Manufacturer))
                {
                    str = str.Replace(ManufacturerNameToken, PersistentInfo.Manufacturer);
                }
                if (str.Contains(ModelDescriptionToken) && !string.IsNullOrWhiteSpace(PersistentInfo.ModelDescription))
                {
                    str = str.Replace(ModelDescriptionToken, PersistentInfo.ModelDescription);
                }
                if (str.Contains(ManufacturerUrlToken) && !string.IsNullOrWhiteSpace(PersistentInfo.ManufacturerUrl))
                {
                    str = str.Replace(ManufacturerUrlToken, PersistentInfo.ManufacturerUrl);
                }
                if (str.Contains(ModelUrlToken) && !string.IsNullOrWhiteSpace(PersistentInfo.ModelUrl))
                {
                    str = str.Replace(ModelUrlToken, PersistentInfo.ModelUrl);
                }
                if (str.Contains(ReceiverNameToken) && !string.IsNullOrWhiteSpace(PersistentInfo.ReceiverName))
                {
                    str = str.Replace(ReceiverNameToken, PersistentInfo.ReceiverName);
                }
                if (str.Contains(TransmitterNameToken) && !string.IsNullOrWhiteSpace(PersistentInfo.TransmitterName))
                {
                    str = str.Replace(TransmitterNameToken, PersistentInfo.TransmitterName);
                }
            }

            // Null when ResxManager returned null for the key.
            return str;
        }

        /// <summary>
        /// The locale overload does no newline conversion and no token substitution; a null
        /// localeName yields an empty string rather than null.
        /// </summary>
        public static string LoadString(string key, string localeName)
        {
            //this method is not meant to change any text that may have tokens for display (translation), so no tokens are replaced, no string mangling
            string str = string.Empty;
            if(localeName != null)
            {
                str = ResxManager.LoadString(key, localeName);
            }
            return str;
        }

        /// <summary>
        /// Returns the _Explanation_ string if <paramref name="getExplanation"/> is true.
        /// Returns the enumValue name if string doesn't exist in the resource file.
        /// </summary>
        /// <param name="enumValue">The enum value.</param>
        /// <param name="getExplanation"> </param>
        /// <returns>localized string</returns>
        public static string LoadString(Enum enumValue, bool getExplanation = false)
        {
            // For a hypothetical enum Mode with value Auto the key is "Mode_Auto", or
            // "Mode_Auto_Explanation" when getExplanation is true.
            var resourceKey = $"{enumValue.GetType().Name}_{enumValue.ToString()}";
            if (getExplanation) { resourceKey += "_Explanation"; }
            // This goes through the key overload, so tokens and line breaks are handled as for any
            // other key.
            string s = LoadString(resourceKey);
            // Only a null result falls back to the key itself; an empty string found in the
            // resources is returned as is.
            if (s != null) { return s; }
            return resourceKey;

        }

        public static string InsertCharAtInterval(string source, char insert, int interval)
        {
            return InsertStringAtInterval(source, insert.ToString(), interval);
        }

        public static string InsertStringAtInterval(string source, string insert, int interval)
        {
            // Returns null unless source and insert are both non-blank, insert is no longer than
            // source, and interval is between 1 and source.Length - 1. Together these guarantee
            // that at least one insertion happens.
            if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(insert) ||
                insert.Length > source.Length || interval < 1 || interval > source.Length - 1)
            {
                // If it does not need to instert null or espace;
                return null;
            }
            else
            {
                StringBuilder resultBuilder = new StringBuilder();
                for (int index = 0; index < source.Length; index++)
                {
                    resultBuilder.Append(source[index]);
                    // i counts the characters copied so far; for "ABCDEF" with "-" every 2 the
                    // inserts fall after i = 2 and 4, giving "AB-CD-EF".
                    int i = index + 1;
                    // Skipping the insert when i equals the length keeps the result from ending
                    // with the inserted text.
                    if (i != source.Length && i % interval == 0)
                    {
                        resultBuilder.Append(insert);
                    }
                }
                return resultBuilder.ToString();
            }
        }
    }

    internal static class TreeModelExtensions
    {
        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Compares columns by reference in display order and returns the zero-based position, or
        /// -1 when the column is not in this view.
        /// </summary>
        internal static int GetColumnIndex(this Gtk.TreeView treeView, Gtk.TreeViewColumn treeViewColumn) 
        {
            var index = -1;
            foreach (Gtk.TreeViewColumn col in treeView.Columns.ToList())
            {
                index++;
                if (col == treeViewColumn)
                {
                    return index;
                }
            }
            return -1; //return -1 if the column isn't found
        }

        /// <summary>
        /// Finds the first top-level row whose column 0 holds a string equal to uuid. treeIter is
        /// only meaningful when the method returns true; a null model gives false with a default
        /// iter.
        /// </summary>
        internal static bool TryGetIter(this Gtk.ITreeModel model, string uuid, out Gtk.TreeIter treeIter)
        {
            treeIter = new Gtk.TreeIter();
            if (model == null)
            {
                return false;
            }

            bool found = false;
            var next = model.GetIterFirst(out treeIter);
            while (next)
            {
                found = (model.GetValue(treeIter, 0) is string str && str == uuid);
                // Advancing stops once a match is found, so treeIter is left on the matching row.
                next = !found && model.IterNext(ref treeIter);
            }
            return found;
        }

        /// <summary>
        /// Unlike the string overload there is no null check on model. A row matches when column 0
        /// holds a StreamId and == with streamIdToFind is true.
        /// </summary>
        internal static bool TryGetIter(this Gtk.ITreeModel model, Solnerel.Types.StreamId streamIdToFind, out Gtk.TreeIter treeIter)
        {
            bool next = model.GetIterFirst(out treeIter);
            bool found = false;

            while (next)
            {
                var modelId = model.GetValue(treeIter, 0) as Solnerel.Types.StreamId;
                found = (modelId != null && streamIdToFind == modelId);
                next = !found && model.IterNext(ref treeIter);
            }

            return found;
        }

        /// <summary>
        /// Collects every matching row, not just the first, comparing id to the Uuid of the
        /// StreamId in column 0. When nothing matches, treeIters is an empty array and the method
        /// returns false.
        /// </summary>
        internal static bool TryGetIters(this Gtk.ITreeModel model, string id, out Gtk.TreeIter[] treeIters)
        {
            var iterList = new System.Collections.Generic.List<Gtk.TreeIter>();
            var next = model.GetIterFirst(out var treeIter);
            while (next)
            {
                if (model.GetValue(treeIter, 0) is Solnerel.Types.StreamId modelId && id == modelId.Uuid)
                {
                    iterList.Add(treeIter);
                }
                next = model.IterNext(ref treeIter);
            }
            treeIters = iterList.ToArray();
            return iterList.Any();
        }

        internal static int ItersCount(this Gtk.ITreeModel model)
        {
            if (model == null)
            {
                return 0;
            }

            // With no parent iter this counts only top-level rows.
            return model.IterNChildren();
        }

        /// <summary>
        /// Counts rows whose column 1 holds a ListStoreItemInfo with IsAggregation false. Rows
        /// without such an item are counted neither here nor in AggregationItersCount, so the two
        /// totals can sum to less than ItersCount.
        /// </summary>
        internal static int TxItersCount(this Gtk.ITreeModel model)
        {
            if (model == null)
            {
                return 0;
            }

            int txCount = 0;
            var next = model.GetIterFirst(out var treeIter);
            while (next)
            {
                var item = model.GetValue(treeIter, 1) as ListStoreItemInfo;
                if (item != null && item.IsAggregation == false)
                {
                    txCount++;
                }
                next = model.IterNext(ref treeIter);
            }

            return txCount;
        }

        internal static int AggregationItersCount(this Gtk.ITreeModel model)
        {
            if (model == null)
            {
                return 0;
            }

            int aggregationCount = 0;
            var next = model.GetIterFirst(out var treeIter);
            while (next)
            {
                var item = model.GetValue(treeIter, 1) as ListStoreItemInfo;
                if (item != null && item.IsAggregation == true)
                {
                    aggregationCount++;
                }
                next = model.IterNext(ref treeIter);
            }

            return aggregationCount;
        }

        /// <summary>
        /// Same column-0 string match as TryGetIter, but it reports only whether a row exists.
        /// </summary>
        internal static bool DoesIterExist(this Gtk.ITreeModel model, string name)
        {
            if (model == null)   // check for null before making the call
            {
                return false;
            }

            bool found = false;
            var next = model.GetIterFirst(out var treeIter);
            while (next && !found)
            {
                found = (model.GetValue(treeIter, 0) is string str && str == name);
                next = model.IterNext(ref treeIter);
            }
            return found;
        }

        internal static int GetIterPosition(this Gtk.ITreeModel model, string name)
        {
            if (model == null)  // check for null before making the call
            {
                return -1;
            }
            
            int foundAtPos = -1;

            //now iterate through the model to find the position where the name is (counting all invisible changes.)
            var idxCounter = 0;
            var next = model.GetIterFirst(out var treeIter);
            // The loop ends as soon as foundAtPos equals idxCounter, because the counter stops
            // advancing on a match. For rows "a","b","c" and name "b", row 0 raises the counter to
            // 1 and row 1 sets foundAtPos to 1, giving 1. With no match the result stays -1.
            while (next && (foundAtPos != idxCounter))
            {
                if (model.GetValue(treeIter, 0) is string str && str == name)
                {
                    foundAtPos = idxCounter;
                }
                else
                {
                    idxCounter++;
                }

                next = model.IterNext(ref treeIter);
            }

            return foundAtPos;
        }

        /// <summary>
        /// Does nothing when the model is not a TreeModelFilter.
        /// </summary>
        internal static void Refilter(this Gtk.ITreeModel model)
        {
            (model as Gtk.TreeModelFilter)?.Refilter();
        }

        internal static T GetSubModel<T>(this Gtk.ITreeModel model)
        {
            if (model == null)
            {
                return default(T);
            }
            
            var expectedType = typeof(T);

            // The child model must have exactly the runtime type T, so a subclass of T does not
            // match. Because the types are equal, Convert.ChangeType does not need to convert
            // anything.
            if (model is Gtk.TreeModelFilter filter && filter.Model.GetType() == expectedType)
            {
                return (T)Convert.ChangeType(filter.Model, expectedType);
            }

            return default(T);
        }

        internal static T GetSubModel<T>(this Gtk.TreeView tree)
        {
            if (tree == null)
            {
                return default(T);
            }

            var expectedType = typeof(T);

            // Same unwrap as the model overload, applied to the view's current model.
            if (tree.Model is Gtk.TreeModelFilter filter && filter.Model.GetType() == expectedType)
            {
                return (T)Convert.ChangeType(filter.Model, expectedType);
            }

            return default(T);
        }

        internal static string GetLongestEntry(this Gtk.ITreeModel model)
        {
            var longestEntry = String.Empty;

            if (model == null)
            {
                return longestEntry;
            }

            int length = 0;
            var next = model.GetIterFirst(out var treeIter);
            while (next)
            {
                // Rows whose column 0 is not a string are skipped. On equal lengths the first row
                // wins, because only a strictly longer string replaces it.
                if (model.GetValue(treeIter, 0) is string str)
                {
                    if (str.Length > length)
                    {
                        length = str.Length;
                        longestEntry = str;
                    }
                }
                next = model.IterNext(ref treeIter);
            }

            return longestEntry;
        }



        internal static System.Collections.Generic.List<T> GetEntries<T>(this Gtk.ITreeModel model)
        {
            var column = -1;
            // With a null model the null-lifted comparison is false, so the loop never runs and
            // the method returns null. Otherwise it picks the first column whose GType converts to
            // exactly T.
            for (int i = 0; i < model?.NColumns; i++)
            {
                var gtype = model.GetColumnType(i);
                if ((System.Type)gtype == typeof(T))
                {
                    column = i;
                    break;
                }

            }

            if (column == -1)
            {
                return null;
            }

            // The list starts with room for every top-level row, but rows whose value in that
            // column is not a T, such as null, are left out.
            var list = new System.Collections.Generic.List<T>(model.ItersCount());
            var next = model.GetIterFirst(out var treeIter);
            while (next)
            {
                if (model.GetValue(treeIter, column) is T data)
                {
                    list.Add(data);
                }

                next = model.IterNext(ref treeIter);
            }

            return list;
        }
    }
}
