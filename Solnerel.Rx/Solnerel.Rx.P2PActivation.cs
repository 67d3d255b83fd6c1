/*
 * Lays out the activation window: a fixed 1024 by 720 borderless window, centred on screen, that
 * cannot be resized. Its content is a centred two-row table with the wait image above the progress
 * text view. Build is virtual and is called from the constructor in the other part of the class,
 * which later sets the image animation and appends text to these same fields.
 */
namespace Solnerel.Rx
{
    public partial class P2PActivation
    {
        private global::Gtk.Alignment P2PActivation_Alignment;

        private global::Gtk.Table table;

        private global::Gtk.Image P2PActivation_Image_Wait;

        private global::Gtk.TextView P2PActivation_Textview_ActivatePointToPointProgress;

        protected virtual void Build()
        {
            global::Stetic.Gui.Initialize(this);
            // The size requests here and the default size set at the end both use 1024 by 720, and
            // Resizable is false, so the window keeps that size.
            this.WidthRequest = 1024;
            this.HeightRequest = 720;
            this.Name = "Solnerel.Rx.P2PActivation";
            this.Title = global::Mono.Unix.Catalog.GetString("P2PActivation");
            this.WindowPosition = global::Gtk.WindowPosition.Center;
            this.Resizable = false;
            this.Decorated = false;

            // Alignment 0.5/0.5 with scale 0/0 centres the table at its natural size instead of
            // stretching it over the window.
            this.P2PActivation_Alignment = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
            this.P2PActivation_Alignment.Name = "P2PActivation_Alignment";

            // Two rows and one column: the image goes in row 0 (default attachment) and the text
            // view in row 1.
            this.table = new global::Gtk.Table(2, 1, false);
            this.table.Name = "table";
            this.table.RowSpacing = 24;
            this.table.ColumnSpacing = 6;

            this.P2PActivation_Image_Wait = new global::Gtk.Image();
            this.P2PActivation_Image_Wait.Name = "P2PActivation_Image_Wait";
            this.table.Add(this.P2PActivation_Image_Wait);
            global::Gtk.Table.TableChild imageChild = (global::Gtk.Table.TableChild)this.table[this.P2PActivation_Image_Wait];
            // Zero options mean the image neither expands nor fills, so it keeps the animation's
            // natural size.
            imageChild.XOptions = 0;
            imageChild.YOptions = 0;

            this.P2PActivation_Textview_ActivatePointToPointProgress = new global::Gtk.TextView();
            this.P2PActivation_Textview_ActivatePointToPointProgress.WidthRequest = 520;
            this.P2PActivation_Textview_ActivatePointToPointProgress.HeightRequest = 80;
            this.P2PActivation_Textview_ActivatePointToPointProgress.CanFocus = true;
            this.P2PActivation_Textview_ActivatePointToPointProgress.Name = "P2PActivation_Textview_ActivatePointToPointProgress";
            // Not editable and with the cursor hidden, the view shows the log without letting it
            // be typed into.
            this.P2PActivation_Textview_ActivatePointToPointProgress.Editable = false;
            this.P2PActivation_Textview_ActivatePointToPointProgress.CursorVisible = false;
            this.P2PActivation_Textview_ActivatePointToPointProgress.Justification = global::Gtk.Justification.Center;
            // WordChar wraps at word boundaries and falls back to character breaks for long words
            // within the 520-pixel width.
            this.P2PActivation_Textview_ActivatePointToPointProgress.WrapMode = global::Gtk.WrapMode.WordChar;
            this.table.Add(this.P2PActivation_Textview_ActivatePointToPointProgress);
            global::Gtk.Table.TableChild textViewChild = (global::Gtk.Table.TableChild)this.table[this.P2PActivation_Textview_ActivatePointToPointProgress];
            // Attach rows 1 to 2 place the text view below the image.
            textViewChild.TopAttach = 1;
            textViewChild.BottomAttach = 2;
            textViewChild.XOptions = 0;
            // Expand without Fill lets the row take extra height while the view keeps its
            // requested 80-pixel height.
            textViewChild.YOptions = global::Gtk.AttachOptions.Expand;

            this.P2PActivation_Alignment.Add(this.table);
            this.Add(this.P2PActivation_Alignment);
            if (this.Child != null)
            {
                // ShowAll on the child makes every nested widget visible before the window itself
                // is shown.
                this.Child.ShowAll();
            }
            this.DefaultWidth = 1024;
            this.DefaultHeight = 720;
            this.Show();
        }
    }
}
