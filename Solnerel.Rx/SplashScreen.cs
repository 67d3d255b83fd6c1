/*
 * Shows a fixed-size, borderless splash window with an image centred above a hidden caption. The
 * constructor may blank the pointer, then runs Build to create the widgets. It then colours the
 * caption and loads the image from a file path. ShowText later fills and reveals the caption.
 */
using Gdk;
using Gtk;
using Mono.Unix;
namespace Solnerel.Rx
{
    public class SplashScreen : MainWindow
    {
        private global::Gtk.Alignment SplashScreen_Alignment;

        private global::Gtk.VBox SplashScreen_VBox;

        private global::Gtk.Image SplashScreen_Image;

        private global::Gtk.Label SplashScreen_Label;

        protected virtual void Build()
        {
            global::Stetic.Gui.Initialize(this);
            // Widget Solnerel.Rx.SplashScreen
            this.WidthRequest = 1024;
            this.HeightRequest = 720;
            this.Name = "Solnerel.Rx.SplashScreen";
            this.Title = Catalog.GetString("SplashScreen");
            this.WindowPosition = global::Gtk.WindowPosition.Center;
            this.Resizable = false;
            this.Decorated = false;
            // Container child Solnerel.Rx.SplashScreen.Gtk.Container+ContainerChild
            this.SplashScreen_Alignment = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
            this.SplashScreen_Alignment.Name = "SplashScreen_Alignment";
            // Container child SplashScreen_Alignment.Gtk.Container+ContainerChild
            this.SplashScreen_VBox = new global::Gtk.VBox();
            this.SplashScreen_VBox.Name = "SplashScreen_VBox";
            this.SplashScreen_VBox.Spacing = 18;
            // Container child SplashScreen_VBox.Gtk.Box+BoxChild
            this.SplashScreen_Image = new global::Gtk.Image();
            this.SplashScreen_Image.Name = "SplashScreen_Image";
            this.SplashScreen_VBox.Add(this.SplashScreen_Image);
            // Packing options are set through the box child: the image goes first and neither
            // expands nor fills.
            global::Gtk.Box.BoxChild w1 = ((global::Gtk.Box.BoxChild)(this.SplashScreen_VBox[this.SplashScreen_Image]));
            w1.Position = 0;
            w1.Expand = false;
            w1.Fill = false;
            // Container child SplashScreen_VBox.Gtk.Box+BoxChild
            this.SplashScreen_Label = new global::Gtk.Label();
            this.SplashScreen_Label.Name = "SplashScreen_Label";
            this.SplashScreen_Label.Justify = global::Gtk.Justification.Center;
            this.SplashScreen_VBox.Add(this.SplashScreen_Label);
            global::Gtk.Box.BoxChild w2 = ((global::Gtk.Box.BoxChild)(this.SplashScreen_VBox[this.SplashScreen_Label]));
            w2.Position = 1;
            w2.Expand = false;
            w2.Fill = false;
            this.SplashScreen_Alignment.Add(this.SplashScreen_VBox);
            this.Add(this.SplashScreen_Alignment);
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            this.DefaultWidth = 1024;
            this.DefaultHeight = 720;
            // ShowAll above made every widget visible, so the caption is hidden again and stays
            // hidden until ShowText.
            this.SplashScreen_Label.Hide();
            this.Show();
        }
        /// <summary>
        /// When clearCursor is set, the pointer on the root window is replaced by the blank cursor,
        /// making it invisible over the whole screen, not just this window.
        /// </summary>
        public SplashScreen(string pathToImage, bool clearCursor)
        {
            if (clearCursor)
            {
                // Set before Build, so the blank pointer is in place before the window is first
                // shown.
                this.RootWindow.Cursor = new Gdk.Cursor(Gdk.CursorType.BlankCursor);
            }
            // Build must run first: the label and image fields are only created there and are null
            // before it.
            this.Build();
            SplashScreen_Label.ModifyFg(StateType.Normal, MainWindow.TextOnBackgroundColor);
            // PixbufAnimation loads animated and still images alike, so the file may hold either.
            this.SplashScreen_Image.PixbufAnimation = new PixbufAnimation(pathToImage);
        }

        /// <summary>
        /// Can be called repeatedly; each call replaces the caption text and shows the label.
        /// </summary>
        public void ShowText( string text )
        {
            this.SplashScreen_Label.Text = text;
            this.SplashScreen_Label.Show();
        }
    }
}
