namespace Solnerel.Rx
{
    using System;
    using System.Collections.Generic;
    using Solnerel.Types;
    using CultureType = Solnerel.Types.Language;

    /// <summary>
    /// Defines the Business rules associated to the language and keyboard dialog.
    /// </summary>
    public class LanguageKeyboardDialog : BaseDialog
    {
        #region Attributes

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly AppAndDevice.LoggerExt Log = new(NLog.LogManager.GetCurrentClassLogger(), "C:\\Jenkins\\jenkinssv2\\workspace\\QUALETRO-4.12.00\\QUALETRO_Build-W_Solnerel_AppLayer\\Solnerel.Rx.Core\\UI Controls\\LanguageKeyboardDialog.cs");

        /// <summary>
        /// The language keyboard dialog Frame, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Frame LanguageKeyboardDialog_Frame;

        /// <summary>
        /// The language keyboard dialog center Alignment, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Alignment LanguageKeyboardDialog_Alignment_Center;

        /// <summary>
        /// The language keyboard dialog Box for panels, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Box LanguageKeyboardDialog_VBox_Panels;

        /// <summary>
        /// The language keyboard dialog header Alignment, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Alignment LanguageKeyboardDialog_Alignment_Header;

        /// <summary>
        /// The language keyboard dialog Horizontal Box, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.HBox LanguageKeyboardDialog_HBox_Top;

        /// <summary>
        /// The language keyboard dialog logo compagny Image, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Image LanguageKeyboardDialog_Image_LogoCompagny;

        /// <summary>
        /// The language keyboard dialog name Box, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Box LanguageKeyboardDialog_VBox_Name;

        /// <summary>
        /// The language keyboard dialog product name Label, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Label LanguageKeyboardDialog_Label_ProductName;

        /// <summary>
        /// The language keyboard dialog friendly name Label, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Label LanguageKeyboardDialog_Label_FriendlyName;

        /// <summary>
        /// The language keyboard dialog Horizontal Separator, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.HSeparator LanguageKeyboardDialog_HSeparator_LangKeyboard;

        /// <summary>
        /// The language keyboard dialog window title Label, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Label LanguageKeyboardDialog_WindowTitle;

        /// <summary>
        /// The language keyboard dialog Table, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Table LanguageKeyboardDialog_Table;

        /// <summary>
        /// The language keyboard dialog keyboard selection Combobox, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.ComboBoxText LanguageKeyboardDialog_Combobox_KeyboardSelection;

        /// <summary>
        /// The language keyboard dialog language selection Combobox, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.ComboBoxText LanguageKeyboardDialog_Combobox_LanguageSelection;

        /// <summary>
        /// The language keyboard dialog keyboard test Entry, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Entry LanguageKeyboardDialog_Entry_KeyboardTest;

        /// <summary>
        /// The language keyboard dialog keyboard selection Label, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Label LanguageKeyboardDialog_Label_KeyboardSelection;

        /// <summary>
        /// The language keyboard dialog keyboard test Label, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Label LanguageKeyboardDialog_Label_KeyboardTest;

        /// <summary>
        /// The language keyboard dialog language selection Label, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.Label LanguageKeyboardDialog_Label_LanguageSelection;

        /// <summary>
        /// The language keyboard dialog Horizontal Button Box, builder object.
        /// </summary>
        [Gtk.Builder.ObjectAttribute]
        private Gtk.HButtonBox LanguageKeyboardDialog_HButtonBox;

        /// <summary>
        /// Define a dictionary of <see cref="Language"/> by <see cref="Gtk.ComboBox"/> active index.
        /// </summary>
        private readonly Dictionary<int, CultureType> languagesByIndex = new(Enum.GetValues(typeof(CultureType)).Length);

        /// <summary>
        /// Define a dictionary of <see cref="KeyboardLayoutDetails"/> by <see cref="Gtk.ComboBox"/> active index.
        /// </summary>
        private readonly Dictionary<int, KeyboardLayoutDetails> keyboardLayoutsByIndex = new();

        /// <summary>
        /// The selected language.
        /// </summary>
        private CultureType selectedLanguage;

        /// <summary>
        /// The selected keyboard layout.
        /// </summary>
        private KeyboardLayoutDetails selectedKeyboard;

        /// <summary>
        /// The current keyboard layout.
        /// </summary>
        private KeyboardLayoutDetails currentLayout;
        #endregion

