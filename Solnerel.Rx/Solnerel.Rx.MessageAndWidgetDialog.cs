/*
 * Builds the dialog's layout in code: a centered, undecorated, non-resizable window holding a
 * frame that wraps a four-row, one-column table. From top to bottom the rows hold the title label,
 * the message label, an alignment for the caller's widget and a spread button box. The fields stay
 * null until Build runs, so the constructor in the other part of the class calls Build before it
 * sets the message text and adds the caller's widget to the alignment.
 */
namespace Solnerel.Rx
{
	public partial class MessageAndWidgetDialog
	{
		private global::Gtk.Frame MessageAndWidgetDialog_Frame;

		private global::Gtk.Table MessageAndWidgetDialog_Table;

		/// <summary>
		/// Receives the caller's widget in the constructor; xalign and yalign of 0.5 center it, and
		/// scales of 0 keep it at its requested size instead of stretching it to the cell.
		/// </summary>
		private global::Gtk.Alignment MessageAndWidgetDialog_Alignment;

		/// <summary>
		/// The constructor passes this box, together with the title label, to Configure.
		/// </summary>
		private global::Gtk.HButtonBox MessageAndWidgetDialog_ButtonBox;

		private global::Gtk.Label MessageAndWidgetDialog_Label_Message;

		private global::Gtk.Label MessageAndWidgetDialog_Label_WindowTitle;

