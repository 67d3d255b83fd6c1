/*
 * Builds the bottom right notifications for a master/guest connection: a guest gets a header
 * telling whether USB can connect, a master gets a guest count header, and both get lines on frame
 * size or rate mismatch and its effect on a USB touchscreen. SetNotification folds its arguments
 * into a flag set, follows the guest count and the latest connected and disconnected guest
 * reports, and on any change reruns SetInitialState, ConformTextToState and ConformToDoShowState
 * in that order. When a shown master message expires, ConformToExpirationState switches to a
 * volatile message listing newly connected and disconnected guests, which uses up those pending
 * strings; a further expiry leads to NoMessage. Setting DoShow to true rebuilds state and text
 * from the flags instead of forcing the element visible.
 */
using System;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using NLog;
using Utilities.Device;
using AppAndDevice;

namespace Solnerel.Rx
{
    /// <summary>
    /// Notifications for the bottom right Master/Guest quadrant.
    /// </summary>
    internal class QuadrantBottomRightNotification : NotificationOnDisplayElement
    {
        /// <summary>
        /// NotificationForMaster is the lasting master message; VolatileNotificationForMaster is
        /// reached only through its expiry and shows the guest changes once.
        /// </summary>
        private enum QuadrantBottomRightNotificationState
        {
            NoMessage,
            NotificationForGuest,
            NotificationForMaster,
            VolatileNotificationForMaster,
        }

        /// <summary>
        /// SetNotification sets at most one of IsMaster and IsGuest, while the mismatch and
        /// touchscreen bits combine freely with either.
        /// </summary>
        [Flags]
        private enum QuadrantBottomRightNotificationType
        {
            None = 0x00,
            IsGuest = 0x01,
            CanConnectUsb = 0x02,
            IsMaster = 0x04,
            UsesFrameSizeMismatch = 0x08,
            UsesFrameRateMismatch = 0x10,
            UsesUSBTouchscreen = 0x20,
        }

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private QuadrantBottomRightNotificationState currentState;
        private QuadrantBottomRightNotificationType notificationType;
        /// <summary>
        /// Starts at zero; compared with each master report to detect a change in the number of
        /// guests.
        /// </summary>
        private Int32 guestCount;
        /// <summary>
        /// Pending names that the volatile message has not shown yet; ConformTextToState clears
        /// each once it is formatted.
        /// </summary>
        private String newDisconnectedGuests;
        private String newConnectedGuests;
        /// <summary>
        /// The last report accepted, so the same string arriving on every call is not queued again;
        /// both are wiped when the guest count changes so an identical report is accepted once
        /// more.
        /// </summary>
        private String lastDisconnectedGuestsReport;
        private String lastConnectedGuestsReport;

        public QuadrantBottomRightNotification(
            XSession session,
            uint compositorIndex,
            uint compositorZOrder,
            string name)
            : base(session, compositorIndex, compositorZOrder, name, TextOnDisplayScreenHeightFontRatio.Small)
        {
            this.Location = Location.D;
            this.Alignment = Alignment.Right;
        }

        public override Boolean DoShow
        {
            get
            {
                return base.DoShow;
            }

            set
            {
                // Assigning the current value does nothing.
                if (value != base.DoShow)
                {
                    if (value)
                    {
                        // The flag is now set to "true".
                        SetInitialState();
                        // Visibility comes from ConformToDoShowState, so it can stay off when the
                        // flags give NoMessage; rebuilding the state also returns a volatile
                        // master message to the lasting one.
                        ConformTextToState();
                        ConformToDoShowState();
                    }
                    else
                    {
                        base.DoShow = false;
                    }
                }
            }
        }

