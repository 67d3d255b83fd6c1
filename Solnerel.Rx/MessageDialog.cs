/*
 * Builds a borderless GTK message window in code. It shows an optional stock icon beside a wrapped
 * message, and an optional collapsible details pane holding a secondary message. The constructor
 * runs Build to create and pack every widget, then passes the button box and title label to the
 * base class's Configure. It then fills in the content and resizes the window to fit. Afterwards,
 * toggling the details expander grows or shrinks the window by the details pane's requested
 * height.
 */
using System.Collections.Generic;
using Gtk;

namespace Solnerel.Rx
{
    public class MessageDialog : BaseDialog
    {
        /// <summary>
        /// Each of these widget fields is null until Build assigns it, so Build must run before any
        /// of them is touched.
        /// </summary>
        Frame MessageDialog_Frame;
        VBox MessageDialog_Box;
        Label MessageDialog_Label_WindowTitle;
        HBox MessageDialog_Box_IconDescription;
        Image MessageDialog_Image_IconDialog;
        ScrolledWindow MessageDialog_GtkScrolledWindow_Description;
        Label MessageDialog_Label_Description;
        Expander MessageDialog_Expander_Error;
        ScrolledWindow MessageDialog_GtkScrolledWindow_ErrorInfo;
        TextView MessageDialog_TextView;
        Label MessageDialog_Label_Expander;
        HButtonBox MessageDialog_ButtonBox;

        /// <summary>
        /// A secondaryMessage that is null, empty or whitespace hides the details expander
        /// entirely; otherwise its text goes into the read-only text view.
        /// </summary>
        public MessageDialog(Window windowParent, string title, string message, string secondaryMessage = null, MessageType type = MessageType.Info, ButtonsType buttons = ButtonsType.Close) : base (windowParent, title, message, secondaryMessage, type, buttons)
        {
            Build();
            Configure(MessageDialog_ButtonBox, MessageDialog_Label_WindowTitle);

            // Other is skipped, so its empty-string entry is never passed to SetFromStock; for
            // that type, and for any type missing from the map, the image stays blank.
            if ( type != MessageType.Other && DescriptionPairForImage.TryGetValue(type, out var iconName) )
            {
                MessageDialog_Image_IconDialog.SetFromStock(iconName, Gtk.IconSize.Dialog);
            }

            MessageDialog_Label_Description.Text = message;

            // Extra height beyond the base layout; it stays 0 when there are no details.
            var windowHeight = 0;
            if ( string.IsNullOrWhiteSpace(secondaryMessage) )
            {
                // NoShowAll keeps later ShowAll calls from showing the expander again, and Hide
                // undoes the ShowAll already run in Build. The padding of 10 set in Build is then
                // cleared.
                MessageDialog_Expander_Error.NoShowAll = true;
                MessageDialog_Expander_Error.Hide();
                ((Gtk.Box.BoxChild) MessageDialog_Box[MessageDialog_Expander_Error])
                    .Padding = 0;
            }
            else
            {
                MessageDialog_TextView.Buffer.Text = secondaryMessage;
                // Adds the collapsed expander's label height plus box spacing plus padding on both
                // sides. With the label's 20 height request this is 20 + 6 + 10 * 2 = 46.
                windowHeight += MessageDialog_Label_Expander.SizeRequest().Height + MessageDialog_Box.Spacing +
                                (int) ((Gtk.Box.BoxChild) MessageDialog_Box[MessageDialog_Expander_Error]).Padding * 2;
            }

            // Width goes back to the 410 request, overriding DefaultWidth 800. Height runs from
            // the top of the button box's allocation plus the window border width and the details
            // allowance. The button box's own height is not added.
            Resize(this.WidthRequest, MessageDialog_ButtonBox.Allocation.Y + (int) this.BorderWidth + windowHeight);

            UpdateControls();
        }

        /// <summary>
        /// Maps each message type to a stock icon id; Other maps to an empty string, which the
        /// constructor never uses.
        /// </summary>
        static readonly IReadOnlyDictionary<MessageType, string> DescriptionPairForImage =
            new Dictionary<MessageType, string>
            {
                { MessageType.Error, Stock.DialogError },
                { MessageType.Info, Stock.DialogInfo },
                { MessageType.Question, Stock.DialogQuestion },
                { MessageType.Warning, Stock.DialogWarning },
                { MessageType.Other, string.Empty }
            }   ;

