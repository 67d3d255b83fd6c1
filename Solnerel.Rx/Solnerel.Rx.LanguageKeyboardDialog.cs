/*
 * Declares every widget field of the dialog and builds the widget tree in Build: a frame holds a
 * centred alignment, which holds a vertical panel box with the header (logo beside product and
 * friendly name), a separator, the title label, a table of language, keyboard and test controls,
 * and the button box. Every field stays null until Build runs, so the constructor calls Build
 * before it touches any control. Build only sets placeholder text, spacing and packing. Localized
 * text, colours, images and combo models are applied afterwards by the constructor and
 * UpdateControlsToSelectedLanguage.
 */
namespace Solnerel.Rx
{
    public partial class LanguageKeyboardDialog
    {
        /// <summary>
        /// Under the login theme the constructor sets its ShadowType to None, so the outer border
        /// drawn from Build's Out value only appears with the default theme.
        /// </summary>
        private Gtk.Frame LanguageKeyboardDialog_Frame;
        private Gtk.Alignment LanguageKeyboardDialog_Alignment_Center;
        private Gtk.VBox LanguageKeyboardDialog_VBox_Panels;
        private Gtk.Alignment LanguageKeyboardDialog_Alignment_Header;
        private Gtk.HBox LanguageKeyboardDialog_HBox_Top;
        /// <summary>
        /// The image is created empty here; the constructor gives it a scaled pixbuf whose size
        /// depends on MultipleLanguageSupport.
        /// </summary>
        private Gtk.Image LanguageKeyboardDialog_Image_LogoCompagny;
        private Gtk.VBox LanguageKeyboardDialog_VBox_Name;
        private Gtk.Label LanguageKeyboardDialog_Label_ProductName;
        private Gtk.Label LanguageKeyboardDialog_Label_FriendlyName;
        /// <summary>
        /// The button box and the title label are handed to the base Configure call in the
        /// constructor, which is where buttons for this box come from.
        /// </summary>
        private Gtk.HButtonBox LanguageKeyboardDialog_HButtonBox;
        private Gtk.Table LanguageKeyboardDialog_Table;
        /// <summary>
        /// Both combo boxes get a one-column string ListStore from the constructor, and a row's
        /// index is the key used to look it up in languagesByIndex or keyboardLayoutsByIndex.
        /// </summary>
        private Gtk.ComboBoxText LanguageKeyboardDialog_Combobox_KeyboardSelection;
        private Gtk.ComboBoxText LanguageKeyboardDialog_Combobox_LanguageSelection;
        /// <summary>
        /// The keyboard handler empties this entry whenever a different layout is applied, so the
        /// user can retype to try the new layout.
        /// </summary>
        private Gtk.Entry LanguageKeyboardDialog_Entry_KeyboardTest;
        private Gtk.Label LanguageKeyboardDialog_Label_KeyboardSelection;
        private Gtk.Label LanguageKeyboardDialog_Label_KeyboardTest;
        private Gtk.Label LanguageKeyboardDialog_Label_LanguageSelection;
        /// <summary>
        /// The constructor and UpdateControlsToSelectedLanguage assign localized markup to this
        /// label, which replaces the "Title" placeholder set below.
        /// </summary>
        private Gtk.Label LanguageKeyboardDialog_WindowTitle;
        private Gtk.HSeparator LanguageKeyboardDialog_HSeparator_LangKeyboard;

        /// <summary>
        /// The Stetic designer builds the widget tree here. Labels set in this method are
        /// placeholders that the constructor and UpdateControlsToSelectedLanguage replace.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            this.Name = "Solnerel.Rx.LanguageKeyboardDialog";
            this.Title = Mono.Unix.Catalog.GetString("LanguageKeyboardDialog");
            // Centring only holds for the 554x404 default size; with the login theme the
            // constructor resizes the window to the screen and moves it to 0,0.
            this.WindowPosition = Gtk.WindowPosition.Center;
            // The window is undecorated, so the title is drawn by
            // LanguageKeyboardDialog_WindowTitle rather than the window manager.
            this.Decorated = false;

            this.LanguageKeyboardDialog_Frame = new Gtk.Frame();
            this.LanguageKeyboardDialog_Frame.Name = "LanguageKeyboardDialog_Frame";
            // An Out shadow draws a raised border around the panels.
            this.LanguageKeyboardDialog_Frame.ShadowType = Gtk.ShadowType.Out;
            this.LanguageKeyboardDialog_Frame.LabelYalign = 0F;