        /// <inheritdoc/>
        protected override void AttachHandlersForAudit()
        {
            this.LanguageKeyboardDialog_Combobox_KeyboardSelection.Changed += (o, e) => this.PrintAuditHandler(o, e, nameof(this.LanguageKeyboardDialog_Combobox_KeyboardSelection.Changed));
            this.LanguageKeyboardDialog_Combobox_LanguageSelection.Changed += (o, e) => this.PrintAuditHandler(o, e, nameof(this.LanguageKeyboardDialog_Combobox_LanguageSelection.Changed));
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageKeyboardDialog"/> class.
        /// Please use this constructor when editing xml file using glade designer.
        /// </summary>
        /// <param name="windowParent">The parent window for the dialog.</param>
        /// <param name="title">The dialog title.</param>
        /// <param name="friendlyName">The friendly name.</param>
        /// <param name="useCustomTheme">Enables or disables the custom theme for the dialog</param>
        public LanguageKeyboardDialog(BaseWindow windowParent, string title, string friendlyName, bool useCustomTheme = true)
            : base("LanguageKeyboardDialog", windowParent, title, string.Empty, string.Empty, Gtk.MessageType.Other, Gtk.ButtonsType.Close, null)
        {
            // Both start as UnknownLayout, so until a real layout is found any selected layout
            // counts as a change in OnComboBoxKeyboardChanged.
            this.selectedKeyboard = this.Keyboard.UnknownLayout;
            this.currentLayout = this.Keyboard.UnknownLayout;

            if (useCustomTheme)
            {
                // Fills the work area of the monitor showing the parent, then sits at the origin;
                // windowParent must already have a Gdk window.
                Gdk.Rectangle geom = this.Display.GetMonitorAtWindow(windowParent.Window).Workarea;
                this.Resize(geom.Width, geom.Height);

                this.Move(0, 0);
                this.StyleContext.AddClass("custom");
                this.LanguageKeyboardDialog_WindowTitle.StyleContext.AddClass("custom_title");
                this.LanguageKeyboardDialog_Frame.ShadowType = Gtk.ShadowType.None;
            }

            // friendlyName is escaped because it is placed into Pango markup.
            this.LanguageKeyboardDialog_Label_FriendlyName.Markup = $"<span size=\"x-large\">{System.Security.SecurityElement.Escape(friendlyName)}</span>";
            this.LanguageKeyboardDialog_Label_ProductName.LabelProp = StringHelper.LoadString("ManufacturerAndProductName_MU");

            if (this.Language.MultipleLanguageSupport)
            {
                // The globe icon signals that a language can be chosen; it is wider, hence 80x40
                // against 50x40 for the keyboard-only icon.
                Gdk.Pixbuf logo = useCustomTheme ? new(Solnerel.Device.SharedResources.Images.KeyboardAndGlobeInWhite.AsSharedStream) : new(Solnerel.Device.SharedResources.Images.KeyboardAndGlobeInBlack.AsSharedStream);
                this.LanguageKeyboardDialog_Image_LogoCompagny.Pixbuf = logo.ScaleSimple(80, 40, Gdk.InterpType.Bilinear);
            }
            else
            {
                Gdk.Pixbuf logo = useCustomTheme ? new(Solnerel.Device.SharedResources.Images.KeyboardInWhite.AsSharedStream) : new(Solnerel.Device.SharedResources.Images.KeyboardInBlack.AsSharedStream);
                this.LanguageKeyboardDialog_Image_LogoCompagny.Pixbuf = logo.ScaleSimple(50, 40, Gdk.InterpType.Bilinear);
            }

            this.Configure(
                this.LanguageKeyboardDialog_HButtonBox,
                this.LanguageKeyboardDialog_WindowTitle);

            // Without multiple language support the language row is hidden and the language is
            // fixed to EnglishUS, which only drives label loading.
            if (this.Language.MultipleLanguageSupport)
            {
                // Gets the current locale and populate the language combo box.
                CultureType currentLanguage = this.Language.GetCurrentLocale().Language;
                this.PopulateLanguageCombobox(currentLanguage);
            }
            else
            {
                this.LanguageKeyboardDialog_Combobox_LanguageSelection.Hide();
                this.LanguageKeyboardDialog_Label_LanguageSelection.Hide();
                this.selectedLanguage = LanguageHelper.EnglishUS.Language;
            }

            // Populates the keyboard combobox.
            this.PopulateKeyboardCombobox();
            // Runs after both combos are filled so the labels use the language chosen above.
            this.UpdateControlsToSelectedLanguage();
            this.DefaultFocusWidget = this.LanguageKeyboardDialog_Combobox_LanguageSelection;
        }
        #endregion

        #region Protected Properties
        /// <summary>
        /// Gets a value indicating whether the user interface theme must match other WebRx pages.
        /// </summary>
        public bool UseCustomTheme { get; }
        #endregion

        #region Private Properties
        private LanguageHelper Language
        {
            get { return LanguageHelper.Instance; }
        }

        private KeyboardLayoutHelper Keyboard
        {
            get { return KeyboardLayoutHelper.Instance; }
        }

        #endregion

        #region Protected methods
        /// <summary>
        /// The language has changed.
        /// </summary>
        /// <param name="sender">The <see cref="Gtk.ComboBox"/> that raised the event.</param>
        /// <param name="e">Parameter is not used.</param>
        protected void OnComboBoxLanguageChanged(object sender, EventArgs e)
        {
            // The locale is captured before anything changes, so ChangeLanguage runs only when the
            // choice really differs.
            LocaleDetails prevCurrentLocale = this.Language.GetCurrentLocale();
            int selectedIndex = this.LanguageKeyboardDialog_Combobox_LanguageSelection.Active;

            // Active is -1 when no row is selected, and rows whose language was never mapped have
            // no key; both cases are ignored.
            if (this.languagesByIndex.TryGetValue(selectedIndex, out CultureType selected))
            {
                this.selectedLanguage = selected;
                // This moves the keyboard combo to a matching layout but leaves currentLayout
                // alone. The layout is only applied through OnComboBoxKeyboardChanged.
                this.UpdateKeyboardSelectionBasedOnLanguage();

                if (this.selectedLanguage != prevCurrentLocale.Language)
                {
                    this.Language.ChangeLanguage(this.selectedLanguage, true);
                }

                // Labels are refreshed even when the language is unchanged.
                this.UpdateControlsToSelectedLanguage();
            }
        }

        /// <summary>
        /// The keyboard layout has changed.
        /// </summary>
        /// <param name="sender">The <see cref="Gtk.ComboBox"/> that raised the event.</param>
        /// <param name="e">Parameter is not used.</param>
        protected void OnComboBoxKeyboardChanged(object sender, EventArgs e)
        {
            int selectedIndex = this.LanguageKeyboardDialog_Combobox_KeyboardSelection.Active;

            if (this.keyboardLayoutsByIndex.TryGetValue(selectedIndex, out KeyboardLayoutDetails selected))
            {
                this.selectedKeyboard = selected;

                // Comparing with the last applied layout avoids reapplying the same layout and
                // clearing the test field for nothing.
                if (this.selectedKeyboard != this.currentLayout)
                {
                    this.Keyboard.ChangeLayout(this.selectedKeyboard, true);
                    this.currentLayout = this.selectedKeyboard;

                    // Clear the content of the keyboard test field.
                    this.LanguageKeyboardDialog_Entry_KeyboardTest.Text = string.Empty;
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Updates the keyboard selection based on the selected language.
        /// When changing the language, we try to set the keyboard selection
        /// on a matching keyboard layout for the selected language.
        /// </summary>
        private void UpdateKeyboardSelectionBasedOnLanguage()
        {
            // The enum member name is used as a prefix. Layout descriptions must start with it
            // exactly, case-sensitive under the current culture.
            string selectedLanguageCultureCodeTowLetters = this.selectedLanguage.ToString();

            // The first non-variant match in dictionary enumeration order wins. If none matches,
            // the keyboard selection is left as it was.
            foreach (KeyValuePair<int, KeyboardLayoutDetails> element in this.keyboardLayoutsByIndex)
            {
                // No Variant.
                if (!element.Value.IsVariant)
                {
                    // EnglishUS case.
                    if (this.selectedLanguage == CultureType.EnglishUS)
                    {
                        // EnglishUS is matched to the default layout rather than by description
                        // prefix.
                        if (element.Value == Keyboard.DefaultLayout)
                        {
                            this.LanguageKeyboardDialog_Combobox_KeyboardSelection.Active = element.Key;
                            this.selectedKeyboard = element.Value;
                            return;
                        }
                    }
                    else
                    {
                        if (element.Value.Description.StartsWith(selectedLanguageCultureCodeTowLetters))
                        {
                            this.LanguageKeyboardDialog_Combobox_KeyboardSelection.Active = element.Key;
                            this.selectedKeyboard = element.Value;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the callback for the VisibilityNotifyEvent.
        /// Perform an update of all text label when data changes
        /// This is used to update the buttons text label.
        /// </summary>
        /// <param name="o">The object that dispatched the event.</param>
        /// <param name="args">The event arguments.</param>
        private void Handle_VisibilityNotifyEvent(object o, Gtk.VisibilityNotifyEventArgs args)
        {
            // Labels are refreshed whenever the dialog becomes at least partly visible; a fully
            // obscured state is ignored.
            if (args.Event.State == Gdk.VisibilityState.Partial
                || args.Event.State == Gdk.VisibilityState.Unobscured)
            {
                this.UpdateControlsToSelectedLanguage();
            }
        }

        /// <summary>
        /// Populates the language Combo Box.
        /// </summary>
        /// <param name="currentLanguage">The current language.</param>
        private void PopulateLanguageCombobox(CultureType currentLanguage)
        {
            int index = 0;

            // Rows follow the order Enum.GetValues returns, which is sorted by underlying value.
            List<CultureType> languages = new(Enum.GetValues<CultureType>());

            // Remove implicit language None.
            languages.Remove(CultureType.None);

            List<LocaleDetails> supportedLocales = this.Language.SupportedLocales;
            Gtk.ListStore store = new(typeof(string));

            foreach (CultureType language in languages)
            {
                // Unsupported languages get no row and do not advance index, so keys stay equal to
                // store row numbers.
                LocaleDetails localeDetails = supportedLocales.Find(ld => ld.Language == language);
                if (localeDetails == null)
                {
                    // Not supported, so skip it.
                    continue;
                }

                store.AppendValues(localeDetails.LocalizedLanguageName);

                // Guards against enum aliases with the same value. Such a duplicate still gets a
                // row, but selecting it maps to nothing and is ignored.
                if (!this.languagesByIndex.ContainsValue(language))
                {
                    this.languagesByIndex.Add(index, language);
                }

                index++;
            }

            // Populate the language combo box.
            this.LanguageKeyboardDialog_Combobox_LanguageSelection.Model = store;

            // Select the current language.
            foreach (KeyValuePair<int, CultureType> element in this.languagesByIndex)
            {
                // If the current language has no row, nothing is selected and selectedLanguage
                // keeps its default value.
                if (currentLanguage == element.Value)
                {
                    this.LanguageKeyboardDialog_Combobox_LanguageSelection.Active = element.Key;
                    this.selectedLanguage = element.Value;
                    return;
                }
            }
        }

        /// <summary>
        /// Populates the keyboard Combo Box.
        /// </summary>
        private void PopulateKeyboardCombobox()
        {
            int index = 0;
            Gtk.ListStore store = new(typeof(string));

            foreach (KeyboardLayoutDetails layout in this.Keyboard.SupportedLayouts)
            {
                // Every layout gets a row and advances index, even a duplicate that is not mapped,
                // so keys match row numbers.
                store.AppendValues(layout.Description);

                // A layout equal to one already listed is not mapped again; picking its second row
                // does nothing.
                if (!this.keyboardLayoutsByIndex.ContainsValue(layout))
                {
                    this.keyboardLayoutsByIndex.Add(index, layout);
                }

                index++;
            }

            // Populate the keyboard combo box.
            this.LanguageKeyboardDialog_Combobox_KeyboardSelection.Model = store;

            // Select the current layout.
            KeyboardLayoutDetails current = this.Keyboard.GetCurrentLayout();
            // Recorded even when the layout is not in the list, so choosing any listed layout then
            // counts as a change.
            this.currentLayout = current;

            // If the current layout is not listed, no row is selected and selectedKeyboard stays
            // UnknownLayout.
            foreach (KeyValuePair<int, KeyboardLayoutDetails> element in this.keyboardLayoutsByIndex)
            {
                if (current == element.Value)
                {
                    this.LanguageKeyboardDialog_Combobox_KeyboardSelection.Active = element.Key;
                    this.selectedKeyboard = current;
                    return;
                }
            }
        }

        /// <summary>
        /// Update controls to selected language
        /// Update dialog title, buttons text, and combo-boxes labels.
        /// </summary>
        private void UpdateControlsToSelectedLanguage()
        {
            // With a null or empty locale nothing is refreshed and every label keeps its previous
            // text.
            string locale = this.Language.GetLocaleNameFromLanguage(this.selectedLanguage);

            // Sometimes, the locale can be null or empty.
            if (!string.IsNullOrEmpty(locale))
            {
                this.LanguageKeyboardDialog_WindowTitle.Markup = this.Language.MultipleLanguageSupport
                                                                     ? StringHelper.LoadString("LanguageKeyboardDialog_Label_Title_MU", locale)
                                                                     : StringHelper.LoadString("LanguageKeyboardDialog_Label_Keyboard_Title_MU", locale);

                this.LanguageKeyboardDialog_Label_LanguageSelection.LabelProp = StringHelper.LoadString("LanguageKeyboardDialog_Label_Language", locale);
                this.LanguageKeyboardDialog_Label_KeyboardSelection.LabelProp = StringHelper.LoadString("LanguageKeyboardDialog_Label_KeyboardSelection", locale);
                this.LanguageKeyboardDialog_Label_KeyboardTest.LabelProp = StringHelper.LoadString("LanguageKeyboardDialog_Label_KeyboardTest", locale);

                // The close button may not exist, so its label is set only when it is there.
                if (this.CloseButton != null)
                {
                    this.CloseButton.Label = StringHelper.LoadString("Button_Close", locale);
                }

                // Loaded without a locale, unlike the other labels, so it does not follow the
                // chosen language.
                this.LanguageKeyboardDialog_Label_ProductName.LabelProp = StringHelper.LoadString("ManufacturerAndProductName_MU");
            }
        }
        #endregion
    }
}
