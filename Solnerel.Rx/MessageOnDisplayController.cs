/*
 * Owns and coordinates the on-screen text elements of one display port. A port number label, a
 * full-screen state message and a top-right notification are created at construction; a state
 * message and two corner notifications per quadrant are created by SetLayout. Activate binds the
 * fixed elements to a compositor over the whole frame and must come before SetLayout, which reuses
 * that compositor. Stored orientation and force-hidden settings are applied to quadrant elements
 * as they are created. Message changes pass through ConformToMessageState, where a visible
 * full-screen message hides the quadrant messages.
 */
using System.Collections.Generic;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Nito.AsyncEx.Synchronous;
using NLog;
using Utilities.Device;
using AppAndDevice;
using static Solnerel.Device.NativeMethods;
using Xmsl_4Byte = System.UInt32;

namespace Solnerel.Rx
{
    /// <summary>
    /// This class handles all messages for a Receiver but also most small notifications.
    /// It only creates elementary objects (display message, notification...) but their
    /// management is left to this class.
    /// </summary>
    public class MessageOnDisplayController
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Passed to every element this class creates.
        /// </summary>
        private readonly XSession session;
        /// <summary>
        /// Used in element names and, plus one, as the number shown by the identification label.
        /// </summary>
        private readonly int portIndex;

        #region Common settings
        /// <summary>
        /// Port label sized to fit its text. Force-hiding does not touch it, so its visibility
        /// changes here only through SetIdentificationVisibility.
        /// </summary>
        private readonly TextOnDisplayElement displayIdentification;
        #endregion

        #region Global settings

        // *** Notifications & messages *** //

        // DisplayNotification
        private readonly DisplayNotification displayNotification;
        /// <summary>
        /// Remembered so that quadrant elements built later by SetLayout start with the same
        /// force-hidden state as the existing ones.
        /// </summary>
        private bool areStateMessageAndNotificationForceHidden;

        // DisplayStateMessage
        private readonly DisplayStateMessage displayStateMessage;

        #endregion

        #region Local settings
        // *** Notifications & messages *** //

        // QuadrantStateMessage
        private readonly Dictionary<int, StreamStateMessage> stateMessageByQuadrantIndex = new Dictionary<int, StreamStateMessage>(4);

        // QuadrantBottomRightNotification
        private readonly Dictionary<int, QuadrantBottomRightNotification> bottomRightNotificationByQuadrantIndex = new Dictionary<int, QuadrantBottomRightNotification>(4);

        // QuadrantBottomLeftNotification
        private readonly Dictionary<int, QuadrantBottomLeftNotification> bottomLeftNotificationByQuadrantIndex = new Dictionary<int, QuadrantBottomLeftNotification>(4);

        #endregion

        /// <summary>
        /// Set by Activate and reused by SetLayout for every quadrant element.
        /// </summary>
        private XCompositor compositor;
        /// <summary>
        /// Holds the enum default until SetOrientation changes it; SetLayout gives this value to
        /// each new quadrant element.
        /// </summary>
        private Xmsl_Pivot orientation;

        /// <summary>
        /// Creates the fixed elements without activating them; nothing is drawn until Activate
        /// supplies a compositor.
        /// </summary>
        public MessageOnDisplayController(XSession session, int portIndex)
        {
            this.session = session;
            this.portIndex = portIndex;

            // Common settings
            displayIdentification = new TextOnDisplayElement(session, DisplayOutputController.DisplayIdentificationCompositorIndex, DisplayOutputController.DisplayIdentificationCompositorZOrder, $"DisplayIdentificationMessage.{portIndex}", TextOnDisplayScreenHeightFontRatio.XLarge);
            displayIdentification.Location = Location.MiddleTop;
            displayIdentification.Alignment = Alignment.Middle;
            // Ports are counted from zero, so port 0 shows "1".
            displayIdentification.TextLines = new[] { (portIndex + 1).ToString() };

            // Global settings
            displayStateMessage = new DisplayStateMessage(session, portIndex);
            displayNotification = new DisplayNotification(session, portIndex, DisplayOutputController.DisplayNotificationCompositorIndex, DisplayOutputController.DisplayNotificationCompositorZOrder);
            // Subscribing here lets notification texts follow a language change whether or not the
            // controller is active.
            DisplayMessageExtensions.LanguageChanged += DisplayMessageExtensions_LanguageChanged;
        }

