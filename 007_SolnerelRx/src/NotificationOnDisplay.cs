/*
 * Two text elements shown on one display port, each drawn by its base class from the TextLines and
 * show state set here. DisplayNotification shows one fixed line at the top right while its hotkey
 * USB-focus flag is set. DisplayStateMessage shows centered text for the current message type and
 * is hidden while the type is Null or the element is not activated.
 */
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Rx
{
    internal class DisplayNotification : NotificationOnDisplayElement
    {
        /// <summary>
        /// The only input to the show state: the notification is visible exactly while this is
        /// true.
        /// </summary>
        private bool isUsbFocusChangedByHotkeys = false;

        public DisplayNotification( XSession session, int portIndex, uint compositorIndex, uint compositorZOrder )
            : base( session, compositorIndex, compositorZOrder, $"DisplayNotification.{portIndex}", TextOnDisplayScreenHeightFontRatio.Small, TextSizeConstraint.HalfRegion, TextSizeConstraint.QuarterRegion )
        {
            // Anchors the text in the top-right corner, right-aligned, so longer lines grow toward
            // the left.
            Location = TextOnDisplayLocation.Top | TextOnDisplayLocation.Right;
            Alignment = Alignment.Right;

            // Text is fixed at construction; calling LoadStrings again re-reads the shared message
            // text.
            LoadStrings();
        }

        public void SetUsbFocusNotification( bool isUsbFocusChangedByHotkeys )
        {
            // Repeated calls with an unchanged value do not re-run ConformToDoShowState.
            if ( isUsbFocusChangedByHotkeys != this.isUsbFocusChangedByHotkeys )
            {
                this.isUsbFocusChangedByHotkeys = isUsbFocusChangedByHotkeys;
                ConformToDoShowState();
            }
        }
        /// <summary>
        /// Unlike SetUsbFocusNotification, this always re-applies the show state, even when the
        /// flag was already false.
        /// </summary>
        public void ClearNotification()
        {
            this.isUsbFocusChangedByHotkeys = false;
            ConformToDoShowState();
        }

        public void LoadStrings()
        {
            TextLines = new string[] { DisplayMessageExtensions.USBFocusChangingByHotkeys };
        }

        /// <summary>
        /// Maps the flag directly onto the base class show state.
        /// </summary>
        protected override void ConformToDoShowState()
        {
            SetDoShowState( isUsbFocusChangedByHotkeys );
        }
    }

    internal class DisplayStateMessage : MessageOnDisplayElement<DisplayOutputMessageType>
    {
        public DisplayStateMessage( XSession session, int portIndex )
            : base( session, DisplayOutputController.DisplayCenterMessageCompositorIndex,
                    DisplayOutputController.DisplayCenterMessageCompositorZOrder,
                    $"DisplayStateMessage.{portIndex}",
                    TextOnDisplayScreenHeightFontRatio.Large,
                    TextSizeConstraint.SmallestEdge,
                    TextSizeConstraint.QuarterRegion )
        {
            Location = TextOnDisplayLocation.Middle | TextOnDisplayLocation.Center;
            Alignment = Alignment.Center;
        }

        /// <summary>
        /// Reports whether the message would be visible without changing its text or show state.
        /// </summary>
        public override bool PeekVisibility()
        {
            if ( !IsActivated )
            {
                return false;
            }
            return MessageType != DisplayOutputMessageType.Null;
        }

        /// <summary>
        /// When inactive, returns before touching DoShow, so the previous show state is kept;
        /// otherwise refreshes the text from the message type and shows it, or hides it for Null.
        /// </summary>
        public override void ConformToState()
        {
            if ( !IsActivated )
            {
                return;
            }

            if ( MessageType != DisplayOutputMessageType.Null )
            {
                TextLines = new string[] { DisplayMessageExtensions.GetText( MessageType ) };
                DoShow = true;
            }
            else
            {
                DoShow = false;
            }
        }
    }
}