            // A zero scale keeps the panels at their natural size and centred, even when the
            // window is resized to fill the screen.
            this.LanguageKeyboardDialog_Alignment_Center = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
            this.LanguageKeyboardDialog_Alignment_Center.Name = "LanguageKeyboardDialog_Alignment_Center";

            this.LanguageKeyboardDialog_VBox_Panels = new Gtk.VBox();
            this.LanguageKeyboardDialog_VBox_Panels.Name = "LanguageKeyboardDialog_VBox_Panels";
            // The 6 pixel spacing is added between panels on top of each child's own padding.
            this.LanguageKeyboardDialog_VBox_Panels.Spacing = 6;

            // A zero scale keeps the header at its natural width, centred above the table.
            this.LanguageKeyboardDialog_Alignment_Header = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
            this.LanguageKeyboardDialog_Alignment_Header.Name = "LanguageKeyboardDialog_Alignment_Header";

            this.LanguageKeyboardDialog_HBox_Top = new Gtk.HBox();
            this.LanguageKeyboardDialog_HBox_Top.Name = "LanguageKeyboardDialog_HBox_Top";
            this.LanguageKeyboardDialog_HBox_Top.Spacing = 6;

            this.LanguageKeyboardDialog_Image_LogoCompagny = new Gtk.Image();
            this.LanguageKeyboardDialog_Image_LogoCompagny.Name = "LanguageKeyboardDialog_Image_LogoCompagny";
            this.LanguageKeyboardDialog_HBox_Top.Add(this.LanguageKeyboardDialog_Image_LogoCompagny);
            // The box indexer returns the packing properties of a child, and the cast to BoxChild
            // lets Position, Expand and Fill be set after Add.
            Gtk.Box.BoxChild logoChild = (Gtk.Box.BoxChild)this.LanguageKeyboardDialog_HBox_Top[this.LanguageKeyboardDialog_Image_LogoCompagny];
            logoChild.Position = 0;
            // With Expand and Fill false, the logo keeps the size of the 80x40 or 50x40 pixbuf the
            // constructor assigns.
            logoChild.Expand = false;
            logoChild.Fill = false;

            this.LanguageKeyboardDialog_VBox_Name = new Gtk.VBox();
            this.LanguageKeyboardDialog_VBox_Name.Name = "LanguageKeyboardDialog_VBox_Name";
            this.LanguageKeyboardDialog_VBox_Name.Spacing = 6;

            this.LanguageKeyboardDialog_Label_ProductName = new Gtk.Label();
            this.LanguageKeyboardDialog_Label_ProductName.Name = "LanguageKeyboardDialog_Label_ProductName";
            // The placeholder is replaced by the ManufacturerAndProductName string. Because
            // UseMarkup is true, any markup in that string is parsed rather than shown as text.
            this.LanguageKeyboardDialog_Label_ProductName.LabelProp = Mono.Unix.Catalog.GetString("<span size=\"x-large\"><b>labelProductName</b></span>");
            this.LanguageKeyboardDialog_Label_ProductName.UseMarkup = true;
            this.LanguageKeyboardDialog_VBox_Name.Add(this.LanguageKeyboardDialog_Label_ProductName);
            Gtk.Box.BoxChild productNameChild = (Gtk.Box.BoxChild)this.LanguageKeyboardDialog_VBox_Name[this.LanguageKeyboardDialog_Label_ProductName];
            productNameChild.Position = 0;
            productNameChild.Expand = false;
            productNameChild.Fill = false;

            this.LanguageKeyboardDialog_Label_FriendlyName = new Gtk.Label();
            this.LanguageKeyboardDialog_Label_FriendlyName.Name = "LanguageKeyboardDialog_Label_FriendlyName";
            // The constructor replaces this text with the escaped friendly name in an x-large
            // span. Because markup is parsed, escaping matters: a name such as "A&B" becomes
            // "A&amp;B", and unescaped it would fail to parse.
            this.LanguageKeyboardDialog_Label_FriendlyName.LabelProp = Mono.Unix.Catalog.GetString("Friendly name");
            this.LanguageKeyboardDialog_Label_FriendlyName.UseMarkup = true;
            this.LanguageKeyboardDialog_VBox_Name.Add(this.LanguageKeyboardDialog_Label_FriendlyName);
            Gtk.Box.BoxChild friendlyNameChild = (Gtk.Box.BoxChild)this.LanguageKeyboardDialog_VBox_Name[this.LanguageKeyboardDialog_Label_FriendlyName];
            friendlyNameChild.Position = 1;
            friendlyNameChild.Expand = false;
            friendlyNameChild.Fill = false;