        public bool IsActivated { get; private set; }

        /// <summary>
        /// Calling this again while active does nothing, so a new compositor only takes effect
        /// after Deactivate. The region covers the full frame, for example 0,0 to 1920,1080 for a
        /// 1920 by 1080 frame. Each fixed element gets its own width and height constraints inside
        /// it.
        /// </summary>
        public void Activate(XCompositor compositor)
        {
            if (IsActivated)
            {
                return;
            }

            this.compositor = compositor;
            var region = new Rectangle
            {
                Left = 0,
                Top = 0,
                Right = (int)this.compositor.Parameters.m_oFrameSize.m_uiWidth,
                Bottom = (int)this.compositor.Parameters.m_oFrameSize.m_uiHeight
            };

            displayIdentification.Activate(this.compositor, region, TextSizeContraint.FitToText, TextSizeContraint.FitToText);
            displayStateMessage.Activate(this.compositor, region, TextSizeContraint.SmallestEdge, TextSizeContraint.OneThirdRegion);
            displayNotification.Activate(this.compositor, region, TextSizeContraint.HalfRegion, TextSizeContraint.OneThirdRegion);

            // Set last, so SetLayout and ConformToMessageState stay inert until the fixed elements
            // are active.
            IsActivated = true;
        }

        /// <summary>
        /// Quadrant elements are torn down through ResetLayout before the fixed ones, leaving the
        /// quadrant dictionaries empty for the next Activate and SetLayout.
        /// </summary>
        public void Deactivate()
        {
            if (!IsActivated)
            {
                return;
            }

            ResetLayout();
            displayIdentification.Deactivate();
            displayNotification.Deactivate();
            displayStateMessage.Deactivate();
            IsActivated = false;
        }

        /// <summary>
        /// Only a change is propagated. It reaches the fixed elements and every current quadrant
        /// element, active or not, and is stored for quadrant elements created later.
        /// </summary>
        public void SetOrientation(Xmsl_Pivot orientation)
        {
            if (orientation != this.orientation)
            {
                Log.Debug($"Orientation changed from {this.orientation} to {orientation}");
                this.orientation = orientation;
                displayIdentification.SetOrientation(orientation);
                displayNotification.SetOrientation(orientation);
                displayStateMessage.SetOrientation(orientation);

                foreach (var notification in bottomRightNotificationByQuadrantIndex.Values)
                {
                    notification.SetOrientation(orientation);
                }

                foreach (var notification in bottomLeftNotificationByQuadrantIndex.Values)
                {
                    notification.SetOrientation(orientation);
                }

                foreach (var message in stateMessageByQuadrantIndex.Values)
                {
                    message.SetOrientation(orientation);
                }
            }
        }

        /// <summary>
        /// Deactivates and drops every quadrant element, so their messages and notifications are
        /// lost. Until SetLayout runs again, the per-quadrant Set and Clear methods find no index
        /// and do nothing.
        /// </summary>
        public void ResetLayout()
        {
            foreach (var message in stateMessageByQuadrantIndex.Values)
            {
                message.Deactivate();
            }

            stateMessageByQuadrantIndex.Clear();

            foreach (var notification in bottomRightNotificationByQuadrantIndex.Values)
            {
                notification.Deactivate();
            }

            bottomRightNotificationByQuadrantIndex.Clear();

            foreach (var notification in bottomLeftNotificationByQuadrantIndex.Values)
            {
                notification.Deactivate();
            }

            bottomLeftNotificationByQuadrantIndex.Clear();
        }