        /// <summary>
        /// Resizes the window as the details pane opens or closes, starting from the current
        /// height.
        /// </summary>
        void OnErrorExpanderActivated(object sender, System.EventArgs e)
        {
            var sizeDelta = 0;
            // Only the current height is used; width is reset to WidthRequest.
            GetSize(out var width, out var height);
            // When Expanded reads true the height grows by the pane's 100 request (for example 271
            // to 371), and when false it shrinks by the same amount.
            if ( MessageDialog_Expander_Error.Expanded )
            {
                sizeDelta += MessageDialog_GtkScrolledWindow_ErrorInfo.HeightRequest;
            }
            else
            {
                sizeDelta -= MessageDialog_GtkScrolledWindow_ErrorInfo.HeightRequest;
            }

            Resize(WidthRequest, height + sizeDelta);
        }

        void UpdateControls()
        {
            this.ReloadAllStrings();
        }

        /// <summary>
        /// Creates the full widget tree, sets size requests, shows the window and subscribes the
        /// expander handler last. An override must still assign every field, because the
        /// constructor uses them right after.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            WidthRequest = 410;
            HeightRequest = 225;
            Name = "Solnerel.Rx.MessageDialog";
            Title = Mono.Unix.Catalog.GetString("Window");
            WindowPosition = WindowPosition.Center;
            // With no window-manager decorations, the Frame added below forms the only visible
            // border.
            Decorated = false;

            MessageDialog_Frame = new Frame();
            MessageDialog_Frame.Name = "MessageDialog_Frame";
            MessageDialog_Frame.ShadowType = ShadowType.In;
            MessageDialog_Frame.LabelYalign = 0F;

            MessageDialog_Box = new VBox();
            MessageDialog_Box.WidthRequest = 370;
            MessageDialog_Box.Name = "MessageDialog_Box";
            MessageDialog_Box.Spacing = 6;
            MessageDialog_Box.BorderWidth = 16;

            MessageDialog_Label_WindowTitle = new Label();
            MessageDialog_Label_WindowTitle.Name = "MessageDialog_Label_WindowTitle";
            MessageDialog_Label_WindowTitle.LabelProp = Mono.Unix.Catalog.GetString("Title");
            MessageDialog_Label_WindowTitle.UseMarkup = true;
            MessageDialog_Label_WindowTitle.Justify = Justification.Fill;
            MessageDialog_Box.Add(MessageDialog_Label_WindowTitle);
            var titleChild = (Box.BoxChild) MessageDialog_Box[MessageDialog_Label_WindowTitle];
            // Positions 0 to 3 fix the vertical order: title, icon with description, details
            // expander, buttons.
            titleChild.Position = 0;
            titleChild.Expand = false;
            titleChild.Padding = 5;

            MessageDialog_Box_IconDescription = new HBox();
            MessageDialog_Box_IconDescription.WidthRequest = 330;
            MessageDialog_Box_IconDescription.Name = "MessageDialog_Box_IconDescription";
            MessageDialog_Box_IconDescription.Spacing = 10;
            MessageDialog_Box_IconDescription.BorderWidth = 4;

            MessageDialog_Image_IconDialog = new Image();
            MessageDialog_Image_IconDialog.Name = "MessageDialog_Image_IconDialog";
            MessageDialog_Box_IconDescription.Add(MessageDialog_Image_IconDialog);
            var iconChild = (Box.BoxChild) MessageDialog_Box_IconDescription[MessageDialog_Image_IconDialog];
            iconChild.Position = 0;
            iconChild.Expand = false;
            iconChild.Fill = false;
            iconChild.Padding = 10;

            MessageDialog_GtkScrolledWindow_Description = new ScrolledWindow();
            MessageDialog_GtkScrolledWindow_Description.WidthRequest = 260;
            MessageDialog_GtkScrolledWindow_Description.HeightRequest = 50;
            MessageDialog_GtkScrolledWindow_Description.Name = "MessageDialog_GtkScrolledWindow_Description";
            // With wrapping enabled on the label and no horizontal scrollbar, a long message wraps
            // to the 250 width and scrolls vertically inside the 50-high area.
            MessageDialog_GtkScrolledWindow_Description.HscrollbarPolicy = PolicyType.Never;
            var descriptionViewport = new Viewport();
            descriptionViewport.ShadowType = ShadowType.None;

