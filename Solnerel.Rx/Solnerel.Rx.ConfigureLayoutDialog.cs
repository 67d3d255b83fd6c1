/*
 * Builds the dialog's widget tree in code: a borderless, centered window holding a frame around a
 * seven-row, one-column table. From top to bottom, its rows hold the title label, the layout
 * combo, the seamless-mouse notice, a frame of four monitor cells, an empty alignment, the
 * completion warning and the button box. Each monitor cell nests an image inside an event box
 * inside a frame, placed in columns 0 to 3 of a one-row table. Build shows the whole tree, then
 * hides the warning label and the window itself.
 */
namespace Solnerel.Rx
{
	public partial class ConfigureLayoutDialog
	{
		private Gtk.Frame ConfigureDialog_Frame;
		private Gtk.Table ConfigureDialog_Table;
		/// <summary>
		/// Empty when built; the constructor passes it, with the source frame, to DragDropLayout.
		/// </summary>
		private Gtk.Alignment ConfigureDialog_Alignment;
		private Gtk.HButtonBox ConfigureDialog_ButtonBox;
		/// <summary>
		/// Holds the four monitor cells; the constructor passes it to DragDropLayout.
		/// </summary>
		private Gtk.Frame ConfigureDialog_Frame_SourceEventbox;
		private Gtk.Table ConfigureDialog_Table_SourceEventbox;
		private Gtk.Frame ConfigureDialog_Frame_1;
		/// <summary>
		/// This event box and the image below it get "0" appended to their names in the
		/// constructor, so all four cells end up with names ending in 0 to 3.
		/// </summary>
		private Gtk.EventBox ConfigureDialog_EventBox_SourceEventBox;
		private Gtk.Image ConfigureDialog_Image_Monitor;
		private Gtk.Frame ConfigureDialog_Frame_2;
		private Gtk.EventBox ConfigureDialog_EventBox_SourceEventBox1;
		private Gtk.Image ConfigureDialog_Image_Monitor1;
		private Gtk.Frame ConfigureDialog_Frame_3;
		private Gtk.EventBox ConfigureDialog_EventBox_SourceEventBox2;
		private Gtk.Image ConfigureDialog_Image_Monitor2;
		private Gtk.Frame ConfigureDialog_Frame_4;
		private Gtk.EventBox ConfigureDialog_EventBox_SourceEventBox3;
		private Gtk.Image ConfigureDialog_Image_Monitor3;
		private Gtk.Label ConfigureDialog_Label_SeamlessMouseCompatibilityMessage;
		/// <summary>
		/// Hidden at the end of Build and marked NoShowAll by the constructor; only OnButtonClicked
		/// shows it, when OK is pressed on an incomplete grid.
		/// </summary>
		private Gtk.Label ConfigureDialog_Label_WarningCompleteLayout_MU;
		private Gtk.Label ConfigureDialog_Label_WindowTitle;
		/// <summary>
		/// Left empty here; PopulateCombobox fills it.
		/// </summary>
		private Gtk.ComboBoxText ConfigureLayoutDialog_Combobox_Layouts;

		/// <summary>
		/// Called once from the constructor; every widget field above is assigned here, so any code
		/// that touches them must run after it.
		/// </summary>
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);

			this.Name = "Solnerel.Rx.ConfigureLayoutDialog";
			// Catalog.GetString looks up a translation of the text and returns the text itself
			// when none exists; the same lookup is used for every visible string below.
			this.Title = Mono.Unix.Catalog.GetString("ConfigureLayoutDialog");
			this.WindowPosition = Gtk.WindowPosition.Center;
			// With no window-manager decoration, the title is shown by
			// ConfigureDialog_Label_WindowTitle, which the constructor passes to Configure.
			this.Decorated = false;

			this.ConfigureDialog_Frame = new Gtk.Frame();
			this.ConfigureDialog_Frame.Name = "ConfigureDialog_Frame";
			this.ConfigureDialog_Frame.ShadowType = Gtk.ShadowType.Out;
			this.ConfigureDialog_Frame.LabelYalign = 0f;

			// Gtk.Table takes rows first: 7 rows by 1 column, with cells not forced to equal size.
			this.ConfigureDialog_Table = new Gtk.Table(7u, 1u, false);
			this.ConfigureDialog_Table.Name = "ConfigureDialog_Table";
			this.ConfigureDialog_Table.RowSpacing = 6u;
			this.ConfigureDialog_Table.ColumnSpacing = 6u;
			this.ConfigureDialog_Table.BorderWidth = 14u;

