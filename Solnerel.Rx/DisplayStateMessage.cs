/*
 * Shows one port's full-screen, centered status text taken from a DisplayOutputMessageType value.
 * The controller sets the type through the base SetMessage, asks PeekVisibility whether the text
 * would show, and then calls ConformToState to apply it.
 */
using Solnerel.Device.XDirect;
using Solnerel.Types;

namespace Solnerel.Rx
{
    /// <summary>
    /// DisplayStateMessage is used to display a message that uses the entire screen.
    /// </summary>
    internal class DisplayStateMessage : MessageOnDisplayElement<DisplayOutputMessageType>
    {
        public DisplayStateMessage(XSession session, int portIndex)
            : base(session, DisplayOutputController.DisplayCenterMessageCompositorIndex, DisplayOutputController.DisplayCenterMessageCompositorZOrder, $"DisplayStateMessage.{portIndex}", TextOnDisplayScreenHeightFontRatio.Large)
        {
            Location = Location.Center;
            Alignment = Alignment.Middle;
        }

        public override bool PeekVisibility()
        {
            return IsActivated && MessageType != DisplayOutputMessageType.NoMessage;
        }

        /// <summary>
        /// While not activated, DoShow and the text keep their previous values; otherwise NoMessage
        /// hides the element and any other type replaces the text with that type's GetText result.
        /// </summary>
        public override void ConformToState()
        {
            if (!IsActivated)
            {
                return;
            }

            if (MessageType != DisplayOutputMessageType.NoMessage)
            {
                TextLines = new[] { MessageType.GetText() };
                DoShow = true;
            }
            else
            {
                DoShow = false;
            }
        }
    }
}
