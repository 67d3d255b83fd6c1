/*
 * Keeps the on-screen keyboard layout in one shared instance. At construction it loads the
 * available layouts from LocalizationHelper into a set sorted by description then name, and takes
 * the non-variant "us" entry as the default. GetCurrentLayout resolves the active layout from the
 * saved layout code when the localization file exists, and otherwise falls back to DefaultLayout.
 * ChangeLayout can save the new layout, then applies it by running setxkbmap with a layout and
 * optional variant, logs the outcome, refreshes KeyboardSettingsPreviouslySaved and raises the
 * static KeyboardLayoutChanged event. RxSettingsChangedHandler stores a new default from incoming
 * settings and reapplies the layout only when no localization file exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppAndDevice;
using Solnerel.Types;
using NLog;
using Utilities.Device;

namespace Solnerel.Rx
{
    public class KeyboardLayoutHelper
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Created during type initialization; the private constructor loads the layouts before any
        /// caller can read them.
        /// </summary>
        public static KeyboardLayoutHelper Instance { get; } = new KeyboardLayoutHelper();

        /// <summary>
        /// Set only from the "us" entry found at construction or from incoming RxSettings, so it
        /// stays null if neither supplies one.
        /// </summary>
        public KeyboardLayoutDetails DefaultLayout { get; private set; }
        /// <summary>
        /// True when LocalizationHelper returns a non-blank keyboard layout code; recomputed at
        /// construction and after every ChangeLayout that gets past its null check.
        /// </summary>
        public bool KeyboardSettingsPreviouslySaved { get; private set; }

        public KeyboardLayoutDetails UnknownLayout { get; } = new KeyboardLayoutDetails("Unknown", "Unknown", "Unknown");
        /// <summary>
        /// Ordered by KbLayoutComparer, so an entry with the same description and name as an
        /// existing one counts as a duplicate and its Add is ignored.
        /// </summary>
        public SortedSet<KeyboardLayoutDetails> SupportedLayouts { get; } = new SortedSet<KeyboardLayoutDetails>(new KbLayoutComparer());

        /// <summary>
        /// ChangeLayout runs this with either "-layout name" or "-layout parent -variant name".
        /// </summary>
        internal const string SetKeyboardMapCommand = "/usr/bin/setxkbmap";
        internal const string LayoutParameter = "-layout";
        internal const string VariantParameter = "-variant";

        /// <summary>
        /// Static, so subscribers need no reference to the instance. It is raised with a null
        /// sender after every ChangeLayout that gets past the null check, whether or not the
        /// command succeeded.
        /// </summary>
        public static event EventHandler<EventArgs<KeyboardLayoutDetails>> KeyboardLayoutChanged;

        /// <summary>
        /// Layouts must be loaded before the saved-settings flag is computed; neither step applies
        /// a layout, which is left to Initialize.
        /// </summary>
        private KeyboardLayoutHelper()
        {
            InitializeResources();
            UpdateKeyboardSettingsFound();
        }

        private LocalizationHelper LocalizationHelper => LocalizationHelper.Instance;

        /// <summary>
        /// Ignores any args that are not EventArgs&lt;RxSettings&gt;. When a saved localization
        /// file exists the user's choice wins, so the new default is only stored; otherwise
        /// GetCurrentLayout now returns that default, and it is applied without being saved.
        /// </summary>
        public void RxSettingsChangedHandler(object sender, EventArgs e)
        {
            if (e is EventArgs<RxSettings> settings)
            {
                var rxSettings = settings.Value;
                if (DefaultLayout != rxSettings.DefaultOSDKeyboard)
                {
                    DefaultLayout = rxSettings.DefaultOSDKeyboard;
                    if (!LocalizationHelper.FileExists)
                    {
                        ChangeLayout(GetCurrentLayout(), false);
                    }
                }
            }
        }

        public bool HasRxUserChangedValue()
        {
            return !string.IsNullOrWhiteSpace(LocalizationHelper.Instance.GetKeyboardLayoutCode());
        }

        /// <summary>
        /// Applies the resolved layout without writing it back, so startup does not turn the
        /// default into a saved user choice.
        /// </summary>
        public void Initialize()
        {
            ChangeLayout(GetCurrentLayout(), false);
        }

        /// <summary>
        /// A saved code "parent#variant", e.g. "de#nodeadkeys", selects the variant with
        /// ParentLayoutCode "de" and Name "nodeadkeys". A plain code like "fr" selects the
        /// non-variant entry named "fr". Any code with no match keeps DefaultLayout.
        /// </summary>
        public KeyboardLayoutDetails GetCurrentLayout()
        {
            // Use the default layout as a base
            var currentLayout = DefaultLayout;

            if (LocalizationHelper.FileExists)
            {
                // If the resource file exists and defines our layout use that instead
                var layout = LocalizationHelper.GetKeyboardLayoutCode();
                if (layout.Contains("#"))
                {
                    var parts = layout?.Split(new[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                    // Exactly two non-empty parts are required: "a#b#c" gives three and "#b" gives
                    // one, so both keep the default.
                    if (parts != null && parts.Length == 2)
                    {
                        var parentLayout = parts[0].Trim();
                        var variant = parts[1].Trim();
                        // Scans in sorted order and stops at the first match.
                        foreach (var found in SupportedLayouts)
                        {
                            if (found.Name == variant && found.ParentLayoutCode == parentLayout)
                            {
                                currentLayout = found;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    foreach (var found in SupportedLayouts)
                    {
                        if (!found.IsVariant && found.Name == layout)
                        {
                            currentLayout = found;
                            break;
                        }
                    }
                }
            }

            return currentLayout;
        }

        /// <summary>
        /// A null layout is ignored and raises no event.
        /// </summary>
        public void ChangeLayout(KeyboardLayoutDetails layout, bool saveSetting = true)
        {
            if (layout == null)
            {
                return;
            }

            // Read before saving, because saving changes what GetCurrentLayout returns.
            var previousLayout = GetCurrentLayout();

            if (saveSetting)
            {
                LocalizationHelper.Update(layout);
                LocalizationHelper.Save();
            }

            string arguments;
            if (layout.IsVariant)
            {
                arguments = $"{LayoutParameter} {layout.ParentLayoutCode} {VariantParameter} {layout.Name}";
            }
            else
            {
                arguments = $"{LayoutParameter} {layout.Name}";
            }

            // A nonzero exit code is only logged; any saved setting is kept and the event below
            // still fires.
            var result = DeviceHelper.ExecuteProcess(SetKeyboardMapCommand, arguments, ProcessStartType.RunWithSameUser, null);
            if (result != 0)
            {
                Log.Error($"Failed to set the keyboard layout - {layout.Description} returned {result}");
            }
            else if (previousLayout != layout)
            {
                Log.InfoRaw($"[Audit] Keyboard layout was changed from {previousLayout.Description} to {layout.Description}.");
            }

            UpdateKeyboardSettingsFound();

            KeyboardLayoutChanged?.Invoke(null, new EventArgs<KeyboardLayoutDetails>(layout));
        }

        /// <summary>
        /// Copies each loaded layout and keeps ParentLayoutCode only for variants, so non-variant
        /// entries carry an empty parent.
        /// </summary>
        private void InitializeResources()
        {
            // Pull data from the resource files so we are up to date with the language
            var allAvailableLayouts = LocalizationHelper.LoadAvailableKeyboardLayouts();
            foreach (var layout in allAvailableLayouts)
            {
                SupportedLayouts.Add(new KeyboardLayoutDetails(layout.Name,
                    layout.Description,
                    layout.ShortDescription,
                    layout.IsVariant,
                    (layout.IsVariant ? layout.ParentLayoutCode : string.Empty)));
            }
            var defaultLayoutDetails = SupportedLayouts.FirstOrDefault(x => x.Name == "us" && !x.IsVariant);
            if (defaultLayoutDetails != null)
            {
                DefaultLayout = defaultLayoutDetails;
            }
        }

        private void UpdateKeyboardSettingsFound()
        {
            KeyboardSettingsPreviouslySaved = !string.IsNullOrWhiteSpace(LocalizationHelper.GetKeyboardLayoutCode());
        }

        /// <summary>
        /// Orders by Description, then Name. ParentLayoutCode is not compared, so two variants with
        /// the same description and name under different parents occupy one set entry.
        /// </summary>
        internal class KbLayoutComparer : IComparer<KeyboardLayoutDetails>
        {
            public int Compare(KeyboardLayoutDetails first, KeyboardLayoutDetails second)
            {
                var retval = first.Description.CompareTo(second.Description);
                if (retval == 0)
                {
                    retval = first.Name.CompareTo(second.Name);
                }

                return retval;
            }
        }
    }
}
