/*
 * Shows a dialog where the user picks the interface language and the on-screen keyboard layout,
 * and applies each choice as soon as it is made. The constructor themes and builds the widgets,
 * fills the language combo box (only when several languages are supported) and then the keyboard
 * combo box, and subscribes the Changed handlers only after each box's initial Active row is set,
 * so opening the dialog applies nothing. Two dictionaries map combo box row indexes to languages
 * and layouts and are shared by the populate methods and the handlers. A language change relabels
 * the controls and selects a matching keyboard row, which in turn goes through the keyboard
 * handler; CleanUp removes the same handlers the constructor added.
 */
using System;
using System.Collections.Generic;
using Gtk;
using NLog;
using Solnerel.Types;
using Utilities.Device;
using AppAndDevice;

namespace Solnerel.Rx
{
    public partial class LanguageKeyboardDialog : BaseDialog
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private Language selectedLanguage;
        /// <summary>
        /// Maps language combo box row index to language; the capacity is the number of Language
        /// enum values, an upper bound on the rows.
        /// </summary>
        private Dictionary<int, Language> languagesByIndex = new Dictionary<int, Language>(Enum.GetValues(typeof(Language)).Length);
        /// <summary>
        /// Maps keyboard combo box row index to layout, filled by PopulateKeyboardCombobox.
        /// </summary>
        private Dictionary<int, KeyboardLayoutDetails> keyboardLayoutsByIndex = new Dictionary<int, KeyboardLayoutDetails>();
        private KeyboardLayoutDetails selectedKeyboard = KeyboardLayoutHelper.UnknownLayout;
        /// <summary>
        /// Layout last applied through KeyboardLayoutHelper, compared with each new selection so an
        /// unchanged layout is not applied again.
        /// </summary>
        private KeyboardLayoutDetails currentLayout = KeyboardLayoutHelper.UnknownLayout;

        public LanguageKeyboardDialog(
            Gtk.Window windowParent,
            string title,
            string friendlyName,
            bool useLoginWindowTheme = true
            )
            : base(windowParent, title, string.Empty, string.Empty, MessageType.Other, ButtonsType.Close)
        {
            UseLoginWindowTheme = useLoginWindowTheme;
            if (UseLoginWindowTheme)
            {
                // The login theme makes the dialog cover the whole screen from the top-left
                // corner.
                this.Resize(Screen.Width, Screen.Height);
                this.ModifyBg(StateType.Normal, MainWindow.BackgroundColor);
                this.Move(0, 0);
            }

            this.Build();

            // Escape turns XML characters such as & and < into entities so the friendly name
            // cannot break the Pango markup.
            LanguageKeyboardDialog_Label_FriendlyName.Markup = String.Format("<span size=\"x-large\">{0}</span>", System.Security.SecurityElement.Escape(friendlyName));
            LanguageKeyboardDialog_Label_ProductName.LabelProp = StringHelper.LoadString("ManufacturerAndProductName");
            if (UseLoginWindowTheme)
            {
                LanguageKeyboardDialog_Label_ProductName.ModifyFg(StateType.Normal, MainWindow.TextOnBackgroundColor);
                LanguageKeyboardDialog_Label_FriendlyName.ModifyFg(StateType.Normal, MainWindow.TextOnBackgroundColor);
                LanguageKeyboardDialog_Label_LanguageSelection.ModifyFg(StateType.Normal, MainWindow.TextOnBackgroundColor);
                LanguageKeyboardDialog_Label_KeyboardSelection.ModifyFg(StateType.Normal, MainWindow.TextOnBackgroundColor);
                LanguageKeyboardDialog_Label_KeyboardTest.ModifyFg(StateType.Normal, MainWindow.TextOnBackgroundColor);
                LanguageKeyboardDialog_WindowTitle.ModifyFg(StateType.Normal, MainWindow.TextOnBackgroundColor);
                LanguageKeyboardDialog_Frame.ShadowType = ShadowType.None;
            }

            if (LanguageHelper.MultipleLanguageSupport)
            {
                Gdk.Pixbuf image = UseLoginWindowTheme
                                   ? new Gdk.Pixbuf(Device.SharedResources.Images.KeyboardAndGlobeInWhite.AsSharedStream)
                                   : new Gdk.Pixbuf(Device.SharedResources.Images.KeyboardAndGlobeInBlack.AsSharedStream);
                // The keyboard-and-globe image is scaled wider (80x40) than the keyboard-only
                // image (50x40).
                LanguageKeyboardDialog_Image_LogoCompagny.Pixbuf = image.ScaleSimple(80, 40, Gdk.InterpType.Bilinear);
            }
            else
            {
                Gdk.Pixbuf image = UseLoginWindowTheme
                                   ? new Gdk.Pixbuf(Device.SharedResources.Images.KeyboardInWhite.AsSharedStream)
                                   : new Gdk.Pixbuf(Device.SharedResources.Images.KeyboardInBlack.AsSharedStream);
                LanguageKeyboardDialog_Image_LogoCompagny.Pixbuf = image.ScaleSimple(50, 40, Gdk.InterpType.Bilinear);
            }

            // This is a standalone dilaog, don't configure CloseButton with an event to close the window. Doing so before the show results
            // in a crash when we have different languages.
            this.Configure(LanguageKeyboardDialog_HButtonBox, LanguageKeyboardDialog_WindowTitle);

            if (LanguageHelper.MultipleLanguageSupport)
            {
                var languageCombobox = LanguageKeyboardDialog_Combobox_LanguageSelection;

                Language currentLanguage = LanguageHelper.GetCurrentLocale().Language;
                // Sets the Active row before the Changed handler is subscribed on the next line,
                // so showing the current language does not call ChangeLanguage.
                PopulateLanguageCombobox(currentLanguage);
                languageCombobox.Changed += OnComboBoxLanguageChanged;
            }
            else
            {
                // NoShowAll keeps these widgets hidden even if ShowAll is later called on the
                // dialog.
                LanguageKeyboardDialog_Combobox_LanguageSelection.NoShowAll = true;
                LanguageKeyboardDialog_Combobox_LanguageSelection.Hide();
                LanguageKeyboardDialog_Label_LanguageSelection.NoShowAll = true;
                LanguageKeyboardDialog_Label_LanguageSelection.Hide();
                // With a single language, selectedLanguage is fixed to the EnglishUS language so
                // the labels below still load text.
                selectedLanguage = LanguageHelper.EnglishUS.Language;
            }

            // Filled after the language box, and before its handler is attached, so restoring the
            // saved layout does not call ChangeLayout.
            PopulateKeyboardCombobox();
            LanguageKeyboardDialog_Combobox_KeyboardSelection.Changed += OnComboBoxKeyboardChanged;
            UpdateControlsToSelectedLanguage();

            //Because the dialog is sometimes created behind the screen, first time it shows up. The app might be still loading. We are forcing the
            // dialog to verify its size once the window is actually on the screen.
            this.VisibilityNotifyEvent += Handle_VisibilityNotifyEvent;
        }