        /// <summary>
        /// Ignored until Activate has supplied the compositor. Every call rebuilds all quadrants
        /// from scratch, one state message and two corner notifications per entry; the key is the
        /// quadrant index and the rectangle is its region. Force-hidden state and orientation are
        /// applied before Activate so each element starts in the current state.
        /// </summary>
        public void SetLayout(Dictionary<int, Rectangle> regionByIndex)
        {
            if (!IsActivated)
            {
                return;
            }

            ResetLayout();

            foreach (var pair in regionByIndex)
            {
                // Compositor slot and z-order are both offset by the quadrant index, so quadrant 2
                // uses base + 2 for each and every quadrant message gets its own layer.
                var stateMessage = new StreamStateMessage(session, DisplayOutputController.QuadrantCenterMessageCompositorIndexBase + (Xmsl_4Byte)pair.Key, DisplayOutputController.QuadrantCenterMessageCompositorTopZOrder + (Xmsl_4Byte)pair.Key, $"QuadrantMessage.{portIndex}-{pair.Key}");
                stateMessage.ForceHidden(areStateMessageAndNotificationForceHidden);
                stateMessage.SetOrientation(orientation);
                stateMessage.Activate(compositor, pair.Value, TextSizeContraint.SmallestEdge, TextSizeContraint.QuarterRegion);
                stateMessageByQuadrantIndex[pair.Key] = stateMessage;

                // Corner notifications get per-quadrant compositor slots but share one z-order per
                // corner.
                var bottomRightNotification = new QuadrantBottomRightNotification(session, DisplayOutputController.BottomRightQuadrantNotificationCompositorIndexBase + (Xmsl_4Byte)pair.Key, DisplayOutputController.BottomRightQuadrantNotificationCompositorZOrder, $"BottomRightQuadrantNotification.{portIndex}-{pair.Key}");
                bottomRightNotification.ForceHidden(areStateMessageAndNotificationForceHidden);
                bottomRightNotification.SetOrientation(orientation);
                bottomRightNotification.Activate(compositor, pair.Value, TextSizeContraint.HalfRegion, TextSizeContraint.OneThirdRegion);
                bottomRightNotificationByQuadrantIndex[pair.Key] = bottomRightNotification;

                var bottomLeftNotification = new QuadrantBottomLeftNotification(session, DisplayOutputController.BottomLeftQuadrantNotificationCompositorIndexBase + (Xmsl_4Byte)pair.Key, DisplayOutputController.BottomLeftQuadrantNotificationCompositorZOrder, $"BottomLeftQuadrantNotification.{portIndex}-{pair.Key}");
                bottomLeftNotification.ForceHidden(areStateMessageAndNotificationForceHidden);
                bottomLeftNotification.SetOrientation(orientation);
                bottomLeftNotification.Activate(compositor, pair.Value, TextSizeContraint.HalfRegion, TextSizeContraint.OneThirdRegion);
                bottomLeftNotificationByQuadrantIndex[pair.Key] = bottomLeftNotification;
            }
        }

        #region State messages and notifications
        /// <summary>
        /// The identification label is left out of ForceMessageAndNotificationHidden, so only this
        /// call changes its visibility here.
        /// </summary>
        public void SetIdentificationVisibility(bool visible)
        {
            displayIdentification.DoShow = visible;
        }
        /// <summary>
        /// Applies to the full-screen message, the display notification and all current quadrant
        /// elements, and stores the flag for quadrants built by a later SetLayout.
        /// </summary>
        public void ForceMessageAndNotificationHidden(bool hidden)
        {
            areStateMessageAndNotificationForceHidden = hidden;
            displayNotification.ForceHidden(hidden);

            foreach (var bottomRightNotification in bottomRightNotificationByQuadrantIndex.Values)
            {
                bottomRightNotification.ForceHidden(hidden);
            }

            foreach (var bottomLeftNotification in bottomLeftNotificationByQuadrantIndex.Values)
            {
                bottomLeftNotification.ForceHidden(hidden);
            }

            displayStateMessage.ForceHidden(hidden);
            foreach (var stateMessage in stateMessageByQuadrantIndex.Values)
            {
                stateMessage.ForceHidden(hidden);
            }
        }

