/*
 * A popup that logs firmware update progress as lines of text under a waiting animation. The
 * constructor applies either the custom or the default theme, choosing the CSS classes and the
 * animation, then shows every widget. InitializeLanguageData builds the map from message id to
 * localized text. UpdateFirmwareProgressHandler looks up each incoming id, fills in format
 * parameters for some ids and appends the result to the text view. The handler needs that map to
 * be built first, because it reads the map without a null check.
 */
namespace Solnerel.Rx
{
    using System;
    using System.Collections.Generic;

    using Images = Solnerel.Device.SharedResources.Images;

    /// <summary>
    /// Displays a popup to explain the update firmware process.
    /// </summary>
    public class FirmwareUpdateWindow : BaseWindow
    {
        /// <summary>
        /// Both animation paths are resolved once for the type; the constructor loads only the one
        /// matching the chosen theme.
        /// </summary>
        private static readonly string PleaseWaitCustomThemeImagePath = Images.PleaseWait.Path;
        private static readonly string PleaseWaitDefaultThemeImagePath = Images.PleaseWaitDefaultTheme.Path;

        /// <summary>
        /// These widgets are bound by field name from the Gtk builder definition through the
        /// attribute.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private Gtk.Grid FirmwareUpdateWindow_Grid;
        [Gtk.Builder.ObjectAttribute] private Gtk.Frame FirmwareUpdateWindow_Frame;
        [Gtk.Builder.ObjectAttribute] private Gtk.TextView FirmwareUpdateWindow_Textview_ActivatePointToPointProgress;
        [Gtk.Builder.ObjectAttribute] private Gtk.Image FirmwareUpdateWindow_Image_Wait;
        [Gtk.Builder.ObjectAttribute] private Gtk.Label FirmwareUpdateWindow_Label_Title_MU;

        /// <summary>
        /// Dictionary map for the firmware update ids to firmware update messages.
        /// </summary>
        private Dictionary<FirmwareUpdateProgressMessageId, string> messagesById;

        /// <inheritdoc/>
        protected override void AttachHandlersForAudit()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareUpdateWindow"/> class.
        /// </summary>
        /// <param name="initDataSet">The initialization dataset.</param>
        /// <param name="addCustomStyle">If true, the custom css theme will be applied.</param>
        public FirmwareUpdateWindow(InitDataSet initDataSet, bool addCustomStyle)
            : base(initDataSet)
        {
            if (addCustomStyle)
            {
                // The "custom" and "custom_title" classes let the stylesheet restyle the window,
                // the text view and the title only when the custom theme is on.
                this.StyleContext.AddClass("custom");
                this.FirmwareUpdateWindow_Textview_ActivatePointToPointProgress.StyleContext.AddClass("custom");
                this.FirmwareUpdateWindow_Image_Wait.PixbufAnimation = new(PleaseWaitCustomThemeImagePath);
                this.FirmwareUpdateWindow_Label_Title_MU.StyleContext.AddClass("custom_title");
            }
            else
            {
                this.FirmwareUpdateWindow_Image_Wait.PixbufAnimation = new(PleaseWaitDefaultThemeImagePath);
            }

            // Shows the window together with all of its child widgets, including the animation.
            this.ShowAll();
        }

        /// <summary>
        /// Displays the firmware updating progress message.
        /// </summary>
        /// <param name="messageId">The firmware update message identifier.</param>
        /// <param name="formatParameter1">The first format parameter.</param>
        /// <param name="formatParameter2">The second format parameter.</param>
        internal void UpdateFirmwareProgressHandler(FirmwareUpdateProgressMessageId messageId, string formatParameter1, string formatParameter2)
        {
            // Ids with no entry in the map are dropped silently and add nothing to the view.
            if (this.messagesById.TryGetValue(messageId, out string message))
            {
                // The updating messages are formatted only when both parameters are non-blank.
                // Otherwise the template is shown as loaded, so a call with "1.2" and " " displays
                // its placeholders unfilled.
                if ((messageId == FirmwareUpdateProgressMessageId.UpdatingRxFirmware ||
                     messageId == FirmwareUpdateProgressMessageId.UpdatingTxFirmware) &&
                    (!string.IsNullOrWhiteSpace(formatParameter1) && !string.IsNullOrWhiteSpace(formatParameter2)))
                {
                    message = string.Format(message, formatParameter1, formatParameter2);
                }
                else if (messageId == FirmwareUpdateProgressMessageId.ProgressFirmware)
                {
                    // Only the first parameter is used; a null argument formats as an empty
                    // string.
                    message = string.Format(message, formatParameter1);
                }

                Gtk.TextBuffer textBuffer = this.FirmwareUpdateWindow_Textview_ActivatePointToPointProgress.Buffer;
                // Each message is added as its own line, so earlier progress stays visible; the
                // whole buffer text is reassigned on every call.
                textBuffer.Text += message + "\n";
            }
        }

        /// <inheritdoc/>
        protected override void InitializeLanguageData()
        {
            // Base language data is set up first. The map is then rebuilt, so a later call
            // replaces it with freshly loaded strings.
            base.InitializeLanguageData();
            // The Tx and Rx results share a string key for success and another for failure, so
            // both devices show the same wording.
            this.messagesById = new()
            {
                { FirmwareUpdateProgressMessageId.FirmwareVersion, StringHelper.LoadString("P2PFirmwareUpdateWindow_Messages_FirmwareVersion") },
                { FirmwareUpdateProgressMessageId.UpdatingRxFirmware, StringHelper.LoadString("P2PFirmwareUpdateWindow_Messages_UpdatingRxFirmware") },
                { FirmwareUpdateProgressMessageId.UpdatingTxFirmware, StringHelper.LoadString("P2PFirmwareUpdateWindow_Messages_UpdatingTxFirmware") },
                { FirmwareUpdateProgressMessageId.ProgressFirmware, StringHelper.LoadString("P2PFirmwareUpdateWindow_Messages_FirmwareProgress_Format") },
                { FirmwareUpdateProgressMessageId.FirmwareTxUploadSucceeded, StringHelper.LoadString("P2PFirmwareUpdateWindow_Messages_FirmwareUploadSucceeded") },
                { FirmwareUpdateProgressMessageId.FirmwareTxUploadFailed, StringHelper.LoadString("P2PFirmwareUpdateWindow_Messages_FirmwareUploadFailed") },
                { FirmwareUpdateProgressMessageId.FirmwareRxUploadSucceeded, StringHelper.LoadString("P2PFirmwareUpdateWindow_Messages_FirmwareUploadSucceeded") },
                { FirmwareUpdateProgressMessageId.FirmwareRxUploadFailed, StringHelper.LoadString("P2PFirmwareUpdateWindow_Messages_FirmwareUploadFailed") },
            };
        }
    }
}