        public bool UseLoginWindowTheme { get; private set; }

        #region Event Handlers

        /// <summary>
        /// Row indexes missing from languagesByIndex, such as -1 when no row is active, are
        /// ignored; otherwise the labels are refreshed, a matching keyboard is chosen, and only
        /// then is the global language changed if it differs from the locale read on entry.
        /// </summary>
        protected void OnComboBoxLanguageChanged(object sender, EventArgs e)
        {
            var currentLocale = LanguageHelper.GetCurrentLocale();

            int selectedIndex = LanguageKeyboardDialog_Combobox_LanguageSelection.Active;
            Language languageSelected;
            if (languagesByIndex.TryGetValue(selectedIndex, out languageSelected))
            {
                selectedLanguage = languageSelected;
                UpdateControlsToSelectedLanguage();
                UpdateKeyboardSelectionBasedOnLanguage();
                if (selectedLanguage != currentLocale.Language)
                {
                    LanguageHelper.ChangeLanguage(selectedLanguage, true);
                }
            }
        }

        protected void OnComboBoxKeyboardChanged(object sender, EventArgs e)
        {
            int selectedIndex = LanguageKeyboardDialog_Combobox_KeyboardSelection.Active;
            KeyboardLayoutDetails layoutSelected;
            // Rows with no mapped layout (Active -1, or a repeated layout, which gets a row but no
            // map entry) change nothing.
            if (keyboardLayoutsByIndex.TryGetValue(selectedIndex, out layoutSelected))
            {
                selectedKeyboard = layoutSelected;
                if (selectedKeyboard != currentLayout)
                {
                    KeyboardLayoutHelper.ChangeLayout(selectedKeyboard, true);
                    currentLayout = selectedKeyboard;
                    // The test entry is cleared so text typed with the previous layout does not
                    // remain.
                    LanguageKeyboardDialog_Entry_KeyboardTest.Text = string.Empty;
                }
            }
        }

