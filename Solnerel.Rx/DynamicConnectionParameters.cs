/*
 * Holds three display settings for a connection and gives them value semantics. Equality and
 * hashing treat DisplayPowerManagementDelay as relevant only when EnableDisplayPowerManagement is
 * true, and both methods apply that rule in the same way. Cloning goes through a private
 * parameterless constructor and copies all three values.
 */
using System;


namespace Solnerel.Rx
{
    public class DynamicConnectionParameters : IEquatable<DynamicConnectionParameters>, Solnerel.Types.IDeepCloneable
    {
        public DynamicConnectionParameters(
            bool maximizeMonitorCompatibility,
            bool enableDisplayPowerManagement,
            int displayPowerManagementDelay)
        {
            this.MaximizeMonitorCompatibility = maximizeMonitorCompatibility;
            this.EnableDisplayPowerManagement = enableDisplayPowerManagement;
            this.DisplayPowerManagementDelay = displayPowerManagementDelay;
        }

        /// <summary>
        /// Used only by DeepClone, which sets every property afterwards.
        /// </summary>
        private DynamicConnectionParameters()
        {

        }

        /// <summary>
        /// The setters are internal, so code outside this assembly can set these values only
        /// through the public constructor.
        /// </summary>
        public bool MaximizeMonitorCompatibility { get; internal set; }
        public bool EnableDisplayPowerManagement { get; internal set; }
        public int DisplayPowerManagementDelay { get; internal set; }

        #region Comparison class functions

        public static bool operator ==(DynamicConnectionParameters left, DynamicConnectionParameters right)
        {
            if ((object)left == (object)right)
                return true;

            // If items are not null...
            if (((object)left != null) && ((object)right != null))
            {
                // ...check using Equals().
                return left.Equals(right);
            }

            return false;
        }

        public static bool operator !=(DynamicConnectionParameters left, DynamicConnectionParameters right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DynamicConnectionParameters);
        }

        public bool Equals(DynamicConnectionParameters other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            var equal = (MaximizeMonitorCompatibility == other.MaximizeMonitorCompatibility) &&
                (EnableDisplayPowerManagement == other.EnableDisplayPowerManagement);

            // The delay matters only when power management is on. For example, (false, false, 5)
            // equals (false, false, 10), but (false, true, 5) does not equal (false, true, 10).
            if (equal && EnableDisplayPowerManagement)
            {
                equal = (DisplayPowerManagementDelay == other.DisplayPowerManagementDelay);
            }

            return equal;
        }

        public override int GetHashCode()
        {
            var hashCode = MaximizeMonitorCompatibility.GetHashCode();
            // Shifts the running value left two bits, ORs in the value shifted right thirty bits,
            // then adds the next field's hash. With MaximizeMonitorCompatibility true (1) and
            // EnableDisplayPowerManagement true (1), this gives 4 + 1 = 5.
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + EnableDisplayPowerManagement.GetHashCode();

            // The delay is mixed in only under the same condition that Equals uses. Without this
            // guard, two objects that compare equal could have different hashes.
            if (EnableDisplayPowerManagement)
            {
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + DisplayPowerManagementDelay.GetHashCode();
            }

            return hashCode;
        }

        #endregion

        #region Cloning

        virtual public object DeepClone()
        {
            return DeepClone(new DynamicConnectionParameters());
        }

        /// <summary>
        /// Copies the delay even when power management is off, so a clone keeps the same raw values
        /// even where Equals would ignore them.
        /// </summary>
        public DynamicConnectionParameters DeepClone(DynamicConnectionParameters obj)
        {
            obj.MaximizeMonitorCompatibility = MaximizeMonitorCompatibility;
            obj.DisplayPowerManagementDelay = DisplayPowerManagementDelay;
            obj.EnableDisplayPowerManagement = EnableDisplayPowerManagement;

            return obj;
        }

        #endregion

        public override string ToString()
        {
            // Output has no spaces between entries and ends with a comma, e.g.
            // "MaximizeMonitorCompatibility = True,DisplayPowerManagementDelay =
            // 5,EnableDisplayPowerManagement = False,".
            return
                string.Format("{0} = {1},", nameof(MaximizeMonitorCompatibility), MaximizeMonitorCompatibility) +
                string.Format("{0} = {1},", nameof(DisplayPowerManagementDelay), DisplayPowerManagementDelay) +
                string.Format("{0} = {1},", nameof(EnableDisplayPowerManagement), EnableDisplayPowerManagement);
        }
    }
}
