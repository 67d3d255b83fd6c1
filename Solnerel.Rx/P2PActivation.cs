/*
 * Shows a waiting animation and a read-only text log that gains one line for each reported step of
 * point-to-point activation. The constructor builds the widgets, loads the animated image from the
 * local image directory, sets the text colours, and then swaps in localized step messages.
 * ActivatePointToPointProgressHandler turns a step index into its message, fills in the unit id
 * and addresses when both are given, and appends the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Unix;
using Gtk;
using Gdk;

namespace Solnerel.Rx
{
    public partial class P2PActivation: MainWindow
    {
        /// <summary>
        /// Step messages in index order: locating, Tx static IP, Rx static IP, enabling. Only
        /// entries 1 and 2 take the {0} id and {1} address placeholders.
        /// </summary>
        private List<string> pointToPointMessages = new() {
            Catalog.GetString("Locating transmitter...")
            , Catalog.GetString("The Tx {0} is configured in static IP address at {1}.")
            , Catalog.GetString("The Rx {0} is configured in static IP address at {1}.")
            , Catalog.GetString("Enabling point-to-point mode...")
        };

        private static readonly string PleaseWait = System.IO.Path.Combine(Program.LocalImageDir, "please_wait_alpha.gif");

        public P2PActivation()
        {
            this.Build();

            P2PActivation_Image_Wait.PixbufAnimation = new PixbufAnimation(PleaseWait);

            GtkTextViewExtension.SetColors(P2PActivation_Textview_ActivatePointToPointProgress);

            // Runs after Build and replaces the initial list with resource strings in the same
            // step order.
            UpdateLanguageMessages();
        }

        internal void ActivatePointToPointProgressHandler(int index, string uuid, string iPAddresses)
        {
            if (index >= 0)
            {
                // An index beyond the list yields null from ElementAtOrDefault. When either the id
                // or the addresses are blank, the message is appended without formatting.
                string text = pointToPointMessages.ElementAtOrDefault(index);
                if (!string.IsNullOrWhiteSpace(uuid) && !string.IsNullOrWhiteSpace(iPAddresses))
                {
                    text = string.Format(text, uuid, iPAddresses);
                }
                var textBuffer = P2PActivation_Textview_ActivatePointToPointProgress.Buffer;
                // Appends by reassigning the buffer's whole text, one line per step. A negative
                // index adds nothing.
                textBuffer.Text += $"{text}\n";
            }
        }

        private void UpdateLanguageMessages()
        {
            pointToPointMessages = new()
            {
                StringHelper.LoadString("LoginWindow_P2P_Messages_LocatingTX")
                , StringHelper.LoadString("LoginWindow_P2P_Messages_TxStaticIP")
                , StringHelper.LoadString("LoginWindow_P2P_Messages_RxStaticIP")
                , StringHelper.LoadString("LoginWindow_P2P_Messages_Enabling")
            };
        }
    }
}