        public void SetNotification(Boolean frameSizeMismatch, Boolean frameRateMismatch, Boolean useUsbTouchscreen, ConnectionInformations connectionInformations)
        {
            QuadrantBottomRightNotificationType newNotificationType = QuadrantBottomRightNotificationType.None;
            Boolean flagChanged = false;

            if (frameSizeMismatch)
            {
                newNotificationType |= QuadrantBottomRightNotificationType.UsesFrameSizeMismatch;
            }

            if (frameRateMismatch)
            {
                newNotificationType |= QuadrantBottomRightNotificationType.UsesFrameRateMismatch;
            }

            if (useUsbTouchscreen)
            {
                newNotificationType |= QuadrantBottomRightNotificationType.UsesUSBTouchscreen;
            }

            // A null argument sets neither role bit, so the state becomes NoMessage and mismatch
            // flags alone show nothing; guestCount and the reports are then left as they were.
            if (connectionInformations != null)
            {
                if (connectionInformations.MasterInformations != null)
                {
                    newNotificationType |= QuadrantBottomRightNotificationType.IsMaster;

                    // Example: guestCount 2 and a report of 3 sets guestCount to 3, wipes pending
                    // and remembered reports, and marks a change; the report strings below are
                    // then accepted because the remembered ones are null.
                    if (connectionInformations.MasterInformations.GuestsCount != guestCount)
                    {
                        guestCount = connectionInformations.MasterInformations.GuestsCount;

                        newDisconnectedGuests = null;
                        newConnectedGuests = null;
                        lastDisconnectedGuestsReport = null;
                        lastConnectedGuestsReport = null;

                        flagChanged = true;
                    }

                    // A null or empty report leaves any pending string in place; it is cleared
                    // only when the volatile message uses it.
                    if (!String.IsNullOrEmpty(connectionInformations.MasterInformations.NewDisconnectedGuests))
                    {
                        // The same report seen again is ignored, so it does not restart the
                        // message.
                        if (connectionInformations.MasterInformations.NewDisconnectedGuests != this.lastDisconnectedGuestsReport)
                        {
                            this.newDisconnectedGuests = connectionInformations.MasterInformations.NewDisconnectedGuests;
                            this.lastDisconnectedGuestsReport = this.newDisconnectedGuests;
                            flagChanged = true;
                        }
                    }

                    if (!String.IsNullOrEmpty(connectionInformations.MasterInformations.NewConnectedGuests))
                    {
                        if (connectionInformations.MasterInformations.NewConnectedGuests != this.lastConnectedGuestsReport)
                        {
                            this.newConnectedGuests = connectionInformations.MasterInformations.NewConnectedGuests;
                            this.lastConnectedGuestsReport = this.newConnectedGuests;
                            flagChanged = true;
                        }
                    }
                }
                else if (connectionInformations.GuestInformations != null)
                {
                    newNotificationType |= QuadrantBottomRightNotificationType.IsGuest;

                    if (connectionInformations.GuestInformations.CanConnectUsb)
                    {
                        newNotificationType |= QuadrantBottomRightNotificationType.CanConnectUsb;
                    }
                }
            }

            // Catches changes in role and mismatch flags that the guest report checks above do not
            // see.
            if (newNotificationType != notificationType)
            {
                this.notificationType = newNotificationType;
                flagChanged = true;
            }

            // Any change puts the state back to the master or guest message, so a pending volatile
            // message waits for the next expiry.
            if (flagChanged)
            {
                this.SetInitialState();
                this.ConformTextToState();
                this.ConformToDoShowState();
            }
        }

        public void ClearNotification()
        {
            // Passing null info makes the state NoMessage and hides the element.
            this.SetNotification(false, false, false, null);
        }