            MessageDialog_Label_Description = new Label();
            MessageDialog_Label_Description.WidthRequest = 250;
            MessageDialog_Label_Description.Name = "MessageDialog_Label_Description";
            MessageDialog_Label_Description.Xalign = 0F;
            MessageDialog_Label_Description.LabelProp = Mono.Unix.Catalog.GetString("Description");
            MessageDialog_Label_Description.Wrap = true;
            MessageDialog_Label_Description.Justify = Justification.Fill;
            descriptionViewport.Add(MessageDialog_Label_Description);
            MessageDialog_GtkScrolledWindow_Description.Add(descriptionViewport);
            MessageDialog_Box_IconDescription.Add(MessageDialog_GtkScrolledWindow_Description);
            var descriptionChild = (Box.BoxChild) MessageDialog_Box_IconDescription[MessageDialog_GtkScrolledWindow_Description];
            descriptionChild.Position = 1;
            descriptionChild.Padding = 10;

            MessageDialog_Box.Add(MessageDialog_Box_IconDescription);
            var iconDescriptionChild = (Box.BoxChild) MessageDialog_Box[MessageDialog_Box_IconDescription];
            iconDescriptionChild.Position = 1;
            iconDescriptionChild.Padding = 5;

            // Created without a text label; the custom label widget is attached further down.
            MessageDialog_Expander_Error = new Expander(null);
            MessageDialog_Expander_Error.CanFocus = true;
            MessageDialog_Expander_Error.Name = "MessageDialog_Expander_Error";

            MessageDialog_GtkScrolledWindow_ErrorInfo = new ScrolledWindow();
            MessageDialog_GtkScrolledWindow_ErrorInfo.HeightRequest = 100;
            MessageDialog_GtkScrolledWindow_ErrorInfo.Name = "MessageDialog_GtkScrolledWindow_ErrorInfo";
            MessageDialog_GtkScrolledWindow_ErrorInfo.ShadowType = ShadowType.In;

            MessageDialog_TextView = new TextView();
            // A zero size request on the text view lets the scrolled window's 100 height request
            // set the pane size. The text view is also insensitive and non-editable, so it only
            // displays text.
            MessageDialog_TextView.WidthRequest = 0;
            MessageDialog_TextView.HeightRequest = 0;
            MessageDialog_TextView.Sensitive = false;
            MessageDialog_TextView.Name = "MessageDialog_TextView";
            MessageDialog_TextView.Editable = false;
            MessageDialog_TextView.CursorVisible = false;
            MessageDialog_TextView.AcceptsTab = false;
            MessageDialog_TextView.Justification = Justification.Fill;
            MessageDialog_TextView.WrapMode = WrapMode.WordChar;
            MessageDialog_GtkScrolledWindow_ErrorInfo.Add(MessageDialog_TextView);
            MessageDialog_Expander_Error.Add(MessageDialog_GtkScrolledWindow_ErrorInfo);

            MessageDialog_Label_Expander = new Label();
            MessageDialog_Label_Expander.HeightRequest = 20;
            MessageDialog_Label_Expander.Name = "MessageDialog_Label_Expander";
            MessageDialog_Label_Expander.LabelProp = Mono.Unix.Catalog.GetString("More details");
            // An underscore in the translated text marks a mnemonic key for the expander.
            MessageDialog_Label_Expander.UseUnderline = true;
            MessageDialog_Expander_Error.LabelWidget = MessageDialog_Label_Expander;

            MessageDialog_Box.Add(MessageDialog_Expander_Error);
            var expanderChild = (Box.BoxChild) MessageDialog_Box[MessageDialog_Expander_Error];
            expanderChild.Position = 2;
            expanderChild.Expand = false;
            expanderChild.Fill = false;
            expanderChild.Padding = 10;

            MessageDialog_ButtonBox = new HButtonBox();
            MessageDialog_ButtonBox.Name = "MessageDialog_ButtonBox";
            MessageDialog_ButtonBox.Spacing = 4;
            MessageDialog_ButtonBox.LayoutStyle = ButtonBoxStyle.End;
            MessageDialog_Box.Add(MessageDialog_ButtonBox);
            var buttonBoxChild = (Box.BoxChild) MessageDialog_Box[MessageDialog_ButtonBox];
            buttonBoxChild.Position = 3;
            buttonBoxChild.Expand = false;
            buttonBoxChild.Fill = false;

            MessageDialog_Frame.Add(MessageDialog_Box);
            Add(MessageDialog_Frame);
            // ShowAll makes every widget visible, including the expander; the constructor hides
            // the expander afterwards if there are no details.
            if ( Child != null )
            {
                Child.ShowAll();
            }

            // These defaults are replaced by the constructor's Resize call.
            DefaultWidth = 800;
            DefaultHeight = 225;
            Show();
            // Hooked after Show, so expander toggles from then on resize the window through
            // OnErrorExpanderActivated.
            MessageDialog_Expander_Error.Activated += OnErrorExpanderActivated;
        }
    }
}
