/*
 * Shows one line of text in the bottom left area while USB focus is held and hides it otherwise.
 * SetNotification turns its argument into a flag set, and only when that set differs from the
 * stored one does it rerun three steps in order: SetInitialState derives the state from the flags,
 * ConformTextToState builds TextLines from the state, and ConformToDoShowState sets visibility
 * from both. When a shown message expires, ConformToExpirationState hides it and drops the state
 * to NoMessage while the flags stay unchanged. LoadStrings runs the same three steps whether or
 * not the flags changed, so the text is taken again from DisplayMessageExtensions.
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
    /// Notifications for the bottom left Master/Guest quadrant.
    /// </summary>
    internal class QuadrantBottomLeftNotification : NotificationOnDisplayElement
    {
        /// <summary>
        /// NoMessage means nothing is to be shown; the other state is set only from the USB focus
        /// flag.
        /// </summary>
        private enum QuadrantBottomLeftNotificationState
        {
            NoMessage,
            NotificationHasUSBFocus,
        }

        /// <summary>
        /// The flags are kept apart from the state, so expiry can move the state to NoMessage while
        /// the flags still record USB focus; a later SetNotification(true) then finds no change and
        /// the message stays hidden.
        /// </summary>
        [Flags]
        private enum QuadrantBottomLeftNotificationType
        {
            None = 0x00,
            HasUSBFocus = 0x01,
        }

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Handed to the base constructor with the font ratio; the bottom right element passes no
        /// interval.
        /// </summary>
        private const ulong Interval = 2000000; // 2s

        private QuadrantBottomLeftNotificationState currentState;
        private QuadrantBottomLeftNotificationType notificationType;

        public QuadrantBottomLeftNotification(
            XSession session,
            uint compositorIndex,
            uint compositorZOrder,
            string name)
            : base(session, compositorIndex, compositorZOrder, name, TextOnDisplayScreenHeightFontRatio.Small, Interval)
        {
            this.Location = Location.C;
            this.Alignment = Alignment.Left;
        }

        public void SetNotification(bool hasUSBFocus)
        {
            // Starting from None makes the result depend only on the argument, not on earlier
            // flags.
            QuadrantBottomLeftNotificationType newNotificationType = QuadrantBottomLeftNotificationType.None;
            Boolean flagChanged = false;

            if (hasUSBFocus)
            {
                newNotificationType |= QuadrantBottomLeftNotificationType.HasUSBFocus;
            }

            // Repeated calls with the same value change nothing, which keeps an expired message
            // from coming back.
            if (newNotificationType != this.notificationType)
            {
                this.notificationType = newNotificationType;
                flagChanged = true;
            }

            if (flagChanged)
            {
                // Order matters: the text depends on the state, and visibility depends on both the
                // state and TextLines.
                this.SetInitialState();
                this.ConformTextToState();
                this.ConformToDoShowState();
            }
        }

        public void ClearNotification()
        {
            // If focus was already off, the flags match and nothing changes.
            this.SetNotification(false);
        }

        public override void ConformToExpirationState()
        {
            if (this.DoShow && this.IsExpired())
            {
                this.SetDoShowState(false);

                // TextLines is left as it was; visibility stays off because the state is now
                // NoMessage.
                if (this.currentState != QuadrantBottomLeftNotificationState.NoMessage)
                {
                    this.currentState = QuadrantBottomLeftNotificationState.NoMessage;
                    this.ConformToDoShowState();
                }
            }
        }

        public void LoadStrings()
        {
            SetInitialState();
            ConformTextToState();
            ConformToDoShowState();
        }

        protected override void ConformToDoShowState()
        {
            // The state decides whether a message is wanted, and the null check keeps a state
            // without text from being shown.
            Boolean newDoShowState =
                this.currentState != QuadrantBottomLeftNotificationState.NoMessage &&
                this.TextLines != null;

            this.SetDoShowState(newDoShowState);
        }

        protected override void ConformTextToState()
        {
            switch (this.currentState)
            {
                case QuadrantBottomLeftNotificationState.NotificationHasUSBFocus:
                    { 
                        // The header line is empty, so the USB text sits in the second line
                        // position.
                        String header = String.Empty;
                        String text = this.CreateText();

                        this.TextLines = new string[] { header, text };

                        break;
                    }

                case QuadrantBottomLeftNotificationState.NoMessage:
                default:
                    {
                        this.TextLines = null;

                        break;
                    }
            }
        }
        
        /// <summary>
        /// The state is derived from the flags alone, so this resets an expired state while focus
        /// is held.
        /// </summary>
        protected override void SetInitialState()
        {
            if (this.notificationType.HasFlag(QuadrantBottomLeftNotificationType.HasUSBFocus))
            {
                this.currentState = QuadrantBottomLeftNotificationState.NotificationHasUSBFocus;
            }
            else
            {
                this.currentState = QuadrantBottomLeftNotificationState.NoMessage;
            }
        }

        /// <summary>
        /// Called only in the USB focus state, so the empty result is reached only if the flags
        /// changed in between.
        /// </summary>
        private String CreateText()
        {
            if (this.notificationType.HasFlag(QuadrantBottomLeftNotificationType.HasUSBFocus))
            {
                return DisplayMessageExtensions.USBHasFocus;
            }

            return String.Empty;
        }
    }
}
