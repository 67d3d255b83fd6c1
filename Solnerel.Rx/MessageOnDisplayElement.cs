using NLog;
using System;
using Utilities.Device;
using AppAndDevice;

namespace Solnerel.Rx
{
    /// <summary>
    /// MessageOnDisplayElement is the base for all messages that are blocking or have no timeout.
    /// Those messages don't disappear automatically so one must reset them once the issue is resolved.
    /// </summary>
    internal abstract class MessageOnDisplayElement<TMessageType> : TextOnDisplayElement where TMessageType : Enum
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        public MessageOnDisplayElement(Solnerel.Device.XDirect.XSession session, uint compositorIndex, uint compositorZOrder, string messageName, TextOnDisplayScreenHeightFontRatio fontRatio) : base(session, compositorIndex, compositorZOrder, messageName, fontRatio) { }

        protected TMessageType MessageType { get; private set; }

        protected string Details { get; private set; }

        /// <summary>
        /// Set the message that will be displayed
        /// </summary>
        /// <param name="messageType">message corresponding to an enum</param>
        /// <param name="messageDetails">[optional] fill details if needed</param>
        /// <returns>true if state has been updated</returns>
        public bool SetMessage(TMessageType messageType, string messageDetails = null)
        {
            // Changing only the details text also counts as an update, so callers re-conform on
            // detail changes too.
            if (!messageType.Equals(MessageType) || messageDetails != Details)
            {
                MessageType = messageType;
                Details = messageDetails;
                // Only stores the message; callers must call ConformToState to change what is on
                // screen.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clear message set
        /// </summary>
        public void ClearMessage()
        {
            // default is the enum value 0, which callers compare with their None value.
            MessageType = default;
            Details = null;
        }

        public abstract bool PeekVisibility();

        public abstract void ConformToState();
    }
}
