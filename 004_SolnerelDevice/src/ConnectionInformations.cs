/*
 * Describes one connection as an optional guest side, an optional master side and a flag for
 * switching USB focus by hotkeys, with value equality, hashing, deep copying and a readable dump
 * over those three members. IsGuestConnection and IsMasterConnection only test which side is set,
 * so both or neither can be true. Equality compares the two side objects with their own ==
 * operators and requires identical runtime types, and cloning goes through a protected overload
 * that fills an instance the caller supplies.
 */
namespace Solnerel.Device
{
    using System;

    using AppAndDevice;
    using Solnerel.Device.Interfaces;
    using Solnerel.Types;

    using KVM.Types;

    public class ConnectionInformations : IDeepCloneable, IEquatable<ConnectionInformations>
    {
        #region Public Properties

        public bool IsGuestConnection
        {
            get
            {
                return this.GuestInformations != null;
            }
        }

        public bool IsMasterConnection
        {
            get
            {
                return this.MasterInformations != null;
            }
        }

        public bool USBFocusChangingByHotkeys { get; set; }

        public GuestConnectionInformations GuestInformations { get; set; }

        public MasterConnectionInformations MasterInformations { get; set; }
        #endregion

        #region Public Operators

        /// <summary>
        /// Handles the reference and null cases itself, so two null references are equal and a
        /// single null is unequal; only two distinct non-null instances reach
        /// Equals(ConnectionInformations).
        /// </summary>
        public static bool operator ==(ConnectionInformations left, ConnectionInformations right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);

        }

        public static bool operator !=(ConnectionInformations left, ConnectionInformations right)
        {
            return !(left == right);
        }

        #endregion

        #region Public Methods and Operators

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ConnectionInformations);
        }

        public bool Equals(ConnectionInformations other)
        {
            // This == resolves to the overloaded operator above, which tests null by reference, so
            // the check does not recurse back into Equals.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // A derived instance never equals a base instance, whatever their member values.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return this.MasterInformations == other.MasterInformations &&
                   this.GuestInformations == other.GuestInformations &&
                   this.USBFocusChangingByHotkeys == other.USBFocusChangingByHotkeys;
        }

        public override int GetHashCode()
        {
            // Each step shifts the running hash left by two and ORs in its top two bits before
            // adding the next member's hash. Example: guest hash 1, master hash 3, flag true (hash
            // 1): 1, then 4 + 3 = 7, then 28 + 1 = 29.
            int hashCode = this.GuestInformations?.GetHashCode() ?? 0;
            hashCode = (((hashCode << 2) | (hashCode >> 30)) + this.MasterInformations?.GetHashCode()) ?? 0;
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.USBFocusChangingByHotkeys.GetHashCode();

            return hashCode;
        }

        public virtual object DeepClone()
        {
            return this.DeepClone(new ConnectionInformations());
        }

        public override string ToString()
        {
            return this.GetType().Name +
                   ": GuestInformations = " + (this.GuestInformations?.ToString() ?? "none") +
                   "; MasterInformations = " + (this.MasterInformations?.ToString() ?? "none") + ", " +
                   $"{nameof(this.USBFocusChangingByHotkeys)} = {this.USBFocusChangingByHotkeys}";
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills obj with deep clones of both sides and the flag when obj is a
        /// ConnectionInformations, so a derived class can pass its own new instance and then copy
        /// its extra members; any other obj is returned untouched.
        /// </summary>
        protected virtual object DeepClone(object obj)
        {
            ConnectionInformations newGuestConnectionInformations = obj as ConnectionInformations;
            if (newGuestConnectionInformations != null)
            {
                newGuestConnectionInformations.GuestInformations = this.GuestInformations?.DeepClone() as GuestConnectionInformations;
                newGuestConnectionInformations.MasterInformations = this.MasterInformations?.DeepClone() as MasterConnectionInformations;
                newGuestConnectionInformations.USBFocusChangingByHotkeys = this.USBFocusChangingByHotkeys;
            }

            return obj;
        }

        #endregion
    }
}