        public override void ConformToExpirationState()
        {
            if (this.DoShow && this.IsExpired())
            {
                this.SetDoShowState(false);

                // Only the lasting master message moves on to the volatile one; a guest message or
                // a volatile one goes straight to NoMessage.
                if (this.currentState == QuadrantBottomRightNotificationState.NotificationForMaster)
                {
                    this.currentState = QuadrantBottomRightNotificationState.VolatileNotificationForMaster;
                    // Building the volatile text here uses up the pending guest strings.
                    this.ConformTextToState();
                    this.ConformToDoShowState();
                }
                else
                {
                    if (this.currentState != QuadrantBottomRightNotificationState.NoMessage)
                    {
                        this.currentState = QuadrantBottomRightNotificationState.NoMessage;
                        // TextLines stays as it was; the NoMessage state alone keeps
                        // ConformToDoShowState from showing it.
                        this.ConformToDoShowState();
                    }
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
            this.SetDoShowState(
                this.currentState != QuadrantBottomRightNotificationState.NoMessage &&
                this.TextLines != null);
        }
        
        protected override void ConformTextToState()
        {
            switch (this.currentState)
            {
                case QuadrantBottomRightNotificationState.NotificationForGuest:
                    {
                        String header;

                        String videoScalerText = this.CreateVideoScalerText();
                        String touchscreenAffectedText = this.CreateTouchscreenAffectedText();

                        // CanConnectUsb is set only for a guest, so it chooses between the two
                        // guest headers.
                        if (this.notificationType.HasFlag(QuadrantBottomRightNotificationType.CanConnectUsb))
                        {
                            header = DisplayMessageExtensions.GuestTitle;
                        }
                        else
                        {
                            header = DisplayMessageExtensions.GuestNoUsbTitle;
                        }

                        this.TextLines = new string[] { header, videoScalerText, touchscreenAffectedText };

                        break;
                    }

                case QuadrantBottomRightNotificationState.NotificationForMaster:
                    {
                        String header;

                        String videoScalerText = this.CreateVideoScalerText();
                        String touchscreenAffectedText = this.CreateTouchscreenAffectedText();

                        // Example: the count drops from 1 to 0 with a non-empty disconnected
                        // report; guestCount is 0 but newDisconnectedGuests is set, so the header
                        // shows the count format with 0 instead of staying empty.
                        if (this.guestCount > 0 || !String.IsNullOrWhiteSpace(this.newDisconnectedGuests))
                        {
                            header = String.Format(DisplayMessageExtensions.GuestsCountMessageFormat, this.guestCount);
                        }
                        else
                        {
                            header = String.Empty;
                        }

                        this.TextLines = new string[] { header, videoScalerText, touchscreenAffectedText };

                        break;
                    }

                case QuadrantBottomRightNotificationState.VolatileNotificationForMaster:
                    {
                        // Each line stays empty unless its pending string is set, and the string
                        // is cleared once formatted so it appears only once.
                        String newDisconnectedGuestsText = String.Empty;
                        String newConnectedGuestsText = String.Empty;

                        if (!String.IsNullOrEmpty(this.newDisconnectedGuests))
                        {
                            newDisconnectedGuestsText = String.Format(DisplayMessageExtensions.NewDisconnectedGuestsMessageFormat, this.newDisconnectedGuests);
                            this.newDisconnectedGuests = null;
                        }

                        if (!String.IsNullOrEmpty(this.newConnectedGuests))
                        {
                            newConnectedGuestsText = String.Format(DisplayMessageExtensions.NewConnectedGuestsMessageFormat, this.newConnectedGuests);
                            this.newConnectedGuests = null;
                        }

                        // Always two lines, so TextLines is never null in this state.
                        this.TextLines = new string[] { newDisconnectedGuestsText, newConnectedGuestsText };

                        break;
                    }

                case QuadrantBottomRightNotificationState.NoMessage:
                default:
                    {
                        this.TextLines = null;

                        break;
                    }
            }
        }
        
        protected override void SetInitialState()
        {
            // The master bit is checked first, so it would win over the guest bit.
            if (this.notificationType.HasFlag(QuadrantBottomRightNotificationType.IsMaster))
            {
                this.currentState = QuadrantBottomRightNotificationState.NotificationForMaster;
            }
            else if (this.notificationType.HasFlag(QuadrantBottomRightNotificationType.IsGuest))
            {
                this.currentState = QuadrantBottomRightNotificationState.NotificationForGuest;
            }
            else
            {
                this.currentState = QuadrantBottomRightNotificationState.NoMessage;
            }
        }

        private String CreateVideoScalerText()
        {
            // Both mismatches give the combined text; the single checks below are reached only
            // when that pair is not set.
            if (this.notificationType.HasFlag(QuadrantBottomRightNotificationType.UsesFrameSizeMismatch) &&
                this.notificationType.HasFlag(QuadrantBottomRightNotificationType.UsesFrameRateMismatch))
            {
                return DisplayMessageExtensions.FrameSizeAndRateTitle;
            }

            if (this.notificationType.HasFlag(QuadrantBottomRightNotificationType.UsesFrameSizeMismatch))
            {
                return DisplayMessageExtensions.FrameSizeTitle;
            }

            if (this.notificationType.HasFlag(QuadrantBottomRightNotificationType.UsesFrameRateMismatch))
            {
                return DisplayMessageExtensions.FrameRateTitle;
            }

            return String.Empty;
        }

        private String CreateTouchscreenAffectedText()
        {
            // A USB touchscreen is reported as affected only by a frame size mismatch; a rate
            // mismatch alone yields no line.
            if (this.notificationType.HasFlag(QuadrantBottomRightNotificationType.UsesFrameSizeMismatch) &&
                this.notificationType.HasFlag(QuadrantBottomRightNotificationType.UsesUSBTouchscreen))
            {
                return DisplayMessageExtensions.USBTouchscreenAffectedByFrameSizeMismatch;
            }

            return String.Empty;
        }
    }
}
