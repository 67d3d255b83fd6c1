/*
 * Builds the widget tree for the mode-selection window: an undecorated, non-resizable window
 * centered on screen, holding a 1024x720 alignment that centers a 7-row, 2-column table. From top
 * to bottom the rows hold the product name, the friendly name, a separator, the page title, the
 * Networked and Point-to-Point headings side by side, their detail row, and the language and
 * keyboard button across both columns. Each widget is created, named, given catalog-translated
 * text, added to the table, and then placed through its Table.TableChild attach values. The
 * constructor in the other part of the class calls Build first and restyles the result afterwards.
 */
namespace Solnerel.Rx
{
  public partial class ChooseOperationalMode
  {
    /// <summary>
    /// Outer container that centers the table and requests the full 1024x720 area.
    /// </summary>
    private Gtk.Alignment ChooseOperationalMode_Alignment;

    /// <summary>
    /// Layout grid; widgets are placed by their row and column attach values, not by the order in
    /// which they are added.
    /// </summary>
    private Gtk.Table ChooseOperationalMode_Table_ConfigChoice;

    /// <summary>
    /// Centers the language button inside the bottom row without stretching it.
    /// </summary>
    private Gtk.Alignment alignment1;

    private Gtk.Button ChooseOperationalMode_Button_LanguageKeyboardSettings;

    /// <summary>
    /// Shares its table cell with ChooseOperationalMode_Label_PointToPoint; ConfigureP2PControls
    /// keeps only one of the two visible.
    /// </summary>
    private Gtk.Button ChooseOperationalMode_Button_PointToPoint;

    private Gtk.HSeparator ChooseOperationalMode_HSeparator_ConfigChoice;

    private Gtk.Label ChooseOperationalMode_Label_FriendlyNameConfigChoice;

    private Gtk.Label ChooseOperationalMode_Label_NetworkTitle_MU;

    private Gtk.Label ChooseOperationalMode_Label_NetworkWaitConfig;

    private Gtk.Label ChooseOperationalMode_Label_PointToPoint;

    private Gtk.Label ChooseOperationalMode_Label_PointToPointTitle_MU;

    /// <summary>
    /// Holds placeholder markup until UpdateControls sets the product name.
    /// </summary>
    private Gtk.Label ChooseOperationalMode_Label_ProductNameConfigChoice;

    private Gtk.Label ChooseOperationalMode_Label_TitleFirstConfig_MU;

