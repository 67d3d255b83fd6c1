/*
 * Adds an auto-hide timer to a text element. While the element is shown with automatic close
 * enabled, it holds an expiration time equal to the monotonic clock reading plus an interval.
 * Changing the text, location, alignment, orientation, forced hiding, visibility or the auto-close
 * flag restarts that timer. The element is hidden only when a caller invokes
 * ConformToExpirationState after the time has passed. Subclasses decide what to show through
 * ConformToDoShowState and apply it with SetDoShowState.
 */
using NLog;
using System.Linq;
using Utilities.Device;
using AppAndDevice;
using Solnerel.Types;
using Xmsl_MonotonicTimeUsec = System.UInt64;

namespace Solnerel.Rx
{
    /// <summary>
    /// This class handles on-screen notifications which disappear automatically.
    /// It has the additional features to detect the removal of those notifications.
    /// </summary>
    public abstract class NotificationOnDisplayElement : TextOnDisplayElement
    {
        /// <summary>
        /// Called when DoShow is set to true; the subclass settles visibility by calling
        /// SetDoShowState.
        /// </summary>
        protected abstract void ConformToDoShowState();

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        /// <summary>
        /// Default lifetime in units of the Xmsl_GetMonotonicTimeUsec clock; the second constructor
        /// replaces it.
        /// </summary>
        private readonly ulong interval = 10_000_000ul;
        /// <summary>
        /// MaxValue means no expiration is pending.
        /// </summary>
        private ulong expirationTime = ulong.MaxValue;
        /// <summary>
        /// False by default, so no notification auto-hides until a caller enables it.
        /// </summary>
        private bool isAutomaticCloseEnabled;

        #region Constructors
        public NotificationOnDisplayElement(Solnerel.Device.XDirect.XSession session, uint compositorIndex, uint compositorZOrder, string messageName, TextOnDisplayScreenHeightFontRatio fontRatio) : base(session, compositorIndex, compositorZOrder, messageName, fontRatio) { }

        public NotificationOnDisplayElement(Solnerel.Device.XDirect.XSession session, uint compositorIndex, uint compositorZOrder, string messageName, TextOnDisplayScreenHeightFontRatio fontRatio, ulong interval) : this(session, compositorIndex, compositorZOrder, messageName, fontRatio)
        {
            this.interval = interval;
        }
        #endregion

        #region Accessors
        public override string[] TextLines
        {
            get => base.TextLines;
            set
            {
                // Blank and whitespace-only lines are dropped, and an empty result is stored as
                // null; for example { "A", " " } becomes { "A" }.
                var uncomposedValue = value?.Where(line => !string.IsNullOrWhiteSpace(line)).ToArray();
                if (uncomposedValue == null || uncomposedValue.Length == 0)
                {
                    uncomposedValue = null;
                }

                // Arrays are compared by reference, so any non-null assignment counts as a change
                // and restarts the timer, while null to null does nothing.
                if (uncomposedValue != base.TextLines)
                {
                    base.TextLines = uncomposedValue;
                    UpdateExpirationTime();
                }
            }
        }

        public override bool DoShow
        {
            get => base.DoShow;
            set
            {
                if (value != base.DoShow)
                {
                    // Showing runs the subclass hooks in order (initial state, text, then
                    // visibility), and the last hook may leave the element hidden.
                    if (value)
                    {
                        SetInitialState();
                        ConformTextToState();
                        ConformToDoShowState();
                    }
                    else
                    {
                        // Hiding goes through SetDoShowState, which also clears the pending
                        // expiration.
                        SetDoShowState(value);
                    }
                }
            }
        }

        public override Location Location
        {
            get => base.Location;
            set
            {
                if (value != base.Location)
                {
                    base.Location = value;
                    UpdateExpirationTime();
                }
            }
        }

        public override Alignment Alignment
        {
            get => base.Alignment;
            set
            {
                if (value != base.Alignment)
                {
                    base.Alignment = value;
                    UpdateExpirationTime();
                }
            }
        }

        public bool IsAutomaticCloseEnabled
        {
            get => isAutomaticCloseEnabled;
            set
            {
                if (value != isAutomaticCloseEnabled)
                {
                    isAutomaticCloseEnabled = value;
                    UpdateExpirationTime();
                }
            }
        }
        #endregion

        #region Public Methods
        // Called by our controller.
        public override void Activate(Device.XDirect.XCompositor compositor, Rectangle region, TextSizeContraint widthConstraint, TextSizeContraint heightConstraint)
        {
            // Repeated activation is ignored instead of reaching the base class again.
            if (IsActivated)
            {
                return;
            }

            base.Activate(compositor, region, widthConstraint, heightConstraint);
        }

        // Called by our controller (On destroy).
        public override void Deactivate()
        {
            if (!IsActivated)
            {
                return;
            }

            base.Deactivate();
        }

        public override void SetOrientation(Device.NativeMethods.Xmsl_Pivot orientation)
        {
            base.SetOrientation(orientation);
            UpdateExpirationTime();
        }

        public override void ForceHidden(bool hidden)
        {
            base.ForceHidden(hidden);
            UpdateExpirationTime();
        }

        public virtual void ConformToExpirationState()
        {
            // Writes base.DoShow directly, bypassing the override and SetDoShowState, so the
            // expiration has to be cleared here by hand.
            if (DoShow && IsExpired())
            {
                base.DoShow = false;
                ResetExpirationTime();
            }
        }

        /// <summary>
        /// With auto-close on, a notification without text counts as expired at once. Otherwise it
        /// expires when the clock passes expirationTime, which cannot happen while that holds
        /// MaxValue.
        /// </summary>
        protected bool IsExpired() => IsActivated && IsAutomaticCloseEnabled && (TextLines == null ||
            Device.NativeMethods.Xmsl_GetMonotonicTimeUsec() > expirationTime);

        protected virtual void SetInitialState()
        {
        }

        protected virtual void ConformTextToState()
        {
        }

        /// <summary>
        /// Only a change writes base.DoShow and then restarts or clears the timer.
        /// </summary>
        protected void SetDoShowState(bool doShow)
        {
            if (doShow != base.DoShow)
            {
                base.DoShow = doShow;
                UpdateExpirationTime();
            }
        }
        #endregion

        #region Private Methods
        private void ResetExpirationTime()
        {
            expirationTime = ulong.MaxValue;
        }

        private void UpdateExpirationTime()
        {
            // For example, with the default interval and a clock reading of 5,000,000, the element
            // expires after 15,000,000. When hidden, or with auto-close off, the time goes back to
            // MaxValue.
            if (DoShow && IsAutomaticCloseEnabled)
            {
                expirationTime = Device.NativeMethods.Xmsl_GetMonotonicTimeUsec() + interval;
            }
            else
            {
                ResetExpirationTime();
            }
        }
        #endregion
    }
}