            this.LanguageKeyboardDialog_HBox_Top.Add(this.LanguageKeyboardDialog_VBox_Name);
            Gtk.Box.BoxChild nameBoxChild = (Gtk.Box.BoxChild)this.LanguageKeyboardDialog_HBox_Top[this.LanguageKeyboardDialog_VBox_Name];
            // Position 1 places the name box to the right of the logo at position 0.
            nameBoxChild.Position = 1;
            nameBoxChild.Expand = false;
            nameBoxChild.Fill = false;
            // The padding separates the name text from the logo.
            nameBoxChild.Padding = 10u;

            this.LanguageKeyboardDialog_Alignment_Header.Add(this.LanguageKeyboardDialog_HBox_Top);
            this.LanguageKeyboardDialog_VBox_Panels.Add(this.LanguageKeyboardDialog_Alignment_Header);
            Gtk.Box.BoxChild headerChild = (Gtk.Box.BoxChild)this.LanguageKeyboardDialog_VBox_Panels[this.LanguageKeyboardDialog_Alignment_Header];
            headerChild.Position = 0;
            headerChild.Expand = false;
            headerChild.Fill = false;

            this.LanguageKeyboardDialog_HButtonBox = new Gtk.HButtonBox();
            this.LanguageKeyboardDialog_HButtonBox.Name = "LanguageKeyboardDialog_HButtonBox";
            // Spread gives the buttons equal spacing across the full width of the box.
            this.LanguageKeyboardDialog_HButtonBox.LayoutStyle = Gtk.ButtonBoxStyle.Spread;
            this.LanguageKeyboardDialog_VBox_Panels.Add(this.LanguageKeyboardDialog_HButtonBox);
            Gtk.Box.BoxChild buttonBoxChild = (Gtk.Box.BoxChild)this.LanguageKeyboardDialog_VBox_Panels[this.LanguageKeyboardDialog_HButtonBox];
            // Children packed at End are placed from the bottom upward in the order they are
            // added. From the top, the order is: header, separator, title, table, buttons.
            buttonBoxChild.PackType = Gtk.PackType.End;
            // Each Position matches the order the children were added: header 0, buttons 1, table
            // 2, title 3, separator 4. The packing order therefore stays the same as the add
            // order.
            buttonBoxChild.Position = 1;
            buttonBoxChild.Expand = false;
            buttonBoxChild.Fill = false;
            // The 10 pixel padding keeps the buttons apart from the table above.
            buttonBoxChild.Padding = 10u;

            // The table has 3 rows and 2 columns. Column 0 holds the labels and column 1 holds the
            // controls. Row 0 is language, row 1 is keyboard and row 2 is the test entry.
            this.LanguageKeyboardDialog_Table = new Gtk.Table(3u, 2u, false);
            this.LanguageKeyboardDialog_Table.Name = "LanguageKeyboardDialog_Table";
            // Six pixels separate the label column from the control column and each row from the
            // next.
            this.LanguageKeyboardDialog_Table.RowSpacing = 6u;
            this.LanguageKeyboardDialog_Table.ColumnSpacing = 6u;

            this.LanguageKeyboardDialog_Combobox_KeyboardSelection = new Gtk.ComboBoxText();
            this.LanguageKeyboardDialog_Combobox_KeyboardSelection.Name = "LanguageKeyboardDialog_Combobox_KeyboardSelection";
            this.LanguageKeyboardDialog_Table.Add(this.LanguageKeyboardDialog_Combobox_KeyboardSelection);
            Gtk.Table.TableChild keyboardComboChild = (Gtk.Table.TableChild)this.LanguageKeyboardDialog_Table[this.LanguageKeyboardDialog_Combobox_KeyboardSelection];
            // Attach values 1 to 2 for both rows and columns put the keyboard combo in row 1,
            // column 1.
            keyboardComboChild.TopAttach = 1u;
            keyboardComboChild.BottomAttach = 2u;
            keyboardComboChild.LeftAttach = 1u;
            keyboardComboChild.RightAttach = 2u;
            // Fill without Expand lets the control take the full width of its cell without giving
            // the table extra space, which matches the zero-scale centre alignment.
            keyboardComboChild.XOptions = Gtk.AttachOptions.Fill;
            keyboardComboChild.YOptions = Gtk.AttachOptions.Fill;