        #endregion

        #region Methods

        protected override void CleanUp()
        {
            //No clean up of the color as it might affect other windows behind.
            if (LanguageHelper.MultipleLanguageSupport)
            {
                LanguageKeyboardDialog_Combobox_LanguageSelection.Changed -= OnComboBoxLanguageChanged;
            }

            LanguageKeyboardDialog_Combobox_KeyboardSelection.Changed -= OnComboBoxKeyboardChanged;

            base.CleanUp();
        }

        /// <summary>
        /// Compares against the label's plain Text, which holds the name without markup, so an
        /// unchanged name is not re-rendered; a null, empty or whitespace name clears the label.
        /// </summary>
        private void UpdateFriendlyName(string friendlyName)
        {
            if (friendlyName != LanguageKeyboardDialog_Label_FriendlyName.Text)
            {
                string markup = String.Empty;
                if (!String.IsNullOrWhiteSpace(friendlyName))
                {
                    markup = String.Format("<span size=\"x-large\">{0}</span>", System.Security.SecurityElement.Escape(friendlyName));
                }
                LanguageKeyboardDialog_Label_FriendlyName.Markup = markup;
            }
        }

        /// <summary>
        /// Skips variant layouts and stops at the first non-variant layout the loop meets whose
        /// Description starts with the language's enum name; setting Active there raises the
        /// keyboard combo box's Changed signal, so OnComboBoxKeyboardChanged applies the layout. If
        /// nothing matches, the keyboard selection stays as it was.
        /// </summary>
        private void UpdateKeyboardSelectionBasedOnLanguage()
        {
            string languageKeyboardDescriptionToFind = selectedLanguage.ToString();
            foreach (var layoutItem in keyboardLayoutsByIndex)
            {
                if (!layoutItem.Value.IsVariant)
                {
                    bool itemFound;
                    // For ENGLISH_US the match is the helper's DefaultLayout instead of a
                    // Description prefix.
                    if (selectedLanguage == Language.ENGLISH_US)
                    {
                        //MonoRuntime replaces any control char (in this example [&]) to a translate unicode char to be displayed as Gtk.Label. However, the Gtk.ComboBox does not allow in text items.
                        // To work around this case, the English US layout is hardcoded to be selected by default.
                        itemFound = (layoutItem.Value == KeyboardLayoutHelper.DefaultLayout);
                    }
                    else
                    {
                        itemFound = layoutItem.Value.Description.StartsWith(languageKeyboardDescriptionToFind);
                    }

                    if (itemFound)
                    {
                        LanguageKeyboardDialog_Combobox_KeyboardSelection.Active = layoutItem.Key;
                        selectedKeyboard = layoutItem.Value;
                        break;
                    }
                }
            }
        }

        private void Handle_VisibilityNotifyEvent(object o, VisibilityNotifyEventArgs args)
        {
            // Fully obscured notifications are ignored; the relabel runs again on each unobscured
            // or partially visible notification, not only the first.
            if (args.Event.State == Gdk.VisibilityState.Unobscured || args.Event.State == Gdk.VisibilityState.Partial)
            {
                //The window is ready to use to set or calculate the size.
                UpdateControlsToSelectedLanguage();
            }
        }

        /// <summary>
        /// Populates the language combo box. The list is by language as such it shows support.
        /// No dialect (fr-CA for example) is supported therefore will not be shown.
        /// </summary>
        /// <param name="currentLanguage"></param>
        private void PopulateLanguageCombobox(Language currentLanguage)
        {
            int languageIndex = 0;
            var languageEnumerations = System.Enum.GetValues(typeof(Language)) as Language[];

            List<Language> languageList = new List<Language>(languageEnumerations);
            // NOT_DETERMINED is not a choosable language and never gets a row.
            languageList.Remove(Language.NOT_DETERMINED);

            List<LocaleDetails> locales = LanguageHelper.SupportedLocales;
            Gtk.ListStore languageComboboxModel = new ListStore(typeof(string));
            foreach (Language language in languageList)
            {
                // Languages without a supported locale get no row and do not advance
                // languageIndex, so keys stay equal to row positions: if the second candidate has
                // no locale, the third becomes row 1.
                LocaleDetails localeDetail = locales.Find((c) => { return c.Language == language; });
                if (localeDetail != null)
                {
                    languageComboboxModel.AppendValues(localeDetail.LocalizedLanguageName);
                    if (!languagesByIndex.ContainsValue(language))
                    {
                        languagesByIndex.Add(languageIndex, language);
                    }
                    languageIndex++;
                }
            }

            LanguageKeyboardDialog_Combobox_LanguageSelection.Model = languageComboboxModel;

            // If the current language has no row, no row is made active and selectedLanguage keeps
            // its default value.
            foreach (var item in languagesByIndex)
            {
                if (currentLanguage == item.Value)
                {
                    LanguageKeyboardDialog_Combobox_LanguageSelection.Active = item.Key;
                    selectedLanguage = item.Value;
                    break;
                }
            }
        }

