/*
 * Finds out which touch digitizer belongs to which monitor by asking the user to touch each
 * present monitor in turn. Run enables digitizer calibration on the USB controller and subscribes
 * to touch events. It then blocks in the dialog, unsubscribes afterwards, and passes the collected
 * digitizer-to-output map to the controller only when the response is Ok. Touch events update a
 * shared monitor index and the map under a lock, then hand the label update to a Progress callback
 * and wait for it. The not-a-touch-screen button skips the current monitor. Once the index passes
 * the last monitor, Ok is clicked in code, which closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AppAndDevice;
using Utilities.Device;
using Solnerel.Rx;
using Gtk;
using NLog;
using DigitizerSettings = Utilities.Device.DigitizerSettings;

namespace Solnerel.Rx
{
    internal class DigitizerIdentificationDialog
    {
        #region Constants

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        #endregion

        #region Fields

        /// <summary>
        /// Port indexes in the order the monitors are asked for; the number shown to the user and
        /// the stored output value are each port index plus one.
        /// </summary>
        private readonly List<int> listOfPortIndexesOfMonitorPresent;

        private readonly MessageAndWidgetDialog dialog;

        /// <summary>
        /// Progress posts its callback to the SynchronizationContext captured when it is created,
        /// so the dialog must be constructed on the UI thread for the callback to run there.
        /// </summary>
        private readonly IProgress<(int CurrentIndex, bool NotifyDoubleTap, ManualResetEventSlim ManualResetEvent)>
            usbTouchedProgressEvent;

        /// <summary>
        /// Position in listOfPortIndexesOfMonitorPresent of the monitor awaiting a touch; both
        /// event handlers advance it under syncLock, and reaching Count means every monitor has
        /// been handled.
        /// </summary>
        private int currentMonitorToBeTouchedIndex;

        private readonly object syncLock = new object();

        private readonly Button notTouchScreenButton = new Button()
        {
            UseUnderline = true,
            Label = StringHelper.LoadString("DigitizerIdentificationDialog_Button_NotTouchScreen")
        };

        private readonly Label instructionLabel = new Label();

        /// <summary>
        /// Each digitizer id is recorded once; a second touch from the same digitizer causes the
        /// double-tap warning instead of a new entry.
        /// </summary>
        private readonly Dictionary<string, DigitizerSettings.LinkedDisplayOutput> linkedDisplayOutputByDigitizerId =
            new Dictionary<string, DigitizerSettings.LinkedDisplayOutput>();

        #endregion

        #region .ctor

        internal DigitizerIdentificationDialog(Window parent, List<int> listOfPortIndexesOfMonitorPresent)
        {
            this.usbTouchedProgressEvent = new Progress<(int CurrentIndex, bool NotifyDoubleTap, ManualResetEventSlim ManualResetEvent)>(
                progressInfo => // Must be run by UI thread
                {
                    // Setting the event after the label update releases the touch handler that is
                    // blocked in Wait.
                    this.CommonAfterHandling(progressInfo.CurrentIndex, progressInfo.NotifyDoubleTap);

                    progressInfo.ManualResetEvent.Set(); // Let finish UsbDigitizerTouchedEventHandler
                });

            this.listOfPortIndexesOfMonitorPresent = listOfPortIndexesOfMonitorPresent;

            var mainDialogBox = new VBox();
            var horizontalBand = new HBox();
            var touchScreenFrame = new Frame();
            var blackSpacedVerticalBox = new VBox() { Spacing = 3, BorderWidth = 6 };

            mainDialogBox.Add(this.instructionLabel);

            // Set label's horizontal proportions
            var labelLayout = mainDialogBox[this.instructionLabel] as Box.BoxChild;
            // Padding 200 on the label inside the vertical box, and on that box inside the
            // horizontal band, surrounds the instruction with a large empty area on each side.
            labelLayout.Expand = true;
            labelLayout.Fill = true;
            labelLayout.Padding = 200;

            horizontalBand.Add(mainDialogBox);

            var mainDialogBoxLayout = horizontalBand[mainDialogBox] as Box.BoxChild;
            mainDialogBoxLayout.Expand = true;
            mainDialogBoxLayout.Fill = true;
            mainDialogBoxLayout.Padding = 200;

            touchScreenFrame.Add(horizontalBand);

            blackSpacedVerticalBox.Add(touchScreenFrame);
            blackSpacedVerticalBox.Add(this.notTouchScreenButton);

            // OkCancel provides the OkButton that CommonAfterHandling clicks once every monitor
            // has been handled.
            this.dialog = new MessageAndWidgetDialog(parent, StringHelper.LoadString("OSD_Button_DigitizerIdentificationDialog"), string.Empty,
                                                     widget: blackSpacedVerticalBox,
                                                     buttonsType: ButtonsType.OkCancel);
        }

        #endregion

        #region Methods

        public void Run()
        {
            this.notTouchScreenButton.Clicked += this.NotTouchScreenButtonClickEventHandler;
            // Handlers are attached before calibration is enabled, so no touch report arrives
            // without a handler.
            MainWindow.Receiver.UsbController.UsbDigitizerTouched += this.UsbDigitizerTouchedEventHandler;

            MainWindow.Receiver.UsbController.EnableDigitizerCalibration(true);

            // Shows the instruction for the first monitor before the dialog is displayed.
            this.CommonAfterHandling(0, false);

            // Blocks until the dialog is hidden, through Ok, Cancel, Escape or the automatic Ok
            // click.
            this.dialog.Run();

            MainWindow.Receiver.UsbController.EnableDigitizerCalibration(false);

            MainWindow.Receiver.UsbController.UsbDigitizerTouched -= this.UsbDigitizerTouchedEventHandler;
            this.notTouchScreenButton.Clicked -= this.NotTouchScreenButtonClickEventHandler;

            // The map is applied only on Ok; any other response leaves the controller's mapping
            // untouched.
            if (this.dialog.ResponseType == ResponseType.Ok)
                MainWindow.Receiver.UsbController.UpdateLinkedDisplayOutputByDigitizerId(this.linkedDisplayOutputByDigitizerId);
        }

        /// <summary>
        /// currentIndex is the index just advanced to. With ports [0, 2, 3], the third new touch
        /// passes 3, which is not less than 3, so Ok is clicked. The label text uses the shared
        /// index, not the argument; with ports [0, 2] and index 1, it names monitor 3.
        /// </summary>
        private void CommonAfterHandling(int currentIndex, bool notifyDoubleTap)
        {
            if (currentIndex >= this.listOfPortIndexesOfMonitorPresent.Count)
                this.dialog.OkButton.Click();
            else if (this.currentMonitorToBeTouchedIndex >= this.listOfPortIndexesOfMonitorPresent.Count)
                return; // The last monitor was passed meanwhile; the dialog is closing.
            else
            {
                string instructionLabelText =
                    string.Format(StringHelper.LoadString("DigitizerIdentificationDialog_Label_TouchDigitizerMonitorFormat"),
                                  this.listOfPortIndexesOfMonitorPresent[this.currentMonitorToBeTouchedIndex] + 1) +
                    System.Environment.NewLine;
                if (notifyDoubleTap)
                {
                    instructionLabelText +=
                        System.Environment.NewLine +
                        StringHelper.LoadString("DigitizerIdentificationDialog_Label_TouchDigitizerMonitor_DoubleTapWarning_MU") +
                        System.Environment.NewLine;
                }

                // Markup parsing is enabled only when the double-tap warning is appended;
                // otherwise the text is set as plain text.
                this.instructionLabel.UseMarkup = notifyDoubleTap;
                if (this.instructionLabel.UseMarkup)
                    this.instructionLabel.Markup = instructionLabelText;
                else
                    this.instructionLabel.Text = instructionLabelText;

                this.instructionLabel.Justify = Justification.Center;
            }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Advances past the current monitor without recording a digitizer for it. The click
        /// already runs on the UI thread, so the label is updated directly without going through
        /// Progress.
        /// </summary>
        private void NotTouchScreenButtonClickEventHandler(object sender, EventArgs eventArgs)
        {
            int currentIdex;

            lock (this.syncLock)
            {
                currentIdex = ++this.currentMonitorToBeTouchedIndex;
            }

            this.CommonAfterHandling(currentIdex, false);
        }

        private void UsbDigitizerTouchedEventHandler(object sender, EventArgs<string> eventArgs)
        {
            int currentIndex = 0;
            bool notifyDoubleTap = false;

            lock (this.syncLock)
            {
                // Every monitor has been handled already and the dialog is closing.
                if (this.currentMonitorToBeTouchedIndex >= this.listOfPortIndexesOfMonitorPresent.Count)
                    return;

                // eventArgs.Value is the digitizer id. A new id is linked to the current monitor's
                // port index plus one, so port 2 becomes output value 3, and the index advances.
                if (!this.linkedDisplayOutputByDigitizerId.ContainsKey(eventArgs.Value))
                {
                    var linkedDisplayOutput = (DigitizerSettings.LinkedDisplayOutput)(this.listOfPortIndexesOfMonitorPresent[this.currentMonitorToBeTouchedIndex] + 1);
                    this.linkedDisplayOutputByDigitizerId.Add(eventArgs.Value, linkedDisplayOutput);

                    currentIndex = ++this.currentMonitorToBeTouchedIndex;
                }
                else
                    notifyDoubleTap = true;
            }

            // The wait happens after the lock is released, so the UI thread can still take
            // syncLock in the button handler while this thread is blocked.
            using (var manualResetEvent = new ManualResetEventSlim())
            {
                this.usbTouchedProgressEvent.Report((currentIndex, notifyDoubleTap, manualResetEvent));

                // Progress<(int CurrentIndex, bool NotifyDoubleTap,ManualResetEventSlim ManualResetEvent)> work asynchornously - it is necessary to wait
                // before report, otherwise could be communication interuppted by this custom eventhandler leaving the report unprocessed.
                manualResetEvent.Wait();
            }
        }

        #endregion
    }
}
