namespace Solnerel.Rx
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using AppAndDevice;
    using Solnerel.Device;
    using Gtk;
    using NLog;
    using Utilities.Device;
    using static LogHelper;

    /// <summary>
    /// Represent dialog,in which the user can choosen which physical digitizer is linked with the displayed image.
    /// </summary>
    internal class DigitizerIdentificationDialog
    {
        /// <summary>
        /// The logger of the class.
        /// </summary>
        private static readonly LoggerExt Log = new (LogManager.GetCurrentClassLogger());

        /// <summary>
        /// The label showing the instruction to the user.
        /// </summary>
        private readonly Label instructionLabel = new ();

        /// <summary>
        /// The dictionary by digitizer identification
        /// </summary>
        private readonly Dictionary<string, LinkedDisplayOutput> linkedDisplayOutputByDigitizerId = new ();

        /// <summary>
        /// The port indexes of the monitors present.
        /// </summary>
        private readonly List<int> listOfPortIndexesOfMonitorPresent;

        /// <summary>
        /// The MessageDialog.
        /// </summary>
        private readonly MessageAndWidgetDialog dialog;

        /// <summary>
        /// The progress event notifying the GUI thread below about the new touching.
        /// </summary>
        private readonly IProgress<(bool DuplicatedInfo, ManualResetEventSlim ManualResetEvent)> usbTouchedProgressEvent;

        /// <summary>
        /// Contains the current USB controller (Note: Don't store the controller forever)
        /// </summary>
        private readonly IUsbController usbController;

        /// <summary>
        /// By using this object the shared variables are locked.
        /// </summary>
        private readonly object syncLock = new ();

        /// <summary>
        /// The index of the current physical monitor.
        /// </summary>
        private int currentMonitorToBeTouchedIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitizerIdentificationDialog"/> class.
        /// </summary>
        /// <param name="parent">The parent window.</param>
        /// <param name="listOfPortIndexesOfMonitorPresent">The list of port indexes of monitor present.</param>
        /// <param name="usbController">The USB controller</param>
        internal DigitizerIdentificationDialog(BaseWindow parent, List<int> listOfPortIndexesOfMonitorPresent, IUsbController usbController)
        {
            // The controller is only borrowed for the lifetime of this dialog; event handlers are
            // attached in Run and detached again before it returns.
            this.usbController = usbController;

            // Progress captures the synchronization context of the constructing thread, so the
            // callback runs on the GUI thread; it must be created there for the label updates to
            // be legal.
            this.usbTouchedProgressEvent = new Progress<(bool DuplicatedInfo, ManualResetEventSlim ManualResetEvent)>(progressInfo =>
            {
                this.CommonAfterHandling(progressInfo.DuplicatedInfo);
                // Releases the USB thread blocked in UsbDigitizerTouchedEventHandler; without this
                // Set the touch handler would wait forever.
                progressInfo.ManualResetEvent.Set();
            });

            this.listOfPortIndexesOfMonitorPresent = listOfPortIndexesOfMonitorPresent;

            // Init layout controls of message dialog
            var nextDigitizerFrame = new Frame();
            var nextDisplayBox = new Box(Orientation.Vertical, 3)
            {
                BorderWidth = 6,
            };
            var nextDisplayButton = new Button
            {
                UseUnderline = true,
                Label = StringHelper.LoadString("DigitizerIdentificationDialog_Button_NextDisplay"),
            };

            // The large margin keeps the instruction text well away from the frame edges so the
            // prompt stays readable on a touch monitor.
            this.instructionLabel.Margin = 100;
            nextDigitizerFrame.Add(this.instructionLabel);

            nextDisplayBox.Add(nextDigitizerFrame);
            nextDisplayBox.Add(nextDisplayButton);

            // Setup the message dialog
            this.dialog = new MessageAndWidgetDialog(parent, StringHelper.LoadString("MainWindow_Button_DigitizerIdentificationDialog"), string.Empty, nextDisplayBox, ButtonsType.OkCancel, nextDisplayButton);
        }

        /// <summary>
        /// Run the dialog.
        /// </summary>
        public void Run()
        {
            // Link the button 'Show next display'
            var nextDisplayButton = GtkHelper.FindFirstChild<Button>(this.dialog.Widget as Container);
            // Handlers are attached only while the dialog runs and are removed after it closes, so
            // repeated Run calls never stack subscriptions.
            nextDisplayButton.Clicked += this.NextDisplayButtonClickEventHandler;

            this.usbController.UsbDigitizerTouched += this.UsbDigitizerTouchedEventHandler;
            // Matching is enabled only after the touch handler is attached, so no touch reported
            // in between is lost.
            this.usbController.RequestEnableDigitizerMatching(true);
            // Shows the prompt for the first monitor before the modal loop starts.
            this.CommonAfterHandling(false);

            var responseType = this.dialog.Run(null, BaseWindow.AutoCloseDialog.None);

            // Matching is disabled before the handler is detached, so no touch arrives while no
            // handler is listening.
            this.usbController.RequestEnableDigitizerMatching(false);
            this.usbController.UsbDigitizerTouched -= this.UsbDigitizerTouchedEventHandler;

            // Unlink the button 'Show next display'
            nextDisplayButton.Clicked -= this.NextDisplayButtonClickEventHandler;

            // Only a dialog closed with OK saves the new links
            if (responseType == ResponseType.Ok)
            {
                // Send new links to the USB controller
                this.usbController.RequestUpdateLinkedDisplayOutputByDigitizerId(this.linkedDisplayOutputByDigitizerId);
            }
        }

        /// <summary>
        /// Mark the current physical monitor as 'found'
        /// </summary>
        /// <param name="notifyDoubleTap">if set to <c>true</c> the double-tap warning is shown.</param>
        private void CommonAfterHandling(bool notifyDoubleTap)
        {
            var linkedMonitorsCount = 0;
            lock (this.syncLock)
            {
                if (this.currentMonitorToBeTouchedIndex >= this.listOfPortIndexesOfMonitorPresent.Count)
                {
                    return;
                }

                // The stored link value is the port index plus 2, while the displayed monitor
                // number is the port index plus 1; for port 0 the link value is 2 and the user
                // sees monitor 1. Both offsets must stay in step with
                // UsbDigitizerTouchedEventHandler.
                var monitorIndex = this.listOfPortIndexesOfMonitorPresent[this.currentMonitorToBeTouchedIndex] + 2;
                // Counts how many digitizers are already linked to the current monitor, so the
                // user sees progress when several digitizers share one monitor.
                linkedMonitorsCount = this.linkedDisplayOutputByDigitizerId.Values.Count(i => (int)i == monitorIndex);
            }

            var instructionText = string.Format(
                StringHelper.LoadString("DigitizerIdentificationDialog_Label_TouchDigitizerMonitorFormat"),
                this.listOfPortIndexesOfMonitorPresent[this.currentMonitorToBeTouchedIndex] + 1,
                linkedMonitorsCount) + Environment.NewLine;

            if (notifyDoubleTap)
            {
                instructionText += Environment.NewLine + StringHelper.LoadString("DigitizerIdentificationDialog_Label_TouchDigitizerMonitor_DoubleTapWarning_MU") + Environment.NewLine;
            }

            // Markup is switched on only for the double-tap warning, whose resource text carries
            // markup; plain instruction text is set as Text so markup characters in it are not
            // interpreted.
            this.instructionLabel.UseMarkup = notifyDoubleTap;
            if (this.instructionLabel.UseMarkup)
            {
                this.instructionLabel.Markup = instructionText;
            }
            else
            {
                this.instructionLabel.Text = instructionText;
            }

            this.instructionLabel.Justify = Justification.Center;
        }

        /// <summary>
        /// EventHandler if user wants to show the next display.
        /// </summary>
        /// <param name="sender">
        /// The sending object.
        /// </param>
        /// <param name="eventArgs">
        /// The event args.
        /// </param>
        private void NextDisplayButtonClickEventHandler(object sender, EventArgs eventArgs)
        {
            bool isLastMonitor = false;
            lock (this.syncLock)
            {
                // The index is advanced under the lock because the USB thread reads it to choose
                // the monitor for a new touch.
                this.currentMonitorToBeTouchedIndex++;
                // Past the last monitor the index equals the list count; it must not be used for
                // indexing after this point.
                isLastMonitor = this.currentMonitorToBeTouchedIndex >= this.listOfPortIndexesOfMonitorPresent.Count;
            }

            if (isLastMonitor)
            {
                // After the last monitor the dialog is closed as if OK had been pressed, so the
                // links are saved. Returning here skips CommonAfterHandling, which would index
                // past the end of the list.
                this.dialog.OkButton.Click();
                return;
            }

            this.CommonAfterHandling(false);
        }

        /// <summary>
        /// Eventhandler if an user touches a touch monitor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private void UsbDigitizerTouchedEventHandler(object sender, EventArgs<string> eventArgs)
        {
            var linkedInfoIsDuplicated = false;
            lock (this.syncLock)
            {
                if (this.currentMonitorToBeTouchedIndex >= this.listOfPortIndexesOfMonitorPresent.Count)
                {
                    return;
                }

                // A digitizer keeps its first link; touching it again on a later monitor only
                // shows the double-tap warning and never moves it.
                if (!this.linkedDisplayOutputByDigitizerId.ContainsKey(eventArgs.Value))
                {
                    // The same plus-2 offset as in CommonAfterHandling maps the port index onto
                    // the link value.
                    var linkedMonitorIndex = (LinkedDisplayOutput)(this.listOfPortIndexesOfMonitorPresent[this.currentMonitorToBeTouchedIndex] + 2);
                    this.linkedDisplayOutputByDigitizerId.Add(eventArgs.Value, linkedMonitorIndex);
                }
                else
                {
                    linkedInfoIsDuplicated = true;
                }
            }

            // Wait until the GUI thread has handled the touch, so only one event is processed at a time
            using var handleHeightUpdateDone = new ManualResetEventSlim();
            this.usbTouchedProgressEvent.Report((linkedInfoIsDuplicated, handleHeightUpdateDone));
            // Blocks the USB event thread until the GUI thread has updated the label, so touches
            // are handled one after another and in order.
            handleHeightUpdateDone.Wait();
        }
    }
}