        private void PopulateKeyboardCombobox()
        {
            int layoutIndex = 0;
            Gtk.ListStore keyboardComboboxModel = new ListStore(typeof(string));
            // Every layout gets a row and advances layoutIndex, but a layout already in the map is
            // not added again, so with layouts A, B, A the rows are 0, 1, 2 and the map holds only
            // 0 to A and 1 to B.
            foreach (KeyboardLayoutDetails layout in KeyboardLayoutHelper.SupportedLayouts)
            {
                keyboardComboboxModel.AppendValues(layout.Description);
                if (!keyboardLayoutsByIndex.ContainsValue(layout))
                {
                    keyboardLayoutsByIndex.Add(layoutIndex, layout);
                }
                layoutIndex++;
            }
            LanguageKeyboardDialog_Combobox_KeyboardSelection.Model = keyboardComboboxModel;

            var defaultOsdKeyboard = MainWindow.Receiver.GetRxSettings().DefaultOSDKeyboard;
            //Call CurrentLayout directly as we need to find the actual active layout before reloading the translation
            KeyboardLayoutDetails savedLayout = KeyboardLayoutHelper.GetCurrentLayout(defaultOsdKeyboard);
            // currentLayout starts as the layout in effect, so the first user choice is compared
            // against it rather than against UnknownLayout.
            currentLayout = savedLayout;

            // If the saved layout is not among the supported ones, no row is made active and
            // selectedKeyboard stays UnknownLayout.
            foreach (var item in keyboardLayoutsByIndex)
            {
                if (savedLayout == item.Value)
                {
                    LanguageKeyboardDialog_Combobox_KeyboardSelection.Active = item.Key;
                    selectedKeyboard = savedLayout;
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing when the selected language has no locale name; otherwise reloads every
        /// visible string, passing the locale name with each key, and picks the window title key by
        /// whether several languages are supported.
        /// </summary>
        private void UpdateControlsToSelectedLanguage()
        {
            string localName = LanguageHelper.GetLocaleNameFromLanguage(selectedLanguage);
            if (!string.IsNullOrEmpty(localName))
            {
                LanguageKeyboardDialog_WindowTitle.Markup = (LanguageHelper.MultipleLanguageSupport) ?
                    StringHelper.LoadString("LanguageKeyboardDialog_Label_Title_MU", localName)
                    :
                    StringHelper.LoadString("LanguageKeyboardDialog_Label_Keyboard_Title_MU", localName);

                LanguageKeyboardDialog_Label_LanguageSelection.LabelProp = StringHelper.LoadString("LanguageKeyboardDialog_Label_Language", localName);
                LanguageKeyboardDialog_Label_KeyboardSelection.LabelProp = StringHelper.LoadString("LanguageKeyboardDialog_Label_KeyboardSelection", localName);
                LanguageKeyboardDialog_Label_KeyboardTest.LabelProp = StringHelper.LoadString("LanguageKeyboardDialog_Label_KeyboardTest", localName);
                // CloseButton is checked for null here and below because this method also runs
                // from the visibility handler and the language handler.
                if (CloseButton != null)
                {
                    CloseButton.Label = StringHelper.LoadString("Button_Close", localName);
                }
                // The product name is loaded without the locale name, as in the constructor.
                LanguageKeyboardDialog_Label_ProductName.LabelProp = StringHelper.LoadString("ManufacturerAndProductName");

                // Login-theme colors are applied again after the labels change; the entry and both
                // combo boxes are recolored every time.
                if (UseLoginWindowTheme)
                {
                    if (CloseButton != null)
                    {
                        CloseButton.SetColors();
                    }

                    LanguageKeyboardDialog_Combobox_LanguageSelection.SetColors();
                    LanguageKeyboardDialog_Combobox_KeyboardSelection.SetColors();
                    LanguageKeyboardDialog_Entry_KeyboardTest.SetColors();
                }

            }
        }
        #endregion
    }
}
