/*
 * Drives the large centered message from a StreamMessageType: NoMessage hides it, and any other
 * type shows the text that GetText builds with Details, split into display lines. PeekVisibility
 * reports from activation and message type whether it should show, without changing any state.
 */
using System;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using NLog;
using Utilities.Device;
using AppAndDevice;

namespace Solnerel.Rx
{
    /// <summary>
    /// Messages for the central area
    /// </summary>
    internal class StreamStateMessage : MessageOnDisplayElement<StreamMessageType>
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        public StreamStateMessage(
            XSession session,
            uint compositorIndex,
            uint compositorZOrder,
            string name)
            : base(session, compositorIndex, compositorZOrder, name, TextOnDisplayScreenHeightFontRatio.Large)
        {
            this.Location = Location.Middle;
            this.Alignment = Alignment.Center;
        }

        public override Boolean PeekVisibility()
        {
            // ConformToState does not check IsActivated, so a message can be set up while the
            // element is not activated, and this still reports it hidden.
            return this.IsActivated && this.MessageType != StreamMessageType.NoMessage;
        }

        public override void ConformToState()
        {
            if (this.MessageType == StreamMessageType.NoMessage)
            {
                this.DoShow = false;
                return;
            }

            // StringSplitOptions.None keeps empty entries, so "A", an empty line and "B" joined by
            // Environment.NewLine become three display lines; TextLines is set before DoShow is
            // turned on.
            this.TextLines = this.MessageType.GetText(this.Details).Split(new String[] { Environment.NewLine }, StringSplitOptions.None);
            this.DoShow = true;
        }
    }
}
