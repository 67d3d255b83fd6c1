/*
 * Base class for the application's top-level windows. It paints the window in the receiver's OSD
 * background colour, the same colour the control-styling extensions build their palettes from. It
 * listens for key releases and pointer motion, and each of them resets monitor power saving.
 * Settings changes raised by the receiver are stored, then relayed through a Progress instance to
 * a virtual handler. That handler refreshes the friendly-name label of the login and mode-choice
 * windows.
 */
using System;
using AppAndDevice;
using Solnerel.Types;
using Gdk;
using Gtk;
using Utilities.Device;

namespace Solnerel.Rx
{
    public class MainWindow : Gtk.Window
    {
        private IProgress<EventArgs<CommonSettings>> commonSettingsChangedProgress;

        public static Receiver Receiver { get; } = Program.Receiver;

        protected static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// The extension classes' static colour maps read these static colours, so using those maps
        /// also initialises Receiver from Program.Receiver.
        /// </summary>
        internal static readonly Gdk.Color BackgroundColor = Receiver.OsdBackgroundColor.ToGdkColor();
        internal static readonly Gdk.Color TextOnBackgroundColor = Receiver.TextOnOsdBackgroundColor.ToGdkColor();

        public static string ProductName { get; set; }

        protected CommonSettings LatestCommonSettings { get; set; }

        /// <summary>
        /// The pointer position is in root-window coordinates, and for a top-level window the
        /// origin comes from GetPosition rather than from the allocation. The bounds are strict:
        /// for a window at x 100 with width 200, only x from 101 to 299 counts as over it.
        /// </summary>
        internal static bool PointerIsOver(Gdk.Window rootWindow, Widget widget, out int x, out int y)
        {
            rootWindow.GetPointer(out x, out y, out _);
            var allocation = widget.Allocation;
            int x0 = allocation.X, y0 = allocation.Y;
            if (widget is Gtk.Window gtkWindow)
            {
                gtkWindow.GetPosition(out x0, out y0);
            }
            return (x0 + allocation.Width > x) && (x > x0) && (y0 + allocation.Height > y) && (y > y0);
        }

        protected MainWindow() : base(Gtk.WindowType.Toplevel)
        {
            ModifyBg(StateType.Normal, BackgroundColor);

            AddEvents((int)(EventMask.KeyReleaseMask | EventMask.PointerMotionMask));

            // Progress captures the synchronization context current at construction. Report from
            // the receiver's event thread then runs the handler on that context, or on the thread
            // pool if there was none.
            commonSettingsChangedProgress = new Progress<EventArgs<CommonSettings>>(
                progressInfo =>
                {
                    CommonSettingsChangedProgressHandler(progressInfo);
                });
            Receiver.CommonSettingsChanged += CommonSettingsChangedHandler;

            ProductName = StringHelper.LoadString("ManufacturerAndProductName");
        }

        protected virtual void CommonSettingsChangedProgressHandler(EventArgs<CommonSettings> e)
        {
            Label friendlyNameLabel = null;
            if (this is ChooseOperationalMode chooseOperationalMode)
            {
                friendlyNameLabel = GtkHelper.FindChildByName<Label>(chooseOperationalMode, "ChooseOperationalMode_Label_FriendlyNameConfigChoice");
            }
            else if (this is LoginWindow loginWindow)
            {
                friendlyNameLabel = GtkHelper.FindChildByName<Label>(loginWindow, "LoginWindow_Label_FriendlyName");
            }

            // For any other window type the label stays null, and UpdateFriendlyName does nothing.
            UpdateFriendlyName(e.Value.FriendlyName, friendlyNameLabel);
        }

        protected void UpdateFriendlyName(string friendlyName, Label label)
        {
            // The name is compared with the label's displayed text, so an unchanged name leaves
            // the label untouched.
            if (label != null && friendlyName != label.Text)
            {
                string newLabelMarkup = string.Empty;
                if (!string.IsNullOrWhiteSpace(friendlyName))
                {
                    // The friendly name is escaped because it goes into the markup. An empty name
                    // falls back to the serial number.
                    newLabelMarkup = $"<span size=\"x-large\">{System.Security.SecurityElement.Escape(friendlyName)}</span>";
                }
                else
                {
                    newLabelMarkup = $"<span size=\"x-large\">{Receiver.GetCommonInformationClone()?.SerialNumber}</span>";
                }
                label.Markup = newLabelMarkup;
            }
        }

        protected override bool OnKeyReleaseEvent(EventKey eventKey)
        {
            // Ctrl+Print is tested first, because the plain Print branch below would otherwise
            // catch it. Shift is passed on as a flag.
            if (eventKey.Key == Gdk.Key.Print && eventKey.State.HasFlag(ModifierType.ControlMask))
            {
                Receiver.CaptureDisplayOutputCompositors(eventKey.State.HasFlag(ModifierType.ShiftMask));
            }
            else if (eventKey.Key == Gdk.Key.Print)
            {
                Receiver.CaptureOSD();
            }
            else if (eventKey.Key == Gdk.Key.Escape)
            {
                if (this is OSD osdWindow)
                {
                    osdWindow.OnCloseButtonClicked(this, new EventArgs());
                }
            }
            // Runs for every key release, including keys that trigger none of the branches above.
            Receiver?.ResetMonitorsPowerSaving();
            return base.OnKeyReleaseEvent(eventKey);
        }

        protected override bool OnMotionNotifyEvent(EventMotion evnt)
        {
            Receiver?.ResetMonitorsPowerSaving();

            return base.OnMotionNotifyEvent(evnt);
        }

        private void CommonSettingsChangedHandler(object sender, AppAndDevice.EventArgs<CommonSettings> e)
        {
            LatestCommonSettings = e.Value;
            commonSettingsChangedProgress?.Report(e);
        }
    }
}
