/*
 * Tracks which keyboard layouts the system offers and which one is active, stores the choice and
 * applies it. The static constructor first records whether a KBLAYOUT entry is already saved. It
 * then parses the xkb rules XML into SupportedLayouts and picks the non-variant "us" layout as
 * DefaultLayout. GetCurrentLayout reads the KEY=VALUE settings file shared with LanguageHelper and
 * matches its KBLAYOUT value against SupportedLayouts, so it can only match once that parsing is
 * done. ChangeLayout optionally rewrites the KBLAYOUT line, runs setxkbmap, refreshes
 * KeyboardSettingsPreviouslySaved and raises KeyboardLayoutChanged; Initialize applies the stored
 * layout without saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solnerel.Types;
using Utilities.Device;
using AppAndDevice;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml;

namespace Solnerel.Rx
{
    /// <summary>
    /// This class is a helper for managing the keyboard layout usage on the system.
    /// </summary>
    public static class KeyboardLayoutHelper
    {
        /// <summary>
        /// This is the key of the settings-file line that holds the layout. A base layout is
        /// written as "KBLAYOUT=de"; a variant is written as the parent code, '#' and the variant
        /// name, as in "KBLAYOUT=us#dvorak".
        /// </summary>
        internal const string EnvironmentKeyboardLayoutTag = "KBLAYOUT";

        internal const string SetKeyboardMapCommand = "/usr/bin/setxkbmap";

        internal const string LayoutParameter = "-layout";

        internal const string VariantParameter = "-variant";

        /// <summary>
        /// LanguageHelper keeps its LANG line in the same file. Each helper rewrites only its own
        /// key and keeps every other line.
        /// </summary>
        private const string CustomSettingsFilePath = "/rw/config/Solnerel.env";

        private static readonly string SystemKeyboardLayoutXmlFile = "/usr/share/X11/xkb/rules/base.xml";

        private static readonly string AppPath;

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Event signaling that keyboard layout was changed.
        /// </summary>
        public static event EventHandler KeyboardLayoutChanged;

        /// <summary>
        /// Provides access to default keyboard layout.
        /// </summary>
        public static KeyboardLayoutDetails DefaultLayout { get; private set; }

        /// <summary>
        /// Represents a keyboard layout that cannot be determined.
        /// </summary>
        public static KeyboardLayoutDetails UnknownLayout { get; } = new KeyboardLayoutDetails(
            "Unknown", "Unknown", "Unknown", new List<KeyboardLayoutDetails>());

        /// <summary>
        /// The list of keyboard layouts supported by this receiver.
        /// </summary>
        public static SortedSet<KeyboardLayoutDetails> SupportedLayouts { get; } =
            new SortedSet<KeyboardLayoutDetails>(new KbLayoutComparer());

        /// <summary>
        /// Indicates whether or not a keyboard layout has been saved before.
        /// </summary>
        public static bool KeyboardSettingsPreviouslySaved { get; private set; }

        /// <summary>
        /// Applies the current keyboard layout, falling back to the given default keyboard.
        /// </summary>
        /// <param name="defaultKeyboard">The default keyboard.</param>
        public static void Initialize(KeyboardLayoutDetails defaultKeyboard)
        {
            // Falls back to defaultKeyboard when no stored layout matches. The result is applied
            // with saveSetting false, so startup does not rewrite the settings file.
            KeyboardLayoutDetails keyboardLayoutDetails = GetCurrentLayout(defaultKeyboard);
            ChangeLayout(keyboardLayoutDetails, false);
        }

        /// <summary>
        /// Search the supported layouts for an entry matching the layout defined in '.ENV' file.
        /// </summary>
        /// <param name="defaultKeyboard">The default keyboard.</param>
        /// <returns>The identified keyboard layout.</returns>
        public static KeyboardLayoutDetails GetCurrentLayout(KeyboardLayoutDetails defaultKeyboard = null)
        {
            // Starts from the caller's fallback. If that is null and nothing matches,
            // DefaultLayout is used below, and it is itself null when the XML held no non-variant
            // "us" entry.
            KeyboardLayoutDetails currentLayout = defaultKeyboard;

            if (File.Exists(CustomSettingsFilePath))
            {
                // Splitting on either CR or LF with empty entries removed handles both line
                // endings and skips blank lines.
                try
                {
                    // Parse environment file for language setting. 
                    string[] lines = File.ReadAllText(CustomSettingsFilePath)
                        .Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    // Every line is examined without stopping at the first match, so when several
                    // KBLAYOUT lines match a supported layout, the last one wins.
                    foreach (string line in lines)
                    {
                        // Exactly two non-empty parts are required. "KBLAYOUT=" yields one part
                        // and "A=B=C" yields three, and both lines are ignored.
                        string[] temp = line?.Split(new[] {"="}, StringSplitOptions.RemoveEmptyEntries);

                        if (temp != null && temp.Length == 2)
                        {
                            string key = temp[0].Trim();
                            string value = temp[1].Trim();

                            if (key == EnvironmentKeyboardLayoutTag)
                            {
                                // Value retrieved can be a variant subsample of parent
                                // format should be parent_name#variant_name
                                // or it can be a parent name
                                if (value.Contains("#"))
                                {
                                    // Is a variant keyboard layout, handle accordingly.
                                    string[] names = value?.Split(new[] {"#"},
                                        StringSplitOptions.RemoveEmptyEntries);

                                    // For "us#dvorak", names holds "us" and "dvorak", and a match
                                    // needs a layout whose Name is the variant and whose
                                    // ParentLayoutCode is the parent. Values such as "us#" or
                                    // "a#b#c" fail the length check and keep the fallback.
                                    if (names != null && names.Length == 2)
                                    {
                                        string parentLayout = names[0].Trim();
                                        string variant = names[1].Trim();

                                        foreach (var kbLayout in SupportedLayouts)
                                        {
                                            if (kbLayout.Name == variant && kbLayout.ParentLayoutCode == parentLayout)
                                            {
                                                currentLayout = kbLayout;
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (var kbLayout in SupportedLayouts)
                                    {
                                        // A plain value is matched only against non-variant
                                        // entries, so a variant whose Name happens to equal the
                                        // value is not picked.
                                        if (!kbLayout.IsVariant && kbLayout.Name == value)
                                        {
                                            currentLayout = kbLayout;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is System.Security.SecurityException)
                {
                    // IO and security failures are logged and the fallback is kept. Other
                    // exception types propagate to the caller.
                    Log.Warn("Exception thrown while processing " + CustomSettingsFilePath + 
                        " - current keyboard selection retrieval failed.", ex);
                }
            }
            
            if (currentLayout == null)
            {
                currentLayout = DefaultLayout;
            }

            return currentLayout;
        }

        /// <summary>
        /// Sets a specific keyboard layout on the system.
        /// When desired and possible, save a .env file to start with selected layout.
        /// </summary>
        /// <param name="layout">The keyboard layout.</param>
        /// <param name="saveSetting">If true, save the selection to the .ENV file,
        /// so next startup loads this keyboard layout.</param>
        public static void ChangeLayout(KeyboardLayoutDetails layout, bool saveSetting = true)
        {
            // A null layout is ignored: nothing is written, run or raised.
            if (layout == null)
            {
                return;
            }

            // The stored layout is read before saving, so the audit message below can compare
            // against what was in effect until now.
            KeyboardLayoutDetails currentLayout = GetCurrentLayout();

            if (saveSetting)
            {
                WriteLanguageEnvironmentFile(layout);
            }


            string parameters;
            // For example, variant "dvorak" of "us" gives "-layout us -variant dvorak", and base
            // layout "de" gives "-layout de".
            if (layout.IsVariant)
            {
                parameters = string.Concat(LayoutParameter, " ", layout.ParentLayoutCode, " ",
                    VariantParameter, " ", layout.Name);
            }
            else
            {
                parameters = string.Concat(LayoutParameter, " ", layout.Name);
            }

            // Waits for setxkbmap to finish. A non-zero exit code is logged as an error. The audit
            // line is written only on success, and only when the new layout differs from the one
            // read earlier.
            int result = DeviceHelper.ExecuteProcess(SetKeyboardMapCommand, parameters, ProcessStartType.Wait);
            if (result != 0)
            {
                Log.Error($"Failed to set the keyboard layout - {layout.Description} returned {result}");
            }
            else if (currentLayout != layout)
            {
                Log.InfoRaw("[Audit] Keyboard layout was changed from " + currentLayout?.Description + " to " +
                            layout.Description + ".");
            }

            // The flag refresh and the event happen even when setxkbmap failed, so subscribers are
            // notified whether or not the change took effect.
            UpdateKeyboardSettingsFound();
            KeyboardLayoutChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Loads list of known supported keyboard layouts from the system keyboard layout XML file.
        /// </summary>
        private static void InitializeResources()
        {
            // Runs once, from the static constructor. A missing XML file leaves SupportedLayouts
            // empty and DefaultLayout null.
            try
            {
                if (File.Exists(SystemKeyboardLayoutXmlFile))
                {
                    // Ignoring the DTD lets the file load. The default Prohibit setting would
                    // throw if the file declares a DTD.
                    XmlReaderSettings settings = new XmlReaderSettings {DtdProcessing = DtdProcessing.Ignore};

                    using (XmlReader xmlReader = XmlReader.Create(SystemKeyboardLayoutXmlFile, settings))
                    {
                        XDocument xmlDocument = XDocument.Load(xmlReader);

                        // Every layout element anywhere in the document is taken, whatever its
                        // nesting depth.
                        var layouts = from x in xmlDocument.Descendants() where x.Name == "layout" select x;

                        foreach (var layout in layouts)
                        {
                            var configElements = layout.Element("configItem").Elements();
                            var mainLayoutInfo = GetLayoutInfo(configElements);

                            // Variants are collected from anywhere beneath the layout. Each
                            // configItem of a variant becomes one variant entry, with the layout's
                            // name as its parent code.
                            var variants = from x in layout.Descendants() where x.Name == "variant" select x;

                            List<KeyboardLayoutDetails> variantLayouts = new List<KeyboardLayoutDetails>();

                            foreach (var variant in variants)
                            {
                                var variantConfigElements = variant.Elements("configItem");

                                foreach (var variantConfig in variantConfigElements)
                                {
                                    var variantLayoutInfo = GetLayoutInfo(variantConfig.Elements());

                                    variantLayouts.Add(new KeyboardLayoutDetails(variantLayoutInfo.Name,
                                        variantLayoutInfo.Description, variantLayoutInfo.ShortDescription, true,
                                        mainLayoutInfo.Name));
                                }
                            }

                            // The base layout carries its variant list, and each variant is also
                            // added as a separate new top-level instance, so searches over
                            // SupportedLayouts see variants directly. The SortedSet silently drops
                            // any entry that compares equal, by Description then Name, to one
                            // already present.
                            SupportedLayouts.Add(new KeyboardLayoutDetails(mainLayoutInfo.Name,
                                mainLayoutInfo.Description, mainLayoutInfo.ShortDescription, variantLayouts));

                            foreach (var info in variantLayouts)
                            {
                                SupportedLayouts.Add(new KeyboardLayoutDetails(info.Name,
                                    info.Description,
                                    info.ShortDescription, true, mainLayoutInfo.Name));
                            }
                        }
                    }

                    // If no non-variant "us" entry exists, DefaultLayout keeps its previous value,
                    // which is null on the first run.
                    var defaultKeyboard = SupportedLayouts.FirstOrDefault(c => c.Name == "us" && !c.IsVariant);

                    if (defaultKeyboard != null)
                    {
                        DefaultLayout = defaultKeyboard;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is System.Security.SecurityException)
            {
                Log.Error($"Failed parsing system keyboard layout XML file '{SystemKeyboardLayoutXmlFile}'.", ex);
            }
        }

        /// <summary>
        /// Write setting to a file on filesystem.
        /// </summary>
        /// <param name="kbLayout">The keyboard layout.</param>
        private static void WriteLanguageEnvironmentFile(KeyboardLayoutDetails kbLayout)
        {
            // Replaces every KBLAYOUT line with the new value, or appends one if none exists. All
            // other lines keep their text and order.
            bool fileExists = File.Exists(CustomSettingsFilePath);
            bool layoutFound = false;

            string content = $"{EnvironmentKeyboardLayoutTag}=";

            // Variant "dvorak" of "us" gives "KBLAYOUT=us#dvorak", the format GetCurrentLayout
            // splits on '#'.
            if (kbLayout.IsVariant)
            {
                content += kbLayout.ParentLayoutCode + "#" + kbLayout.Name;
            }
            else
            {
                content += kbLayout.Name;
            }

            try
            {
                if (fileExists)
                {
                    var stringBuilder = new StringBuilder();
                    using (var stream = new StreamReader(CustomSettingsFilePath))
                    {
                        string line;
                        while ((line = stream.ReadLine()) != null)
                        {
                            // A line without '=' uses its whole text as the key. Keys are compared
                            // after trimming, so " KBLAYOUT =x" is replaced too.
                            if (line.Split('=')[0].Trim() == EnvironmentKeyboardLayoutTag)
                            {
                                layoutFound = true;
                                stringBuilder.AppendLine(content);
                            }
                            else
                            {
                                stringBuilder.AppendLine(line);
                            }
                        }

                        if (!layoutFound)
                        {
                            stringBuilder.AppendLine(content);
                        }
                    }

                    // The new content is fully built and the reader disposed before the file is
                    // deleted and written again.
                    File.Delete(CustomSettingsFilePath);
                    using (var writer = new StreamWriter(CustomSettingsFilePath))
                    {
                        writer.Write(stringBuilder.ToString());
                    }
                }
                else
                {
                    // A new file gets the single line with no trailing newline. The next rewrite
                    // adds line endings through AppendLine.
                    File.AppendAllText(CustomSettingsFilePath, content);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is System.Security.SecurityException ||
                                       ex is UnauthorizedAccessException)
            {
                // Write errors of these types are only logged, and ChangeLayout still goes on to
                // apply the layout.
                Log.Error("Failed writing file '" + CustomSettingsFilePath + "'.", ex);
            }
        }

        /// <summary>
        /// Pings the file system as part of the process to see if a
        /// keyboard settings file exists.
        /// </summary>
        private static void UpdateKeyboardSettingsFound()
        {
            // The flag is true only when a KBLAYOUT line has a non-empty value; that value need
            // not match a supported layout. It stays false when the file is missing or cannot be
            // read.
            bool defaultSettingFound = false;

            if (File.Exists(CustomSettingsFilePath))
            {
                try
                {
                    // Parse environment file for language setting. 
                    string[] lines = File.ReadAllText(CustomSettingsFilePath)
                        .Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    foreach (string line in lines)
                    {
                        string[] temp = line?.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);

                        if (temp != null && temp.Length == 2)
                        {
                            string key = temp[0].Trim();
                            string value = temp[1].Trim();

                            if (key == EnvironmentKeyboardLayoutTag)
                            {
                                defaultSettingFound = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is System.Security.SecurityException)
                {
                    Log.Error("Failed parsing '" + CustomSettingsFilePath + "' keyboard settings file.", ex);
                }
            }

            KeyboardSettingsPreviouslySaved = defaultSettingFound;
        }

        /// <summary>
        /// Extracts the 'name', 'short description' and 'description' for a keyboard layout from its element set.
        /// </summary>
        /// <param name="configElements">The configuration elements.</param>
        /// <returns>System.ValueTuple&lt;System.String, System.String, System.String&gt;.</returns>
        private static (string Name, string Description, string ShortDescription) GetLayoutInfo(
            IEnumerable<XElement> configElements)
        {
            // A missing child element leaves its field as an empty string. A repeated child keeps
            // its last value.
            string name = string.Empty;
            string description = string.Empty;
            string shortDescription = string.Empty;

            foreach (var element in configElements)
            {
                if (element.Name == "name")
                {
                    name = element.Value;
                }
                else if (element.Name == "shortDescription")
                {
                    shortDescription = element.Value;
                }
                else if (element.Name == "description")
                {
                    description = element.Value;
                }
            }

            return (name, description, shortDescription);
        }

        /// <summary>
        /// Comparer for sorting a list of keyboard layouts
        /// alphabetically by description - which is the visible
        /// item to the user.
        /// </summary>
        /// <seealso cref="System.Collections.Generic.IComparer{Solnerel.Types.KeyboardLayoutDetails}" />
        internal class KbLayoutComparer : IComparer<KeyboardLayoutDetails>
        {
            /// <summary>
            /// Orders by Description, then by Name, using culture-sensitive string comparison. Two
            /// layouts equal on both count as one entry in SupportedLayouts.
            /// </summary>
            public int Compare(KeyboardLayoutDetails first, KeyboardLayoutDetails second)
            {
                int sortResult = first.Description.CompareTo(second.Description);

                if (sortResult == 0)
                {
                    sortResult = first.Name.CompareTo(second.Name);
                }

                return sortResult;
            }
        }

        /// <summary>
        /// Initializes the <see cref="KeyboardLayoutHelper"/> class.
        /// </summary>
        static KeyboardLayoutHelper()
        {
            // Static field initializers such as SupportedLayouts run before this body.
            // InitializeResources must finish before any GetCurrentLayout call can find a match,
            // and the runtime guarantees this constructor runs before any member is first used.
            var assembly = Assembly.GetExecutingAssembly();
            AppPath = Path.GetDirectoryName(assembly.Location);
            UpdateKeyboardSettingsFound();
            InitializeResources();
        }
    }
}