			// Scale factors of 0 keep its child at natural size, centered by the 0.5 alignments,
			// rather than stretched.
			this.ConfigureDialog_Alignment = new Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
			this.ConfigureDialog_Alignment.Name = "ConfigureDialog_Alignment";
			// Table.Add attaches a child at row 0, column 0 with default options; the TableChild
			// taken from the indexer then moves it, here to row 4.
			this.ConfigureDialog_Table.Add(this.ConfigureDialog_Alignment);
			Gtk.Table.TableChild alignmentChild = (Gtk.Table.TableChild)this.ConfigureDialog_Table[this.ConfigureDialog_Alignment];
			alignmentChild.TopAttach = 4u;
			alignmentChild.BottomAttach = 5u;
			// Fill without Expand lets it take the column's width without asking for extra space.
			alignmentChild.XOptions = Gtk.AttachOptions.Fill;

			this.ConfigureDialog_ButtonBox = new Gtk.HButtonBox();
			this.ConfigureDialog_ButtonBox.Name = "ConfigureDialog_ButtonBox";
			this.ConfigureDialog_ButtonBox.LayoutStyle = Gtk.ButtonBoxStyle.Spread;
			this.ConfigureDialog_Table.Add(this.ConfigureDialog_ButtonBox);
			Gtk.Table.TableChild buttonBoxChild = (Gtk.Table.TableChild)this.ConfigureDialog_Table[this.ConfigureDialog_ButtonBox];
			buttonBoxChild.TopAttach = 6u;
			buttonBoxChild.BottomAttach = 7u;
			// YOptions of 0 keeps the button row at its natural height when the window grows.
			buttonBoxChild.YOptions = 0;

			this.ConfigureDialog_Frame_SourceEventbox = new Gtk.Frame();
			this.ConfigureDialog_Frame_SourceEventbox.Name = "ConfigureDialog_Frame_SourceEventbox";
			this.ConfigureDialog_Frame_SourceEventbox.ShadowType = Gtk.ShadowType.Out;
			this.ConfigureDialog_Frame_SourceEventbox.LabelYalign = 0f;

			// One row by four columns, one column per monitor cell.
			this.ConfigureDialog_Table_SourceEventbox = new Gtk.Table(1u, 4u, false);
			this.ConfigureDialog_Table_SourceEventbox.Name = "ConfigureDialog_Table_SourceEventbox";
			this.ConfigureDialog_Table_SourceEventbox.RowSpacing = 2u;
			this.ConfigureDialog_Table_SourceEventbox.ColumnSpacing = 2u;
			this.ConfigureDialog_Table_SourceEventbox.BorderWidth = 6u;

			this.ConfigureDialog_Frame_1 = new Gtk.Frame();
			this.ConfigureDialog_Frame_1.Name = "ConfigureDialog_Frame_1";
			this.ConfigureDialog_Frame_1.ShadowType = Gtk.ShadowType.In;
			this.ConfigureDialog_Frame_1.LabelYalign = 0f;
			// The event box gives the image a window of its own to receive input events, which a
			// bare Image lacks.
			this.ConfigureDialog_EventBox_SourceEventBox = new Gtk.EventBox();
			this.ConfigureDialog_EventBox_SourceEventBox.Name = "ConfigureDialog_EventBox_SourceEventBox";
			this.ConfigureDialog_Image_Monitor = new Gtk.Image();
			this.ConfigureDialog_Image_Monitor.Name = "ConfigureDialog_Image_Monitor";
			this.ConfigureDialog_EventBox_SourceEventBox.Add(this.ConfigureDialog_Image_Monitor);
			this.ConfigureDialog_Frame_1.Add(this.ConfigureDialog_EventBox_SourceEventBox);
			this.ConfigureDialog_Table_SourceEventbox.Add(this.ConfigureDialog_Frame_1);
			Gtk.Table.TableChild frame1Child = (Gtk.Table.TableChild)this.ConfigureDialog_Table_SourceEventbox[this.ConfigureDialog_Frame_1];
			// The first cell keeps the default column 0 and row 0; options of 0 keep every cell at
			// natural size.
			frame1Child.XOptions = 0;
			frame1Child.YOptions = 0;

