/*
 * Drives one port's top-right notification, which carries a single text line about USB focus being
 * changed by hotkeys. The element wants to be shown only while that flag is set. Showing, hiding
 * and the auto-close timer come from the notification base class, which calls back into
 * ConformToDoShowState to settle visibility.
 */
using Solnerel.Device.XDirect;
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal class DisplayNotification : NotificationOnDisplayElement
    {
        private bool isUsbFocusChangedByHotkeys;

        public DisplayNotification(XSession session, int portIndex, uint compositorIndex, uint compositorZOrder) : base(session, compositorIndex, compositorZOrder, $"DisplayNotification.{portIndex}", TextOnDisplayScreenHeightFontRatio.Small)
        {
            Location = Location.Top;
            Alignment = Alignment.Right;
            LoadStrings();
        }

        public void SetUsbFocusNotification(bool isUsbFocusChangedByHotkeys)
        {
            // Only a real change re-applies visibility, so repeated calls with the same value
            // leave a running auto-close timer untouched.
            if (isUsbFocusChangedByHotkeys != this.isUsbFocusChangedByHotkeys)
            {
                this.isUsbFocusChangedByHotkeys = isUsbFocusChangedByHotkeys;
                ConformToDoShowState();
            }
        }

        public void ClearNotification()
        {
            isUsbFocusChangedByHotkeys = false;
            ConformToDoShowState();
        }

        public void LoadStrings()
        {
            TextLines = new[] { DisplayMessageExtensions.USBFocusChangingByHotkeys };
        }

        protected override void ConformToDoShowState()
        {
            SetDoShowState(isUsbFocusChangedByHotkeys);
        }
    }
}
