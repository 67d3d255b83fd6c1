/*
 * Shows a message above a caller-supplied widget in a dialog built from a builder layout. The
 * constructor hands the message, button set and focus widget to BaseDialog, with no details and
 * the Other message type. It then fills the text view, puts the widget into the alignment, reloads
 * strings and shows the children. The dialog ends up hidden, so the caller must show it.
 * UpdateMessage can later replace the text, as plain text or as markup.
 */
using System;
using Gtk;
using Solnerel.Storage.Display;
using Solnerel.Rx.Dialog;
using Solnerel.Rx.Core;


namespace Solnerel.Rx {
    public class MessageAndWidgetDialog : BaseDialog
    {
        [Builder.Object]
        private Frame MessageAndWidgetDialog_Frame;
        [Builder.Object]
        private Table MessageAndWidgetDialog_Table;
        [Builder.Object]
        private Alignment MessageAndWidgetDialog_Alignment;
        [Builder.Object]
        private HButtonBox MessageAndWidgetDialog_ButtonBox;
        [Builder.Object]
        private Label MessageAndWidgetDialog_Label_WindowTitle;
        [Builder.Object]
        private TextView MessageAndWidgetDialog_TextView_Message;

        protected override void AttachHandlersForAudit()
        {
        }

        public MessageAndWidgetDialog(BaseWindow windowParent, string title, string message, Widget widget, Gtk.ButtonsType buttonsType, Widget defaultFocusWidget)
        :
        base(nameof(MessageAndWidgetDialog), windowParent, title, message, string.Empty, Gtk.MessageType.Other, buttonsType, defaultFocusWidget)
        {
            Configure(MessageAndWidgetDialog_ButtonBox, MessageAndWidgetDialog_Label_WindowTitle);

            MessageAndWidgetDialog_TextView_Message.Buffer.Text = Description;

#pragma warning disable GTK002
            // The widget passed in goes into the alignment, and the Widget property below returns
            // that same widget to callers.
            MessageAndWidgetDialog_Alignment.Add(widget);
#pragma warning restore GTK002

            Widget = widget;
            
            this.ReloadAllStrings();
            // ShowAll makes the child tree visible first, and the Hide that follows leaves only
            // the dialog itself hidden. Its contents are then ready when the caller shows it.
            Child?.ShowAll();
            
            MessageAndWidgetDialog_TextView_Message.Map();
            
            Hide();
        }

        public Widget Widget { get; }

        public void UpdateMessage(string message, bool useMarkUp = false)
        {
            // The buffer is cleared first, so each call replaces the previous message rather than
            // adding to it.
            MessageAndWidgetDialog_TextView_Message.Buffer.Clear();

            if (useMarkUp == true)
            {
                // The buffer is empty at this point, so the markup goes in at the start iterator
                // and makes up the whole text.
                TextIter startIter = MessageAndWidgetDialog_TextView_Message.Buffer.StartIter;
                MessageAndWidgetDialog_TextView_Message.Buffer.InsertMarkup(ref startIter, message);
            }
            else
            {
                MessageAndWidgetDialog_TextView_Message.Buffer.Text = message;
            }

            // When a default focus widget was given, focus goes back to it after the text changes.
            DefaultFocusWidget?.GrabFocus();
        }
    }
}