			this.ConfigureDialog_Frame_2 = new Gtk.Frame();
			this.ConfigureDialog_Frame_2.Name = "ConfigureDialog_Frame_2";
			this.ConfigureDialog_Frame_2.ShadowType = Gtk.ShadowType.In;
			this.ConfigureDialog_Frame_2.LabelYalign = 0f;
			this.ConfigureDialog_EventBox_SourceEventBox1 = new Gtk.EventBox();
			this.ConfigureDialog_EventBox_SourceEventBox1.Name = "ConfigureDialog_EventBox_SourceEventBox1";
			this.ConfigureDialog_Image_Monitor1 = new Gtk.Image();
			this.ConfigureDialog_Image_Monitor1.Name = "ConfigureDialog_Image_Monitor1";
			this.ConfigureDialog_EventBox_SourceEventBox1.Add(this.ConfigureDialog_Image_Monitor1);
			this.ConfigureDialog_Frame_2.Add(this.ConfigureDialog_EventBox_SourceEventBox1);
			this.ConfigureDialog_Table_SourceEventbox.Add(this.ConfigureDialog_Frame_2);
			Gtk.Table.TableChild frame2Child = (Gtk.Table.TableChild)this.ConfigureDialog_Table_SourceEventbox[this.ConfigureDialog_Frame_2];
			// The remaining cells take columns 1..2, 2..3 and 3..4, so the four sit side by side.
			frame2Child.LeftAttach = 1u;
			frame2Child.RightAttach = 2u;
			frame2Child.XOptions = 0;
			frame2Child.YOptions = 0;

			this.ConfigureDialog_Frame_3 = new Gtk.Frame();
			this.ConfigureDialog_Frame_3.Name = "ConfigureDialog_Frame_3";
			this.ConfigureDialog_Frame_3.ShadowType = Gtk.ShadowType.In;
			this.ConfigureDialog_Frame_3.LabelYalign = 0f;
			this.ConfigureDialog_EventBox_SourceEventBox2 = new Gtk.EventBox();
			this.ConfigureDialog_EventBox_SourceEventBox2.Name = "ConfigureDialog_EventBox_SourceEventBox2";
			this.ConfigureDialog_Image_Monitor2 = new Gtk.Image();
			this.ConfigureDialog_Image_Monitor2.Name = "ConfigureDialog_Image_Monitor2";
			this.ConfigureDialog_EventBox_SourceEventBox2.Add(this.ConfigureDialog_Image_Monitor2);
			this.ConfigureDialog_Frame_3.Add(this.ConfigureDialog_EventBox_SourceEventBox2);
			this.ConfigureDialog_Table_SourceEventbox.Add(this.ConfigureDialog_Frame_3);
			Gtk.Table.TableChild frame3Child = (Gtk.Table.TableChild)this.ConfigureDialog_Table_SourceEventbox[this.ConfigureDialog_Frame_3];
			frame3Child.LeftAttach = 2u;
			frame3Child.RightAttach = 3u;
			frame3Child.XOptions = 0;
			frame3Child.YOptions = 0;

			this.ConfigureDialog_Frame_4 = new Gtk.Frame();
			this.ConfigureDialog_Frame_4.Name = "ConfigureDialog_Frame_4";
			this.ConfigureDialog_Frame_4.ShadowType = Gtk.ShadowType.In;
			this.ConfigureDialog_Frame_4.LabelYalign = 0f;
			this.ConfigureDialog_EventBox_SourceEventBox3 = new Gtk.EventBox();
			this.ConfigureDialog_EventBox_SourceEventBox3.Name = "ConfigureDialog_EventBox_SourceEventBox3";
			this.ConfigureDialog_Image_Monitor3 = new Gtk.Image();
			this.ConfigureDialog_Image_Monitor3.Name = "ConfigureDialog_Image_Monitor3";
			this.ConfigureDialog_EventBox_SourceEventBox3.Add(this.ConfigureDialog_Image_Monitor3);
			this.ConfigureDialog_Frame_4.Add(this.ConfigureDialog_EventBox_SourceEventBox3);
			this.ConfigureDialog_Table_SourceEventbox.Add(this.ConfigureDialog_Frame_4);
			Gtk.Table.TableChild frame4Child = (Gtk.Table.TableChild)this.ConfigureDialog_Table_SourceEventbox[this.ConfigureDialog_Frame_4];
			frame4Child.LeftAttach = 3u;
			frame4Child.RightAttach = 4u;
			frame4Child.XOptions = 0;
			frame4Child.YOptions = 0;

			this.ConfigureDialog_Frame_SourceEventbox.Add(this.ConfigureDialog_Table_SourceEventbox);
			this.ConfigureDialog_Table.Add(this.ConfigureDialog_Frame_SourceEventbox);
			Gtk.Table.TableChild sourceFrameChild = (Gtk.Table.TableChild)this.ConfigureDialog_Table[this.ConfigureDialog_Frame_SourceEventbox];
			// The source frame sits in row 3, between the seamless-mouse notice and the alignment.
			sourceFrameChild.TopAttach = 3u;
			sourceFrameChild.BottomAttach = 4u;
			sourceFrameChild.XOptions = 0;
			sourceFrameChild.YOptions = 0;