        /// <summary>
        /// SetMessage reports true only when the type or details changed, so repeating the current
        /// message does no display work.
        /// </summary>
        public void SetDisplayMessage(DisplayOutputMessageType messageType)
        {
            if (displayStateMessage.SetMessage(messageType))
            {
                ConformToMessageState();
            }
        }

        /// <summary>
        /// Unknown quadrant indexes, including any used before SetLayout, are ignored.
        /// </summary>
        public void SetQuadrantMessage(int index, StreamMessageType messageType, string text)
        {
            if (stateMessageByQuadrantIndex.TryGetValue(index, out var stateMessage))
            {
                if (stateMessage.SetMessage(messageType, text))
                {
                    // Goes through the override, so it stays hidden while a full-screen message covers the display.
                    ConformToMessageState();
                }
            }
        }

        /// <summary>
        /// Each quadrant message conforms on its own here rather than through
        /// ConformToMessageState, so the full-screen override check is skipped.
        /// </summary>
        public void ClearAllQuadrantsMessage()
        {
            foreach (var stateMessage in stateMessageByQuadrantIndex.Values)
            {
                stateMessage.ClearMessage();
                stateMessage.ConformToState();
            }
        }

        /// <summary>
        /// Forwards all four values to that quadrant's bottom-right notification; an unknown index
        /// is ignored.
        /// </summary>
        public void SetQuadrantBottomRightNotifications(int index, bool frameSizeMismatch, bool frameRateMismatch, bool useUsbTouchscreen, Device.ConnectionInformations connectionInformation)
        {
            if (bottomRightNotificationByQuadrantIndex.TryGetValue(index, out QuadrantBottomRightNotification notification))
            {
                notification.SetNotification(frameSizeMismatch, frameRateMismatch, useUsbTouchscreen, connectionInformation);
            }
        }

        /// <summary>
        /// Unknown indexes are ignored, as in the other per-quadrant methods.
        /// </summary>
        public void SetQuadrantBottomLeftNotifications(int index, bool hasUSBFocus)
        {
            if (bottomLeftNotificationByQuadrantIndex.TryGetValue(index, out QuadrantBottomLeftNotification notification))
            {
                notification.SetNotification(hasUSBFocus);
            }
        }

        /// <summary>
        /// Clears one quadrant's bottom-right notification; nothing happens for an index not built
        /// by SetLayout.
        /// </summary>
        public void ClearQuadrantBottomRightNotifications(int index)
        {
            if (bottomRightNotificationByQuadrantIndex.TryGetValue(index, out QuadrantBottomRightNotification notification))
            {
                notification.ClearNotification();
            }
        }

        public void ClearQuadrantBottomLeftNotifications(int index)
        {
            if (bottomLeftNotificationByQuadrantIndex.TryGetValue(index, out QuadrantBottomLeftNotification notification))
            {
                notification.ClearNotification();
            }
        }

        /// <summary>
        /// Only quadrant notifications present now are cleared; the display notification is not
        /// touched.
        /// </summary>
        public void ClearAllQuadrantsBottomRightNotifications()
        {
            foreach (var notification in bottomRightNotificationByQuadrantIndex.Values)
            {
                notification.ClearNotification();
            }
        }

        public void ClearAllQuadrantsBottomLeftNotifications()
        {
            foreach (var notification in bottomLeftNotificationByQuadrantIndex.Values)
            {
                notification.ClearNotification();
            }
        }

