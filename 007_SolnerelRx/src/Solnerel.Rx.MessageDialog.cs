/*
 * Shows a builder-based message dialog with a title, a description, an optional expandable details
 * section and an icon. The constructor passes its arguments to BaseDialog and sets up the buttons
 * and title label. It picks a themed icon from the message type, or a custom pixbuf for Other,
 * then fills in the description and either fills or hides the details. By default it is an Info
 * dialog with a Close button.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;
using Solnerel.Rx.Core;
using Solnerel.Rx.Dialog;

namespace Solnerel.Rx
{
    public class MessageDialog : BaseDialog
    {
        [Builder.Object]
        private Frame MessageDialog_Frame;
        [Builder.Object]
        private Box MessageDialog_Box;
        [Builder.Object]
        private Label MessageDialog_Label_WindowTitle;
        [Builder.Object]
        private HBox MessageDialog_Box_IconDescription;
        [Builder.Object]
        private Gtk.Image MessageDialog_Image_IconDialog;
        [Builder.Object]
        private TextView MessageDialog_TextView_Description;
        [Builder.Object]
        private Box MessageDialog_HBox_Details;
        [Builder.Object]
        private Expander MessageDialog_Expander_Details;
        [Builder.Object]
        private ScrolledWindow MessageDialog_GtkScrolledWindow_Details;
        [Builder.Object]
        private TextView MessageDialog_TextView_Details;
        [Builder.Object]
        private Label MessageDialog_Label_Details;
        [Builder.Object]
        private HButtonBox MessageDialog_ButtonBox;

        /// <summary>
        /// Icon theme name for each message type. Other maps to an empty name, so the custom image
        /// branch is used for it.
        /// </summary>
        private static readonly IReadOnlyDictionary<Gtk.MessageType, string> DescriptionPairForImage = new Dictionary<Gtk.MessageType, string>
        {
            {Gtk.MessageType.Error, "dialog-error"},
            {Gtk.MessageType.Info, "dialog-information"},
            {Gtk.MessageType.Question, "dialog-question"},
            {Gtk.MessageType.Warning, "dialog-warning"},
            {Gtk.MessageType.Other, string.Empty},
        };
        
        protected override void AttachHandlersForAudit()
        {
        }

        public MessageDialog(BaseWindow windowParent, string title, string description, string details = null, Gtk.MessageType type = Gtk.MessageType.Info, Gtk.ButtonsType buttons = Gtk.ButtonsType.Close, Pixbuf customImage = null)
        :
        base(nameof(MessageDialog), windowParent, title, description, details, type, buttons, null) 
        {    
            Configure(MessageDialog_ButtonBox, MessageDialog_Label_WindowTitle);

            // The lookup uses the MessageType property, and the themed icon is set only when the
            // name found is non-empty. An Error dialog gets "dialog-error" at dialog size. Other
            // maps to an empty name, so it drops to the else branch.
            if ((DescriptionPairForImage.TryGetValue(MessageType, out string image) == true) && (string.IsNullOrEmpty(image) == false))
            {
                MessageDialog_Image_IconDialog.SetFromIconName(image, Gtk.IconSize.Dialog);
            }
            else
            {
                // A custom pixbuf is applied only when the type argument is Other and an image was
                // supplied. In every other case the image stays as the builder layout left it.
                if ((type == Gtk.MessageType.Other) && (customImage != null))
                {
                    MessageDialog_Image_IconDialog.Pixbuf = customImage;
                }
            }

            MessageDialog_TextView_Description.Buffer.Text = Description;

            // Details that are null, empty or only whitespace hide the whole details row,
            // including the expander. Otherwise the Details property fills the details text view.
            if (string.IsNullOrWhiteSpace(details) == true)
            {
                MessageDialog_HBox_Details.Hide();
            }
            else
            {
                MessageDialog_TextView_Details.Buffer.Text = Details;
            }

#pragma warning disable GTK002
            MessageDialog_TextView_Description.Map();
#pragma warning restore GTK002
        }
    }
}