		protected virtual void Build ()
		{
			global::Stetic.Gui.Initialize (this);
			// Widget Solnerel.Rx.MessageAndWidgetDialog
			this.Name = "Solnerel.Rx.MessageAndWidgetDialog";
			this.Title = global::Mono.Unix.Catalog.GetString ("MessageAndWidgetDialog");
			this.WindowPosition = ((global::Gtk.WindowPosition)(global::Gtk.WindowPosition.Center));
			this.Resizable = false;
			// With window decorations turned off there is no title bar, so the title label in the
			// table's top row is the visible heading.
			this.Decorated = false;
			// Container child Solnerel.Rx.MessageAndWidgetDialog.Gtk.Container+ContainerChild
			this.MessageAndWidgetDialog_Frame = new global::Gtk.Frame ();
			this.MessageAndWidgetDialog_Frame.Name = "MessageAndWidgetDialog_Frame";
			this.MessageAndWidgetDialog_Frame.ShadowType = ((global::Gtk.ShadowType)(global::Gtk.ShadowType.Out));
			this.MessageAndWidgetDialog_Frame.LabelYalign = 0F;
			// Container child MessageAndWidgetDialog_Frame.Gtk.Container+ContainerChild
			this.MessageAndWidgetDialog_Table = new global::Gtk.Table (((uint)(4)), ((uint)(1)), false);
			this.MessageAndWidgetDialog_Table.Name = "MessageAndWidgetDialog_Table";
			this.MessageAndWidgetDialog_Table.RowSpacing = ((uint)(6));
			this.MessageAndWidgetDialog_Table.ColumnSpacing = ((uint)(6));
			this.MessageAndWidgetDialog_Table.BorderWidth = ((uint)(14));
			// Container child MessageAndWidgetDialog_Table.Gtk.Table+TableChild
			this.MessageAndWidgetDialog_Alignment = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			this.MessageAndWidgetDialog_Alignment.Name = "MessageAndWidgetDialog_Alignment";
			this.MessageAndWidgetDialog_Table.Add (this.MessageAndWidgetDialog_Alignment);
			global::Gtk.Table.TableChild alignmentChild = ((global::Gtk.Table.TableChild)(this.MessageAndWidgetDialog_Table [this.MessageAndWidgetDialog_Alignment]));
			// Attaching rows 2 to 3 places the widget slot in the third row; the column attach
			// stays at the default 0 to 1.
			alignmentChild.TopAttach = ((uint)(2));
			alignmentChild.BottomAttach = ((uint)(3));
			// Expand without Fill lets the cell grow while the alignment keeps its own size within
			// it.
			alignmentChild.XOptions = ((global::Gtk.AttachOptions)(global::Gtk.AttachOptions.Expand));
			alignmentChild.YOptions = ((global::Gtk.AttachOptions)(global::Gtk.AttachOptions.Expand));
			// Container child MessageAndWidgetDialog_Table.Gtk.Table+TableChild
			this.MessageAndWidgetDialog_ButtonBox = new global::Gtk.HButtonBox ();
			this.MessageAndWidgetDialog_ButtonBox.Name = "MessageAndWidgetDialog_ButtonBox";
			this.MessageAndWidgetDialog_ButtonBox.LayoutStyle = ((global::Gtk.ButtonBoxStyle)(global::Gtk.ButtonBoxStyle.Spread));
			this.MessageAndWidgetDialog_Table.Add (this.MessageAndWidgetDialog_ButtonBox);
			global::Gtk.Table.TableChild buttonBoxChild = ((global::Gtk.Table.TableChild)(this.MessageAndWidgetDialog_Table [this.MessageAndWidgetDialog_ButtonBox]));
			buttonBoxChild.TopAttach = ((uint)(3));
			buttonBoxChild.BottomAttach = ((uint)(4));
			buttonBoxChild.YOptions = ((global::Gtk.AttachOptions)(global::Gtk.AttachOptions.Fill));
			// Container child MessageAndWidgetDialog_Table.Gtk.Table+TableChild
			this.MessageAndWidgetDialog_Label_Message = new global::Gtk.Label ();
			this.MessageAndWidgetDialog_Label_Message.Name = "MessageAndWidgetDialog_Label_Message";
			// Placeholder only; the constructor replaces it with the caller's message, and
			// UpdateMessage can replace it later.
			this.MessageAndWidgetDialog_Label_Message.LabelProp = "Label string";
			this.MessageAndWidgetDialog_Label_Message.Wrap = true;
			this.MessageAndWidgetDialog_Label_Message.Justify = ((global::Gtk.Justification)(global::Gtk.Justification.Center));
			this.MessageAndWidgetDialog_Table.Add (this.MessageAndWidgetDialog_Label_Message);
			global::Gtk.Table.TableChild messageChild = ((global::Gtk.Table.TableChild)(this.MessageAndWidgetDialog_Table [this.MessageAndWidgetDialog_Label_Message]));
			messageChild.TopAttach = ((uint)(1));
			messageChild.BottomAttach = ((uint)(2));
			// Shrink with Fill lets the wrapping label give up width so a long message wraps
			// instead of widening the table.
			messageChild.XOptions = ((global::Gtk.AttachOptions)(global::Gtk.AttachOptions.Shrink | global::Gtk.AttachOptions.Fill));
			messageChild.YOptions = ((global::Gtk.AttachOptions)(global::Gtk.AttachOptions.Fill));
			// Container child MessageAndWidgetDialog_Table.Gtk.Table+TableChild
			this.MessageAndWidgetDialog_Label_WindowTitle = new global::Gtk.Label ();
			this.MessageAndWidgetDialog_Label_WindowTitle.Name = "MessageAndWidgetDialog_Label_WindowTitle";
			this.MessageAndWidgetDialog_Label_WindowTitle.LabelProp = global::Mono.Unix.Catalog.GetString ("Title");
			// Markup is parsed for the title, so the title string must be valid Pango markup.
			this.MessageAndWidgetDialog_Label_WindowTitle.UseMarkup = true;
			this.MessageAndWidgetDialog_Table.Add (this.MessageAndWidgetDialog_Label_WindowTitle);
			// Left at the default attach of rows 0 to 1, which puts the title in the top row;
			// YPadding adds 6 pixels above and below it.
			global::Gtk.Table.TableChild titleChild = ((global::Gtk.Table.TableChild)(this.MessageAndWidgetDialog_Table [this.MessageAndWidgetDialog_Label_WindowTitle]));
			titleChild.YPadding = ((uint)(6));
			titleChild.XOptions = ((global::Gtk.AttachOptions)(global::Gtk.AttachOptions.Fill));
			titleChild.YOptions = ((global::Gtk.AttachOptions)(global::Gtk.AttachOptions.Fill));
			this.MessageAndWidgetDialog_Frame.Add (this.MessageAndWidgetDialog_Table);
			this.Add (this.MessageAndWidgetDialog_Frame);
			// ShowAll reaches only the widgets that exist now; the caller's widget added later by
			// the constructor is not covered by this call.
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			this.DefaultWidth = 469;
			this.DefaultHeight = 290;
			// The window is left hidden after the build, and its children stay marked visible for
			// when it is shown.
			this.Hide ();
		}
	}
}