            this.LanguageKeyboardDialog_Combobox_LanguageSelection = new Gtk.ComboBoxText();
            this.LanguageKeyboardDialog_Combobox_LanguageSelection.Name = "LanguageKeyboardDialog_Combobox_LanguageSelection";
            this.LanguageKeyboardDialog_Table.Add(this.LanguageKeyboardDialog_Combobox_LanguageSelection);
            Gtk.Table.TableChild languageComboChild = (Gtk.Table.TableChild)this.LanguageKeyboardDialog_Table[this.LanguageKeyboardDialog_Combobox_LanguageSelection];
            // With no Top/BottomAttach set, the language combo takes the defaults 0 and 1, which
            // puts it in row 0.
            languageComboChild.LeftAttach = 1u;
            languageComboChild.RightAttach = 2u;
            // Fill makes the language combo as wide as the keyboard combo and the test entry in
            // the same column.
            languageComboChild.XOptions = Gtk.AttachOptions.Fill;
            languageComboChild.YOptions = Gtk.AttachOptions.Fill;

            this.LanguageKeyboardDialog_Entry_KeyboardTest = new Gtk.Entry();
            // The entry must be able to take focus so the user can type into it and check the
            // selected layout.
            this.LanguageKeyboardDialog_Entry_KeyboardTest.CanFocus = true;
            this.LanguageKeyboardDialog_Entry_KeyboardTest.Name = "LanguageKeyboardDialog_Entry_KeyboardTest";
            this.LanguageKeyboardDialog_Entry_KeyboardTest.IsEditable = true;
            // InvisibleChar only applies when Visibility is false, and the test entry leaves
            // Visibility at true, so typed text is shown.
            this.LanguageKeyboardDialog_Entry_KeyboardTest.InvisibleChar = '●';
            this.LanguageKeyboardDialog_Table.Add(this.LanguageKeyboardDialog_Entry_KeyboardTest);
            Gtk.Table.TableChild testEntryChild = (Gtk.Table.TableChild)this.LanguageKeyboardDialog_Table[this.LanguageKeyboardDialog_Entry_KeyboardTest];
            // Rows 2 to 3 put the test entry in the last row, under the keyboard combo.
            testEntryChild.TopAttach = 2u;
            testEntryChild.BottomAttach = 3u;
            testEntryChild.LeftAttach = 1u;
            testEntryChild.RightAttach = 2u;
            testEntryChild.XOptions = Gtk.AttachOptions.Fill;
            testEntryChild.YOptions = Gtk.AttachOptions.Fill;

            this.LanguageKeyboardDialog_Label_KeyboardSelection = new Gtk.Label();
            this.LanguageKeyboardDialog_Label_KeyboardSelection.Name = "LanguageKeyboardDialog_Label_KeyboardSelection";
            // This placeholder is replaced by the LanguageKeyboardDialog_Label_KeyboardSelection
            // string loaded for the selected locale.
            this.LanguageKeyboardDialog_Label_KeyboardSelection.LabelProp = Mono.Unix.Catalog.GetString("Keyboard:");
            this.LanguageKeyboardDialog_Table.Add(this.LanguageKeyboardDialog_Label_KeyboardSelection);
            Gtk.Table.TableChild keyboardLabelChild = (Gtk.Table.TableChild)this.LanguageKeyboardDialog_Table[this.LanguageKeyboardDialog_Label_KeyboardSelection];
            // Left and right attach are left at their defaults, so the label sits in column 0,
            // next to the keyboard combo.
            keyboardLabelChild.TopAttach = 1u;
            keyboardLabelChild.BottomAttach = 2u;
            keyboardLabelChild.XOptions = Gtk.AttachOptions.Fill;
            keyboardLabelChild.YOptions = Gtk.AttachOptions.Fill;

            this.LanguageKeyboardDialog_Label_KeyboardTest = new Gtk.Label();
            this.LanguageKeyboardDialog_Label_KeyboardTest.Name = "LanguageKeyboardDialog_Label_KeyboardTest";
            // UpdateControlsToSelectedLanguage replaces this placeholder each time the language or
            // the window visibility changes.
            this.LanguageKeyboardDialog_Label_KeyboardTest.LabelProp = Mono.Unix.Catalog.GetString("Test keyboard:");
            this.LanguageKeyboardDialog_Table.Add(this.LanguageKeyboardDialog_Label_KeyboardTest);
            Gtk.Table.TableChild testLabelChild = (Gtk.Table.TableChild)this.LanguageKeyboardDialog_Table[this.LanguageKeyboardDialog_Label_KeyboardTest];
            testLabelChild.TopAttach = 2u;
            testLabelChild.BottomAttach = 3u;
            testLabelChild.XOptions = Gtk.AttachOptions.Fill;
            testLabelChild.YOptions = Gtk.AttachOptions.Fill;

