/*
 * Holds five receiver presentation settings and gives them value equality, hashing, deep copying
 * and text output. Equality and hashing both skip MonitorPowerManagementDelay while
 * EnableMonitorPowerManagement is false. Two settings that differ only in a delay that is switched
 * off therefore compare equal and hash alike. DeepClone copies into a fresh instance through a
 * protected overload that a subclass can call with its own instance.
 */
using System;
using Solnerel.Types;

namespace Solnerel.Rx
{
    public class RxPresentGroupSettings : IEquatable<RxPresentGroupSettings>, IDeepCloneable
    {
        public bool MaximizeMonitorCompatibility { get; set; }

        public bool EnableMonitorPowerManagement { get; set; }

        public int MonitorPowerManagementDelay { get; set; }

        public bool KeepOverlayMessagesHidden { get; set; }

        public bool MuteDigitalAudioOutWhenHeadphoneConnected { get; set; }

        /// <summary>
        /// Two references to the same object, including two nulls, are equal, and exactly one null
        /// is unequal; otherwise value Equals decides.
        /// </summary>
        public static bool operator ==(RxPresentGroupSettings left, RxPresentGroupSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(RxPresentGroupSettings left, RxPresentGroupSettings right) => !(left == right);

        public override bool Equals(object obj)
        {
            // A null, or an object of another type, becomes null through the as cast and so
            // compares unequal.
            return Equals(obj as RxPresentGroupSettings);
        }
      
        public bool Equals(RxPresentGroupSettings other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact runtime type must match, so a subclass instance never equals a base
            // instance, even with the same property values.
            if (GetType() != other.GetType())
            {
                return false;
            }

            var equals = MaximizeMonitorCompatibility == other.MaximizeMonitorCompatibility
                && EnableMonitorPowerManagement == other.EnableMonitorPowerManagement
                && KeepOverlayMessagesHidden == other.KeepOverlayMessagesHidden
                && MuteDigitalAudioOutWhenHeadphoneConnected == other.MuteDigitalAudioOutWhenHeadphoneConnected;

            // The enable flags already matched above. When power management is on for both, the
            // delay must match too; when it is off, the delay is ignored.
            if (equals && EnableMonitorPowerManagement)
            {
                equals &= MonitorPowerManagementDelay == other.MonitorPowerManagementDelay;
            }

            return equals;
        }

        /// <summary>
        /// Each step shifts the running hash left two bits, ORs in the bits shifted out at the top,
        /// and adds the next flag's hash. The delay is added only when enabled, which keeps the
        /// hash consistent with Equals. Example: Maximize true, Enable false, Keep true and Mute
        /// true give 1, then 4, then 17, then 69.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = MaximizeMonitorCompatibility.GetHashCode();
            unchecked
            {
                hash = ((hash << 2) | (hash >> 30)) + EnableMonitorPowerManagement.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + KeepOverlayMessagesHidden.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + MuteDigitalAudioOutWhenHeadphoneConnected.GetHashCode();
                if (EnableMonitorPowerManagement)
                {
                    hash = ((hash << 2) | (hash >> 30)) + MonitorPowerManagementDelay.GetHashCode();
                }
            }

            return hash;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new RxPresentGroupSettings());
        }

        public override string ToString()
        {
            // Produces comma-terminated "Name = value," pairs and prints the delay even when power
            // management is disabled.
            return string.Format(@"{0} = {1},", nameof(MaximizeMonitorCompatibility), MaximizeMonitorCompatibility) +
                   string.Format(@"{0} = {1},", nameof(MonitorPowerManagementDelay), MonitorPowerManagementDelay) +
                   string.Format(@"{0} = {1},", nameof(EnableMonitorPowerManagement), EnableMonitorPowerManagement) +
                   string.Format(@"{0} = {1},", nameof(KeepOverlayMessagesHidden), KeepOverlayMessagesHidden) +
                   string.Format(@"{0} = {1},", nameof(MuteDigitalAudioOutWhenHeadphoneConnected), MuteDigitalAudioOutWhenHeadphoneConnected);
        }

        /// <summary>
        /// Copies all five properties onto the supplied instance and returns it, so a subclass can
        /// clone base state into its own new object.
        /// </summary>
        protected RxPresentGroupSettings DeepClone(RxPresentGroupSettings obj)
        {
            obj.MaximizeMonitorCompatibility = MaximizeMonitorCompatibility;
            obj.MonitorPowerManagementDelay = MonitorPowerManagementDelay;
            obj.EnableMonitorPowerManagement = EnableMonitorPowerManagement;
            obj.KeepOverlayMessagesHidden = KeepOverlayMessagesHidden;
            obj.MuteDigitalAudioOutWhenHeadphoneConnected = MuteDigitalAudioOutWhenHeadphoneConnected;
            return obj;
        }
    }
}