    protected virtual void Build()
    {
      // Initializes Stetic GUI support for this window before any widget is created.
      Stetic.Gui.Initialize(this);
      // Widget Solnerel.Rx.ChooseOperationalMode
      this.Name = "Solnerel.Rx.ChooseOperationalMode";
      // The title passes through Mono.Unix.Catalog.GetString for translation.
      this.Title = Mono.Unix.Catalog.GetString("ChooseOperationalMode");
      this.WindowPosition = Gtk.WindowPosition.Center;
      this.Resizable = false;
      this.Decorated = false;
      // Container child Solnerel.Rx.ChooseOperationalMode.Gtk.Container+ContainerChild
      this.ChooseOperationalMode_Alignment = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
      // Alignment(0.5, 0.5, 0, 0) centers its child at natural size, while these requests reserve
      // a 1024x720 area that matches DefaultWidth and DefaultHeight set at the end.
      this.ChooseOperationalMode_Alignment.WidthRequest = 1024;
      this.ChooseOperationalMode_Alignment.HeightRequest = 720;
      this.ChooseOperationalMode_Alignment.Name = "ChooseOperationalMode_Alignment";
      // Container child ChooseOperationalMode_Alignment.Gtk.Container+ContainerChild
      this.ChooseOperationalMode_Table_ConfigChoice = new Gtk.Table(7, 2, false);
      // The table was created non-homogeneous, so rows and columns size to their contents; 6
      // pixels separate rows and columns, though the constructor later widens column spacing to
      // 150.
      this.ChooseOperationalMode_Table_ConfigChoice.Name = "ChooseOperationalMode_Table_ConfigChoice";
      this.ChooseOperationalMode_Table_ConfigChoice.RowSpacing = 6;
      this.ChooseOperationalMode_Table_ConfigChoice.ColumnSpacing = 6;
      // Container child ChooseOperationalMode_Table_ConfigChoice.Gtk.Table+TableChild
      this.alignment1 = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
      this.alignment1.Name = "alignment1";
      // Container child alignment1.Gtk.Container+ContainerChild
      this.ChooseOperationalMode_Button_LanguageKeyboardSettings = new Gtk.Button();
      // Focusable here, but the constructor turns focus off for this button.
      this.ChooseOperationalMode_Button_LanguageKeyboardSettings.CanFocus = true;
      this.ChooseOperationalMode_Button_LanguageKeyboardSettings.Name = "ChooseOperationalMode_Button_LanguageKeyboardSettings";
      // UseUnderline makes an underscore in the label a mnemonic marker, as in the point-to-point
      // button's "Enable _Point-to-Point".
      this.ChooseOperationalMode_Button_LanguageKeyboardSettings.UseUnderline = true;
      this.ChooseOperationalMode_Button_LanguageKeyboardSettings.Relief = Gtk.ReliefStyle.None;
      // Default text; UpdateControls swaps in the keyboard-settings string when only one language
      // is supported.
      this.ChooseOperationalMode_Button_LanguageKeyboardSettings.Label = Mono.Unix.Catalog.GetString("Language and keyboard settings");
      this.alignment1.Add(this.ChooseOperationalMode_Button_LanguageKeyboardSettings);
      this.ChooseOperationalMode_Table_ConfigChoice.Add(this.alignment1);
      // Indexing the table with a child returns its packing record; a plain Add attaches at row 0
      // and column 0, so these values move the alignment to row 6 (TopAttach 6 to BottomAttach 7),
      // spanning columns 0 to 2, that is, both columns.
      Gtk.Table.TableChild languageAlignmentChild = (Gtk.Table.TableChild)this.ChooseOperationalMode_Table_ConfigChoice[this.alignment1];
      languageAlignmentChild.TopAttach = 6;
      languageAlignmentChild.BottomAttach = 7;
      languageAlignmentChild.RightAttach = 2;
      // Adds 10 pixels above and below the button row.
      languageAlignmentChild.YPadding = 10;
      languageAlignmentChild.XOptions = Gtk.AttachOptions.Fill;
      languageAlignmentChild.YOptions = Gtk.AttachOptions.Fill;
      // Container child ChooseOperationalMode_Table_ConfigChoice.Gtk.Table+TableChild
      this.ChooseOperationalMode_Button_PointToPoint = new Gtk.Button();
      this.ChooseOperationalMode_Button_PointToPoint.Name = "ChooseOperationalMode_Button_PointToPoint";
      this.ChooseOperationalMode_Button_PointToPoint.UseUnderline = true;
      // Clicking this button does not take keyboard focus.
      this.ChooseOperationalMode_Button_PointToPoint.FocusOnClick = false;
      this.ChooseOperationalMode_Button_PointToPoint.Relief = Gtk.ReliefStyle.None;
      this.ChooseOperationalMode_Button_PointToPoint.Label = Mono.Unix.Catalog.GetString("Enable _Point-to-Point");
      // Empty image placeholder; the constructor replaces it with the point-to-point picture
      // scaled to 125x50.
      Gtk.Image pointToPointImage = new Gtk.Image();
      this.ChooseOperationalMode_Button_PointToPoint.Image = pointToPointImage;
      this.ChooseOperationalMode_Table_ConfigChoice.Add(this.ChooseOperationalMode_Button_PointToPoint);
      Gtk.Table.TableChild pointToPointButtonChild = (Gtk.Table.TableChild)this.ChooseOperationalMode_Table_ConfigChoice[this.ChooseOperationalMode_Button_PointToPoint];
      // Row 5, column 1, the same cell as ChooseOperationalMode_Label_PointToPoint, so hiding one
      // and showing the other swaps what appears there.
      pointToPointButtonChild.TopAttach = 5;
      pointToPointButtonChild.BottomAttach = 6;
      pointToPointButtonChild.LeftAttach = 1;
      pointToPointButtonChild.RightAttach = 2;
      pointToPointButtonChild.XOptions = Gtk.AttachOptions.Fill;
      pointToPointButtonChild.YOptions = Gtk.AttachOptions.Fill;
      // Container child ChooseOperationalMode_Table_ConfigChoice.Gtk.Table+TableChild
      this.ChooseOperationalMode_HSeparator_ConfigChoice = new Gtk.HSeparator();
      this.ChooseOperationalMode_HSeparator_ConfigChoice.Name = "ChooseOperationalMode_HSeparator_ConfigChoice";
      this.ChooseOperationalMode_Table_ConfigChoice.Add(this.ChooseOperationalMode_HSeparator_ConfigChoice);
      Gtk.Table.TableChild separatorChild = (Gtk.Table.TableChild)this.ChooseOperationalMode_Table_ConfigChoice[this.ChooseOperationalMode_HSeparator_ConfigChoice];
      // Row 2 across both columns; XPadding 150 shortens the line by 150 pixels on each side, and
      // YPadding 30 adds vertical space around it.
      separatorChild.TopAttach = 2;
      separatorChild.BottomAttach = 3;
      separatorChild.RightAttach = 2;
      separatorChild.XPadding = 150;
      separatorChild.YPadding = 30;
      separatorChild.XOptions = Gtk.AttachOptions.Fill;
      separatorChild.YOptions = Gtk.AttachOptions.Fill;
      // Container child ChooseOperationalMode_Table_ConfigChoice.Gtk.Table+TableChild
      this.ChooseOperationalMode_Label_FriendlyNameConfigChoice = new Gtk.Label();
      this.ChooseOperationalMode_Label_FriendlyNameConfigChoice.Name = "ChooseOperationalMode_Label_FriendlyNameConfigChoice";
      // Placeholder text, centered and parsed as markup.
      this.ChooseOperationalMode_Label_FriendlyNameConfigChoice.LabelProp = Mono.Unix.Catalog.GetString("Friendly name");
      this.ChooseOperationalMode_Label_FriendlyNameConfigChoice.UseMarkup = true;
      this.ChooseOperationalMode_Label_FriendlyNameConfigChoice.Justify = Gtk.Justification.Center;
      this.ChooseOperationalMode_Table_ConfigChoice.Add(this.ChooseOperationalMode_Label_FriendlyNameConfigChoice);
      Gtk.Table.TableChild friendlyNameChild = (Gtk.Table.TableChild)this.ChooseOperationalMode_Table_ConfigChoice[this.ChooseOperationalMode_Label_FriendlyNameConfigChoice];
      // Row 1 across both columns, directly under the product name.
      friendlyNameChild.TopAttach = 1;
      friendlyNameChild.BottomAttach = 2;
      friendlyNameChild.RightAttach = 2;
      friendlyNameChild.XOptions = Gtk.AttachOptions.Fill;
      friendlyNameChild.YOptions = Gtk.AttachOptions.Fill;
      // Container child ChooseOperationalMode_Table_ConfigChoice.Gtk.Table+TableChild
      this.ChooseOperationalMode_Label_NetworkTitle_MU = new Gtk.Label();
      this.ChooseOperationalMode_Label_NetworkTitle_MU.Name = "ChooseOperationalMode_Label_NetworkTitle_MU";
      // The Pango markup gives a large bold heading; it renders as markup because UseMarkup is set
      // true.
      this.ChooseOperationalMode_Label_NetworkTitle_MU.LabelProp = Mono.Unix.Catalog.GetString("<span size=\"large\"><b>Networked</b></span>");
      this.ChooseOperationalMode_Label_NetworkTitle_MU.UseMarkup = true;
      this.ChooseOperationalMode_Table_ConfigChoice.Add(this.ChooseOperationalMode_Label_NetworkTitle_MU);
      Gtk.Table.TableChild networkTitleChild = (Gtk.Table.TableChild)this.ChooseOperationalMode_Table_ConfigChoice[this.ChooseOperationalMode_Label_NetworkTitle_MU];
      // Row 4, column 0 (LeftAttach and RightAttach keep their defaults of 0 and 1), beside the
      // Point-to-Point heading in column 1.
      networkTitleChild.TopAttach = 4;
      networkTitleChild.BottomAttach = 5;
      networkTitleChild.XOptions = Gtk.AttachOptions.Fill;
      networkTitleChild.YOptions = Gtk.AttachOptions.Fill;
      // Container child ChooseOperationalMode_Table_ConfigChoice.Gtk.Table+TableChild
      this.ChooseOperationalMode_Label_NetworkWaitConfig = new Gtk.Label();
      this.ChooseOperationalMode_Label_NetworkWaitConfig.Name = "ChooseOperationalMode_Label_NetworkWaitConfig";
      this.ChooseOperationalMode_Label_NetworkWaitConfig.LabelProp = Mono.Unix.Catalog.GetString("Requires administrator configuration.");
      // Wrap lets the administrator-configuration note break across lines within column 0.
      this.ChooseOperationalMode_Label_NetworkWaitConfig.Wrap = true;
      this.ChooseOperationalMode_Table_ConfigChoice.Add(this.ChooseOperationalMode_Label_NetworkWaitConfig);
      Gtk.Table.TableChild networkWaitChild = (Gtk.Table.TableChild)this.ChooseOperationalMode_Table_ConfigChoice[this.ChooseOperationalMode_Label_NetworkWaitConfig];
      // Row 5, column 0, level with the point-to-point button or label.
      networkWaitChild.TopAttach = 5;
      networkWaitChild.BottomAttach = 6;
      networkWaitChild.XOptions = Gtk.AttachOptions.Fill;
      networkWaitChild.YOptions = Gtk.AttachOptions.Fill;
      // Container child ChooseOperationalMode_Table_ConfigChoice.Gtk.Table+TableChild
      this.ChooseOperationalMode_Label_PointToPoint = new Gtk.Label();
      this.ChooseOperationalMode_Label_PointToPoint.Name = "ChooseOperationalMode_Label_PointToPoint";
      // When ConfigureP2PControls shows this label, it also turns on word wrapping and sets its
      // color.
      this.ChooseOperationalMode_Label_PointToPoint.LabelProp = Mono.Unix.Catalog.GetString("Text P2P");
      this.ChooseOperationalMode_Label_PointToPoint.Justify = Gtk.Justification.Center;
      this.ChooseOperationalMode_Table_ConfigChoice.Add(this.ChooseOperationalMode_Label_PointToPoint);
      Gtk.Table.TableChild pointToPointLabelChild = (Gtk.Table.TableChild)this.ChooseOperationalMode_Table_ConfigChoice[this.ChooseOperationalMode_Label_PointToPoint];
      // Row 5, column 1, overlapping the point-to-point button's cell.
      pointToPointLabelChild.TopAttach = 5;
      pointToPointLabelChild.BottomAttach = 6;
      pointToPointLabelChild.LeftAttach = 1;
      pointToPointLabelChild.RightAttach = 2;
      pointToPointLabelChild.XOptions = Gtk.AttachOptions.Fill;
      pointToPointLabelChild.YOptions = Gtk.AttachOptions.Fill;
      // Container child ChooseOperationalMode_Table_ConfigChoice.Gtk.Table+TableChild
      this.ChooseOperationalMode_Label_PointToPointTitle_MU = new Gtk.Label();
      this.ChooseOperationalMode_Label_PointToPointTitle_MU.Name = "ChooseOperationalMode_Label_PointToPointTitle_MU";
      this.ChooseOperationalMode_Label_PointToPointTitle_MU.LabelProp = Mono.Unix.Catalog.GetString("<span size=\"large\"><b>Point-to-Point</b></span>");
      this.ChooseOperationalMode_Label_PointToPointTitle_MU.UseMarkup = true;
      this.ChooseOperationalMode_Table_ConfigChoice.Add(this.ChooseOperationalMode_Label_PointToPointTitle_MU);
      Gtk.Table.TableChild pointToPointTitleChild = (Gtk.Table.TableChild)this.ChooseOperationalMode_Table_ConfigChoice[this.ChooseOperationalMode_Label_PointToPointTitle_MU];
      // Row 4, column 1, in the same row as the Networked heading.
      pointToPointTitleChild.TopAttach = 4;
      pointToPointTitleChild.BottomAttach = 5;
      pointToPointTitleChild.LeftAttach = 1;
      pointToPointTitleChild.RightAttach = 2;
      pointToPointTitleChild.XOptions = Gtk.AttachOptions.Fill;
      pointToPointTitleChild.YOptions = Gtk.AttachOptions.Fill;
      // Container child ChooseOperationalMode_Table_ConfigChoice.Gtk.Table+TableChild
      this.ChooseOperationalMode_Label_ProductNameConfigChoice = new Gtk.Label();
      this.ChooseOperationalMode_Label_ProductNameConfigChoice.Name = "ChooseOperationalMode_Label_ProductNameConfigChoice";
      // This placeholder markup is overwritten with MainWindow.ProductName by UpdateControls.
      this.ChooseOperationalMode_Label_ProductNameConfigChoice.LabelProp = Mono.Unix.Catalog.GetString("<span size=\"x-large\"><b>labelProductName</b></span>");
      this.ChooseOperationalMode_Label_ProductNameConfigChoice.UseMarkup = true;
      this.ChooseOperationalMode_Label_ProductNameConfigChoice.Justify = Gtk.Justification.Center;
      this.ChooseOperationalMode_Table_ConfigChoice.Add(this.ChooseOperationalMode_Label_ProductNameConfigChoice);
      Gtk.Table.TableChild productNameChild = (Gtk.Table.TableChild)this.ChooseOperationalMode_Table_ConfigChoice[this.ChooseOperationalMode_Label_ProductNameConfigChoice];
      // Only RightAttach is changed, so the label keeps TopAttach 0 and BottomAttach 1, placing it
      // in row 0 across both columns.
      productNameChild.RightAttach = 2;
      productNameChild.XOptions = Gtk.AttachOptions.Fill;
      productNameChild.YOptions = Gtk.AttachOptions.Fill;
      // Container child ChooseOperationalMode_Table_ConfigChoice.Gtk.Table+TableChild
      this.ChooseOperationalMode_Label_TitleFirstConfig_MU = new Gtk.Label();
      this.ChooseOperationalMode_Label_TitleFirstConfig_MU.Name = "ChooseOperationalMode_Label_TitleFirstConfig_MU";
      // Ypad adds 10 pixels above and below the title text.
      this.ChooseOperationalMode_Label_TitleFirstConfig_MU.Ypad = 10;
      this.ChooseOperationalMode_Label_TitleFirstConfig_MU.LabelProp = Mono.Unix.Catalog.GetString("<span size=\"x-large\"><b>Select the operation mode</b></span>");
      this.ChooseOperationalMode_Label_TitleFirstConfig_MU.UseMarkup = true;
      this.ChooseOperationalMode_Label_TitleFirstConfig_MU.Justify = Gtk.Justification.Center;
      this.ChooseOperationalMode_Table_ConfigChoice.Add(this.ChooseOperationalMode_Label_TitleFirstConfig_MU);
      Gtk.Table.TableChild titleChild = (Gtk.Table.TableChild)this.ChooseOperationalMode_Table_ConfigChoice[this.ChooseOperationalMode_Label_TitleFirstConfig_MU];
      // Row 3 across both columns, between the separator and the two section headings.
      titleChild.TopAttach = 3;
      titleChild.BottomAttach = 4;
      titleChild.RightAttach = 2;
      titleChild.XOptions = Gtk.AttachOptions.Fill;
      titleChild.YOptions = Gtk.AttachOptions.Fill;
      // The table goes into the centering alignment, which then becomes the window's single child.
      this.ChooseOperationalMode_Alignment.Add(this.ChooseOperationalMode_Table_ConfigChoice);
      this.Add(this.ChooseOperationalMode_Alignment);
      // ShowAll makes every descendant visible, including both the point-to-point button and its
      // label; ConfigureP2PControls later hides one of them.
      if (this.Child != null)
      {
        this.Child.ShowAll();
      }
      // The default size matches the 1024x720 requested for the alignment.
      this.DefaultWidth = 1024;
      this.DefaultHeight = 720;
      // The window itself ends hidden, even though its children were made visible above.
      this.Hide();
    }
  }
}
