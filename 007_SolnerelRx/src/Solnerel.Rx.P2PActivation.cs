/*
 * Shows a window with a please-wait animation and a text view that logs point-to-point activation
 * progress. InitializeLanguageData builds a map from each progress message id to its localized
 * text. ActivatePointToPointProgressHandler looks up the text for an incoming id, formats it if
 * needed, and appends it to the log. The handler depends on that map already being built.
 */
using System.Collections.Generic;
using Solnerel.Rx.Core;
using Solnerel.Rx.Localization;
using Gdk;
using Gtk;
using Solnerel.Device.SharedResources;

namespace Solnerel.Rx
{
    public class P2PActivation : BaseWindow
    {
        [Builder.Object]
        private Grid grid;
        [Builder.Object]
        private Gtk.Image P2PActivation_Image_Wait;
        [Builder.Object]
        private Frame frame;
        [Builder.Object]
        private TextView P2PActivation_Textview_ActivatePointToPointProgress;

        /// <summary>
        /// The animation path is read once, when the type is first initialized, and every window
        /// uses it.
        /// </summary>
        static readonly string PleaseWaitImagePath = Images.PleaseWait.Path;

        /// <summary>
        /// Set only by InitializeLanguageData, and it holds exactly three message ids.
        /// </summary>
        Dictionary<PointToPointProgressMessageId, string> pointToPointMessages;

        protected override void AttachHandlersForAudit()
        {
        }

        public P2PActivation(InitDataSet initDataSet) : base(initDataSet)
        {
            P2PActivation_Image_Wait.PixbufAnimation = new PixbufAnimation(PleaseWaitImagePath);
            ShowAll();
        }

        internal void ActivatePointToPointProgressHandler(PointToPointProgressMessageId messageId, string formatParameter1, string formatParameter2)
        {
            string message;

            // An id that is not in the map adds nothing to the log.
            if (pointToPointMessages.TryGetValue(messageId, out message))
            {
                // Only the two static-IP messages are treated as format strings. They are
                // formatted only when both parameters contain non-whitespace text; otherwise the
                // template is appended unformatted.
                if ((messageId == PointToPointProgressMessageId.TxStaticIP) || (messageId == PointToPointProgressMessageId.RxStaticIP))
                {
                    if (!string.IsNullOrWhiteSpace(formatParameter1) && !string.IsNullOrWhiteSpace(formatParameter2))
                    {
                        message = string.Format(message, formatParameter1, formatParameter2);
                    }
                }

                TextBuffer textBuffer = P2PActivation_Textview_ActivatePointToPointProgress.Buffer;
                // The whole buffer text is rebuilt with the new message and a newline, so each
                // message sits on its own line after the earlier ones.
                textBuffer.Text = textBuffer.Text + message + "\n";
            }
        }

        protected override void InitializeLanguageData()
        {
            // The base initialization runs first, and then the localized texts are loaded into a
            // new map that replaces any previous one.
            base.InitializeLanguageData();

            pointToPointMessages = new Dictionary<PointToPointProgressMessageId, string>
            {
                {PointToPointProgressMessageId.TxStaticIP, StringHelper.LoadString("LoginWindow_P2P_Messages_TxStaticIP")},
                {PointToPointProgressMessageId.RxStaticIP, StringHelper.LoadString("LoginWindow_P2P_Messages_RxStaticIP")},
                {PointToPointProgressMessageId.EnablingP2P, StringHelper.LoadString("LoginWindow_P2P_Messages_Enabling")},
            };
        }
    }
}
