/*
 * Shows a modal Gtk message dialog and returns the button the user chose. The first overload
 * forwards to the second with a local flag whose final value is discarded. The second passes the
 * flag by ref to the dialog's Run, which may change it. When an owner widget is given, it relays
 * the dialog's key-release and pointer-motion events to that widget while the dialog runs.
 */
using Gtk;

namespace Solnerel.Rx
{
    internal static class MessageBox
    {
        internal static ResponseType Run(Widget widget, string title, string description, string details = null, MessageType type = MessageType.Info, ButtonsType buttons = ButtonsType.Close)
        {
            bool hideNotificationWindow = false;
            return Run(widget, title, description, ref hideNotificationWindow, details, type, buttons);
        }

        internal static ResponseType Run(Widget widget, string title, string description, ref bool hideNotificationWindow, string details = null, MessageType type = MessageType.Info, ButtonsType buttons = ButtonsType.Close)
        {
            KeyReleaseEventHandler keyReleaseHandler = null;
            MotionNotifyEventHandler motionNotifyHandler = null;
            if (widget != null)
            {
                // Forward input events of the dialog to the owner widget
                keyReleaseHandler = (o, e) => widget.ProcessEvent(e.Event);
                motionNotifyHandler = (o, e) => widget.ProcessEvent(e.Event);
            }

            var dialog = new CustomDialogMessage(title, description, details, type, buttons);
            if (keyReleaseHandler != null)
            {
                dialog.KeyReleaseEvent += keyReleaseHandler;
                dialog.MotionNotifyEvent += motionNotifyHandler;
            }

            var response = (ResponseType)dialog.Run(ref hideNotificationWindow);

            // The handlers are removed before Destroy, so the dialog holds no delegates that
            // capture the owner widget.
            if (keyReleaseHandler != null)
            {
                dialog.KeyReleaseEvent -= keyReleaseHandler;
                dialog.MotionNotifyEvent -= motionNotifyHandler;
            }
            dialog.Destroy();
            return response;
        }
    }
}
