/*
 * Shows a modal dialog window with a row of standard buttons chosen by ButtonsType, and blocks the
 * caller until it is closed. Subclasses build their own layout and must call Configure with their
 * button box and title label; Configure creates the buttons, wires their click handler and sets
 * the title markup. Run shows the window and grabs pointer and keyboard. It then pumps GTK events
 * itself until the window is hidden or the hideability dictionary reports true for the given key,
 * and finally detaches handlers and destroys the window. A button click records a ResponseType and
 * hides the window, while Escape only hides it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Solnerel.Rx;
using Gdk;
using Gtk;
using Utilities.Device;
using AppAndDevice;
using NLog;
using static Solnerel.Rx.OSD;
using Window = Gtk.Window;

namespace Solnerel.Rx
{
    public abstract class BaseDialog : Window
    {
        #region Fields

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Pairs of stock id and response built by ConfigureButtons; Configure reads it right after
        /// building it, so ConfigureButtons must run first.
        /// </summary>
        private IList<(string Text, ResponseType Response)> buttonsConfiguration;

        private Widget widget;

        private string title;

        private string description;

        private string details;

        private MessageType messageType;

        /// <summary>
        /// Placeholder until Configure swaps in the subclass's box; CleanUp walks whichever box is
        /// set at that time.
        /// </summary>
        private HButtonBox buttonBox = new HButtonBox();

        private ButtonsType buttonType = ButtonsType.Close;

        /// <summary>
        /// Stays None until a button is clicked; hiding through Escape or from outside leaves the
        /// previous value.
        /// </summary>
        private ResponseType responseType = ResponseType.None;

        #endregion

        #region .ctor

        public BaseDialog(Window windowParent, string title, string description, string details = null,
                          MessageType messageType = MessageType.Info, ButtonsType buttonType = ButtonsType.Close)
            : base(Gtk.WindowType.Toplevel)
        {
            this.widget = windowParent;
            this.title = title;
            this.description = description;
            this.details = details;
            this.messageType = messageType;
            this.buttonType = buttonType;

            // The dialog type hint, the transient parent and modality keep the window above its
            // parent and block input to the application's other windows.
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.TransientFor = windowParent;
            this.Modal = true;

            // No button exists yet at this point, so every null check in UpdateButtons skips; the
            // labels are localized later, inside Configure.
            this.UpdateButtons();
        }

        #endregion

        #region Properties

        public ResponseType ResponseType => this.responseType;

        public Button OkButton { get; private set; }

        public Button CancelButton { get; private set; }

        public Button YesButton { get; private set; }

        public Button NoButton { get; private set; }

        public Button CloseButton { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Run ends when the window is no longer visible, or when the dictionary maps
        /// hideNotificationWindow to true. The dictionary is read again on every pass, so other
        /// code can end the dialog by setting that entry. A null dictionary leaves isHideable
        /// false, and TryGetValue resets it to false when the key is missing.
        /// </summary>
        public void Run(System.Collections.Generic.Dictionary<HideNotificationWindow, bool> hideabilityByNotificationWindow = null,
                        HideNotificationWindow hideNotificationWindow = HideNotificationWindow.None)
        {
            this.ShowAll();

            // Passing the dialog itself as sender takes the non-ComboBox path: the pointer is
            // grabbed if no grab is active, and the keyboard is grabbed.
            this.ReGrabFocus(this, EventArgs.Empty);

            // OK button has initial focus by default
            GtkHelper.FindFirstChild<Button>(this)?.GrabFocus();

            bool isHideable = false;
            while (this.Visible && !isHideable)
            {
                hideabilityByNotificationWindow?.TryGetValue(hideNotificationWindow, out isHideable);

                // Handles one pending event per pass; when the queue is empty it sleeps 100 ms
                // rather than spinning, so a hide can take up to about 100 ms to end the loop.
                if (Application.EventsPending())
                    Application.RunIteration();
                else
                    Thread.Sleep(100);
            }

            // Runs however the loop ended; because CleanUp destroys the window, each instance
            // serves a single Run.
            this.CleanUp();
        }

        /// <summary>
        /// Identifies the sender by reference against the shortcut properties. A button that
        /// matches none of them leaves responseType unchanged but still hides the window, which
        /// ends Run's loop because Visible turns false.
        /// </summary>
        protected virtual void OnButtonClicked(object sender, EventArgs e)
        {
            Button button = sender as Button;

            if (button == this.OkButton) this.responseType = ResponseType.Ok;
            else if (button == this.CancelButton) this.responseType = ResponseType.Cancel;
            else if (button == this.YesButton) this.responseType = ResponseType.Yes;
            else if (button == this.NoButton) this.responseType = ResponseType.No;
            else if (button == this.CloseButton) this.responseType = ResponseType.Close;

            this.Hide();
        }

        protected void Configure(HButtonBox buttonBox, Label windowTitle)
        {
            this.buttonBox = buttonBox;

            this.WindowPosition = WindowPosition.Center;

            // Re-grabs pointer and keyboard each time the pointer leaves the window, so input
            // stays with the dialog.
            this.LeaveNotifyEvent += this.ReGrabFocus;

            this.ConfigureButtons(this.buttonType);

            // Create dialog buttons
            foreach ((string Text, ResponseType Response) in this.buttonsConfiguration)
            {
                // The label starts as the stock id, and UseStock makes GTK show it as a stock
                // item; the stock icon is then hidden.
                Button button = new Button(Text);
                button.UseStock = true;
                button.Image.Hide(); // Hide icon
                button.Clicked += this.OnButtonClicked;

                this.buttonBox.Add(button);
            }

            // Assign created dialog buttons to shortcuts for further use
            this.OkButton = Array.Find(this.buttonBox.Children, element => (element as Button)?.Label == Stock.Ok) as Button;
            // These lookups, and the OkButton one above, match each child's label against a stock
            // id, which is still the label at this point. A type missing from the configuration
            // leaves its property null; for example, YesNo leaves OkButton, CancelButton and
            // CloseButton null.
            this.CancelButton = Array.Find(this.buttonBox.Children, element => (element as Button)?.Label == Stock.Cancel) as Button;
            this.YesButton = Array.Find(this.buttonBox.Children, element => (element as Button)?.Label == Stock.Yes) as Button;
            this.NoButton = Array.Find(this.buttonBox.Children, element => (element as Button)?.Label == Stock.No) as Button;
            this.CloseButton = Array.Find(this.buttonBox.Children, element => (element as Button)?.Label == Stock.Close) as Button;

            windowTitle.Markup = $"<span size=\"x-large\"><b>{this.title}</b></span>";

            // The window stays hidden until Run calls ShowAll. UpdateButtons replaces the stock
            // labels with localized text, so it must come after the lookups above, which depend on
            // those labels.
            this.Hide();
            this.UpdateButtons();
        }

        /// <summary>
        /// A ComboBox sender gets the pointer grabbed to its own GdkWindow, and the method returns
        /// with no keyboard grab. Any other sender grabs the pointer to the dialog only when no
        /// grab is active, then grabs the keyboard. Both pointer grabs confine the pointer to the
        /// dialog's GdkWindow, use a copy of UIManager.CursorImage with hotspot 0,0, and pass time
        /// 0, which means the current time.
        /// </summary>
        protected void ReGrabFocus(object sender, EventArgs e)
        {
            GrabStatus pointerGrabStatus = GrabStatus.AlreadyGrabbed;

            if (sender is ComboBox)
            {
                pointerGrabStatus = Pointer.Grab((sender as ComboBox).GdkWindow,
                                                 true, EventMask.PointerMotionMask | EventMask.ButtonMotionMask, this.GdkWindow,
                                                 new Cursor(this.Display, UIManager.CursorImage.Copy(), 0, 0), 0);
                return;
            }
            else
            {
                // ComboBox's dropdown has own GdkWindow
                // Avoid pointer grabbing, as it disables dropdown
                if (!Pointer.IsGrabbed)
                    pointerGrabStatus = Pointer.Grab(this.GdkWindow,
                                                     true, EventMask.PointerMotionMask | EventMask.ButtonMotionMask, this.GdkWindow,
                                                     new Cursor(this.Display, UIManager.CursorImage.Copy(), 0, 0), 0);
            }

            Keyboard.Grab(this.GdkWindow, true, 0);
        }

        protected virtual void CleanUp()
        {
            // Detaches OnButtonClicked from each child of the box that Configure installed, then
            // destroys the window.
            foreach (Button button in this.buttonBox)
                button.Clicked -= this.OnButtonClicked;

            this.Destroy();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Ctrl+Print captures the display output compositors, passing whether Shift was also held;
        /// Print alone captures the OSD. Escape hides the dialog and consumes the event before the
        /// power-saving reset. Every other key release, the Print ones included, resets monitor
        /// power saving and goes to the base handler.
        /// </summary>
        protected override bool OnKeyReleaseEvent(EventKey eventKey)
        {
            if (eventKey.Key == Gdk.Key.Print && eventKey.State.HasFlag(ModifierType.ControlMask))
                MainWindow.Receiver.CaptureDisplayOutputCompositors(eventKey.State.HasFlag(ModifierType.ShiftMask));
            else if (eventKey.Key == Gdk.Key.Print)
                MainWindow.Receiver.CaptureOSD();
            else if (eventKey.Key == Gdk.Key.Escape)
            {
                this.Hide();
                return true;
            }

            MainWindow.Receiver?.ResetMonitorsPowerSaving();
            return base.OnKeyReleaseEvent(eventKey);
        }

        protected override bool OnMotionNotifyEvent(EventMotion evnt)
        {
            // Any pointer motion over the dialog counts as activity for monitor power saving.
            MainWindow.Receiver?.ResetMonitorsPowerSaving();
            return base.OnMotionNotifyEvent(evnt);
        }

        #endregion

        #region Helpers

        protected void UpdateControls()
        {
            this.ReloadAllStrings();
        }

        /// <summary>
        /// Maps the button type to an ordered list that Configure adds left to right; for example,
        /// OkCancel yields Ok then Cancel. None yields an empty list, so no buttons are created and
        /// the dialog closes only through Escape or the hideability dictionary.
        /// </summary>
        private void ConfigureButtons(ButtonsType buttons)
        {
            List<(string Text, ResponseType Response)> buttonsConfiguration = new List<(string Text, ResponseType Response)>();

            switch (buttons)
            {
                case ButtonsType.Cancel:
                    buttonsConfiguration.Add((Stock.Cancel, ResponseType.Cancel));
                    break;
                case ButtonsType.Close:
                    buttonsConfiguration.Add((Stock.Close, ResponseType.Close));
                    break;
                case ButtonsType.None:
                    break;
                case ButtonsType.Ok:
                    buttonsConfiguration.Add((Stock.Ok, ResponseType.Ok));
                    break;
                case ButtonsType.OkCancel:
                    buttonsConfiguration.Add((Stock.Ok, ResponseType.Ok));
                    buttonsConfiguration.Add((Stock.Cancel, ResponseType.Cancel));
                    break;
                case ButtonsType.YesNo:
                    buttonsConfiguration.Add((Stock.Yes, ResponseType.Yes));
                    buttonsConfiguration.Add((Stock.No, ResponseType.No));
                    break;
            }

            this.buttonsConfiguration = buttonsConfiguration;
        }

        /// <summary>
        /// Relabels only the buttons that exist with the localized strings for their Button_* keys.
        /// </summary>
        private void UpdateButtons()
        {
            if (this.OkButton is not null)
                this.OkButton.Label = StringHelper.LoadString("Button_OK");
            if (this.CancelButton is not null)
                this.CancelButton.Label = StringHelper.LoadString("Button_Cancel");
            if (this.YesButton is not null)
                this.YesButton.Label = StringHelper.LoadString("Button_Yes");
            if (this.NoButton is not null)
                this.NoButton.Label = StringHelper.LoadString("Button_No");
            if (this.CloseButton is not null)
                this.CloseButton.Label = StringHelper.LoadString("Button_Close");
        }

        #endregion
    }
}