            this.LanguageKeyboardDialog_Label_LanguageSelection = new Gtk.Label();
            this.LanguageKeyboardDialog_Label_LanguageSelection.Name = "LanguageKeyboardDialog_Label_LanguageSelection";
            // With a single language the constructor hides this label and the language combo,
            // which leaves row 0 empty.
            this.LanguageKeyboardDialog_Label_LanguageSelection.LabelProp = Mono.Unix.Catalog.GetString("Language:");
            this.LanguageKeyboardDialog_Table.Add(this.LanguageKeyboardDialog_Label_LanguageSelection);
            Gtk.Table.TableChild languageLabelChild = (Gtk.Table.TableChild)this.LanguageKeyboardDialog_Table[this.LanguageKeyboardDialog_Label_LanguageSelection];
            // With no attach values set, the language label uses the defaults, which puts it in
            // row 0, column 0.
            languageLabelChild.XOptions = Gtk.AttachOptions.Fill;
            languageLabelChild.YOptions = Gtk.AttachOptions.Fill;

            this.LanguageKeyboardDialog_VBox_Panels.Add(this.LanguageKeyboardDialog_Table);
            Gtk.Box.BoxChild tableChild = (Gtk.Box.BoxChild)this.LanguageKeyboardDialog_VBox_Panels[this.LanguageKeyboardDialog_Table];
            // PackType End with Position 2 puts the table directly above the button box.
            tableChild.PackType = Gtk.PackType.End;
            tableChild.Position = 2;
            tableChild.Expand = false;
            tableChild.Fill = false;
            // The 10 pixel padding separates the table from the title and the buttons.
            tableChild.Padding = 10u;

            this.LanguageKeyboardDialog_WindowTitle = new Gtk.Label();
            this.LanguageKeyboardDialog_WindowTitle.Name = "LanguageKeyboardDialog_WindowTitle";
            // The placeholder is parsed as markup; the constructor later assigns the _MU title
            // strings through the Markup property.
            this.LanguageKeyboardDialog_WindowTitle.LabelProp = Mono.Unix.Catalog.GetString("Title");
            this.LanguageKeyboardDialog_WindowTitle.UseMarkup = true;
            this.LanguageKeyboardDialog_VBox_Panels.Add(this.LanguageKeyboardDialog_WindowTitle);
            Gtk.Box.BoxChild titleChild = (Gtk.Box.BoxChild)this.LanguageKeyboardDialog_VBox_Panels[this.LanguageKeyboardDialog_WindowTitle];
            titleChild.PackType = Gtk.PackType.End;
            // Position 3 puts the title above the table and below the separator.
            titleChild.Position = 3;
            titleChild.Expand = false;
            titleChild.Fill = false;
            titleChild.Padding = 10u;

            // The separator is the last child packed at End, so it sits highest among those
            // children, directly under the header.
            this.LanguageKeyboardDialog_HSeparator_LangKeyboard = new Gtk.HSeparator();
            this.LanguageKeyboardDialog_HSeparator_LangKeyboard.Name = "LanguageKeyboardDialog_HSeparator_LangKeyboard";
            this.LanguageKeyboardDialog_VBox_Panels.Add(this.LanguageKeyboardDialog_HSeparator_LangKeyboard);
            Gtk.Box.BoxChild separatorChild = (Gtk.Box.BoxChild)this.LanguageKeyboardDialog_VBox_Panels[this.LanguageKeyboardDialog_HSeparator_LangKeyboard];
            separatorChild.PackType = Gtk.PackType.End;
            separatorChild.Position = 4;
            separatorChild.Expand = false;
            separatorChild.Fill = false;
            // The 10 pixel padding adds space between the separator and the header above and the
            // title below.
            separatorChild.Padding = 10u;

            // The nesting is window, frame, centre alignment, then panel box. Each level must be
            // added before the next outer Add so the whole tree is attached.
            this.LanguageKeyboardDialog_Alignment_Center.Add(this.LanguageKeyboardDialog_VBox_Panels);
            this.LanguageKeyboardDialog_Frame.Add(this.LanguageKeyboardDialog_Alignment_Center);
            this.Add(this.LanguageKeyboardDialog_Frame);
            // Only the child tree is shown here and the window is hidden, so the caller decides
            // when the dialog appears.
            if (this.Child != null)
            {
                // ShowAll runs before the constructor sets NoShowAll, so the language controls are
                // already visible at this point. For that reason the constructor hides them
                // explicitly.
                this.Child.ShowAll();
            }
            // This 554x404 default size is replaced by the full-screen resize when the login theme
            // is used.
            this.DefaultWidth = 554;
            // The default size only matters while the window has not been resized; the login theme
            // replaces it before the dialog is first shown.
            this.DefaultHeight = 404;
            // Hiding here keeps the dialog off screen while the constructor changes sizes, labels
            // and combo models.
            this.Hide();
        }
    }
}