        /// <summary>
        /// Does not check IsActivated; the notification stores the flag either way.
        /// </summary>
        public void SetDisplayNotification(bool isUsbFocusChangedByHotkeys)
        {
            displayNotification.SetUsbFocusNotification(isUsbFocusChangedByHotkeys);
        }

        public void ClearDisplayNotification()
        {
            displayNotification.ClearNotification();
        }
        #endregion

        /// <summary>
        /// Sets the flag on the display notification and on the current quadrant notifications.
        /// SetLayout does not copy it, so quadrant notifications built afterward keep their own
        /// default.
        /// </summary>
        public void SetAllNotificationsAutoHide(bool autoHideEnabled)
        {
            displayNotification.IsAutomaticCloseEnabled = autoHideEnabled;

            foreach (var notification in bottomRightNotificationByQuadrantIndex.Values)
            {
                notification.IsAutomaticCloseEnabled = autoHideEnabled;
            }

            foreach (var notification in bottomLeftNotificationByQuadrantIndex.Values)
            {
                notification.IsAutomaticCloseEnabled = autoHideEnabled;
            }
        }

        /// <summary>
        /// Setting DoShow to true runs each notification's show path, where the subclass decides
        /// visibility. A notification with nothing to show, such as a display notification whose
        /// flag is off, can therefore stay hidden.
        /// </summary>
        public void SetAllNotificationsVisibility(bool isVisible)
        {
            displayNotification.DoShow = isVisible;

            foreach (var notification in bottomRightNotificationByQuadrantIndex.Values)
            {
                notification.DoShow = isVisible;
            }

            foreach (var notification in bottomLeftNotificationByQuadrantIndex.Values)
            {
                notification.DoShow = isVisible;
            }
        }

        /// <summary>
        /// Called when the OSD goes from hidden to visible
        /// </summary>
        public void ConformAllNotificationsToExpirationTime()
        {
            // Hides each shown notification whose auto-close time has passed; notifications not
            // yet expired keep running.
            displayNotification.ConformToExpirationState();

            foreach (var notification in bottomRightNotificationByQuadrantIndex.Values)
            {
                notification.ConformToExpirationState();
            }

            foreach (var notification in bottomLeftNotificationByQuadrantIndex.Values)
            {
                notification.ConformToExpirationState();
            }
        }

        /// <summary>
        /// Only notifications reload their text; the state messages are not refreshed by this
        /// handler.
        /// </summary>
        private void DisplayMessageExtensions_LanguageChanged(object sender, System.EventArgs e)
        {
            displayNotification.LoadStrings();

            foreach (var notification in bottomRightNotificationByQuadrantIndex.Values)
            {
                notification.LoadStrings();
            }

            foreach (var notification in bottomLeftNotificationByQuadrantIndex.Values)
            {
                notification.LoadStrings();
            }
        }

        /// <summary>
        /// Holds the visibility rule for messages, in which the full-screen message wins over
        /// quadrant messages. Does nothing before Activate.
        /// </summary>
        private void ConformToMessageState()
        {
            if (!IsActivated)
            {
                return;
            }

            // First we peek the display state: if this is a message and it has visibility then we override
            // everything else and only shift the visibility back to it.
            if (displayStateMessage.PeekVisibility())
            {
                // *** ForceQuadrantMessageHidden ***
                foreach (var stateMessage in stateMessageByQuadrantIndex.Values)
                {
                    // Quadrant messages are hidden first; the full-screen message then applies its
                    // text and shows.
                    stateMessage.DoShow = false;
                }

                displayStateMessage.ConformToState();
            }
            else
            {
                // Here the full-screen message is either inactive or holds NoMessage. When active
                // this hides it, and each quadrant message then applies its own state.
                displayStateMessage.ConformToState();

                foreach (var stateMessage in stateMessageByQuadrantIndex.Values)
                {
                    stateMessage.ConformToState();
                }
            }
        }
    }
}