			this.ConfigureDialog_Label_SeamlessMouseCompatibilityMessage = new Gtk.Label();
			this.ConfigureDialog_Label_SeamlessMouseCompatibilityMessage.Name = "ConfigureDialog_Label_SeamlessMouseCompatibilityMessage";
			this.ConfigureDialog_Label_SeamlessMouseCompatibilityMessage.LabelProp = Mono.Unix.Catalog.GetString("Change the monitor layout could modify the seamless mouse presence in aggregations already done");
			// Wrapping with centered justification keeps the long notice within the dialog's
			// width.
			this.ConfigureDialog_Label_SeamlessMouseCompatibilityMessage.Wrap = true;
			this.ConfigureDialog_Label_SeamlessMouseCompatibilityMessage.Justify = Gtk.Justification.Center;
			this.ConfigureDialog_Table.Add(this.ConfigureDialog_Label_SeamlessMouseCompatibilityMessage);
			Gtk.Table.TableChild seamlessChild = (Gtk.Table.TableChild)this.ConfigureDialog_Table[this.ConfigureDialog_Label_SeamlessMouseCompatibilityMessage];
			seamlessChild.TopAttach = 2u;
			seamlessChild.BottomAttach = 3u;
			seamlessChild.XOptions = Gtk.AttachOptions.Fill;
			seamlessChild.YOptions = Gtk.AttachOptions.Fill;

			this.ConfigureDialog_Label_WarningCompleteLayout_MU = new Gtk.Label();
			this.ConfigureDialog_Label_WarningCompleteLayout_MU.Name = "ConfigureDialog_Label_WarningCompleteLayout_MU";
			this.ConfigureDialog_Label_WarningCompleteLayout_MU.LabelProp = Mono.Unix.Catalog.GetString("<b>The layout must be complete.</b>");
			// UseMarkup makes the bold tags render as bold text rather than appear literally.
			this.ConfigureDialog_Label_WarningCompleteLayout_MU.UseMarkup = true;
			this.ConfigureDialog_Table.Add(this.ConfigureDialog_Label_WarningCompleteLayout_MU);
			Gtk.Table.TableChild warningChild = (Gtk.Table.TableChild)this.ConfigureDialog_Table[this.ConfigureDialog_Label_WarningCompleteLayout_MU];
			warningChild.TopAttach = 5u;
			warningChild.BottomAttach = 6u;
			warningChild.XOptions = 0;
			warningChild.YOptions = 0;

			this.ConfigureDialog_Label_WindowTitle = new Gtk.Label();
			this.ConfigureDialog_Label_WindowTitle.Name = "ConfigureDialog_Label_WindowTitle";
			this.ConfigureDialog_Label_WindowTitle.LabelProp = Mono.Unix.Catalog.GetString("Title");
			this.ConfigureDialog_Label_WindowTitle.UseMarkup = true;
			this.ConfigureDialog_Table.Add(this.ConfigureDialog_Label_WindowTitle);
			Gtk.Table.TableChild titleChild = (Gtk.Table.TableChild)this.ConfigureDialog_Table[this.ConfigureDialog_Label_WindowTitle];
			// The title keeps the default row 0, with 6 pixels of padding above and below.
			titleChild.YPadding = 6u;
			titleChild.XOptions = Gtk.AttachOptions.Fill;
			titleChild.YOptions = Gtk.AttachOptions.Fill;

			this.ConfigureLayoutDialog_Combobox_Layouts = new Gtk.ComboBoxText();
			this.ConfigureLayoutDialog_Combobox_Layouts.CanFocus = true;
			this.ConfigureLayoutDialog_Combobox_Layouts.Name = "ConfigureLayoutDialog_Combobox_Layouts";
			this.ConfigureDialog_Table.Add(this.ConfigureLayoutDialog_Combobox_Layouts);
			Gtk.Table.TableChild comboboxChild = (Gtk.Table.TableChild)this.ConfigureDialog_Table[this.ConfigureLayoutDialog_Combobox_Layouts];
			// The combo sits in row 1, right under the title.
			comboboxChild.TopAttach = 1u;
			comboboxChild.BottomAttach = 2u;
			comboboxChild.XOptions = 0;
			comboboxChild.YOptions = Gtk.AttachOptions.Fill;

			this.ConfigureDialog_Frame.Add(this.ConfigureDialog_Table);
			this.Add(this.ConfigureDialog_Frame);
			// ShowAll on the child, not the window, makes every nested widget visible while the
			// window itself stays hidden.
			if (this.Child != null)
			{
				this.Child.ShowAll();
			}
			// Default size is 467 by 450 pixels.
			this.DefaultWidth = 467;
			this.DefaultHeight = 450;
			// Hidden after ShowAll because ShowAll had just made it visible.
			this.ConfigureDialog_Label_WarningCompleteLayout_MU.Hide();
			// The window stays hidden here; showing it is left to the code that runs the dialog.
			this.Hide();
		}
	}
}
