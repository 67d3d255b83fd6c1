/*
 * Holds two guest-connection flags, whether USB may be connected and whether a disconnect is
 * needed, with value equality, copying and deep cloning. Equality compares both flags and requires
 * identical runtime types. Cloning goes through a private empty constructor plus a protected
 * virtual copy step that a subclass can extend.
 */
namespace Solnerel.Device
{
    using System;
    using Solnerel.Types;

    public class GuestConnectionInformations : IEquatable<GuestConnectionInformations>, IDeepCloneable
    {
        /// <summary>
        /// The optional second argument sets NeedToDisconnect and defaults to false.
        /// </summary>
        public GuestConnectionInformations(bool canConnectUsb, bool disconnectAsGuest = false)
        {
            this.CanConnectUsb = canConnectUsb;
            this.NeedToDisconnect = disconnectAsGuest;
        }

        /// <summary>
        /// A null source throws NullReferenceException.
        /// </summary>
        public GuestConnectionInformations(GuestConnectionInformations guestConnectionInformations)
        {
            this.CanConnectUsb = guestConnectionInformations.CanConnectUsb;
            this.NeedToDisconnect = guestConnectionInformations.NeedToDisconnect;
        }

        private GuestConnectionInformations()
        {
        }

        public bool CanConnectUsb { get; private set; }

        public bool NeedToDisconnect { get; private set; }

        public static bool operator ==(GuestConnectionInformations left, GuestConnectionInformations right)
        {
            // ReferenceEquals makes two nulls equal; with a null left and a non-null right,
            // left?.Equals gives null, which is not true, so the result is false.
            return ReferenceEquals(left, right) || left?.Equals(right) == true;
        }

        public static bool operator !=(GuestConnectionInformations left, GuestConnectionInformations right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as GuestConnectionInformations);
        }

        public bool Equals(GuestConnectionInformations other)
        {
            // This uses the overloaded ==, which settles a null argument through ReferenceEquals,
            // so it does not recurse.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // A subclass instance never equals a base instance, even when the flags match.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return this.CanConnectUsb == other.CanConnectUsb &&
                   this.NeedToDisconnect == other.NeedToDisconnect;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // bool hashes are 1 or 0. The first is rotated left by 2 bits and the second is
                // added, so (true,true)=5, (true,false)=4, (false,true)=1 and (false,false)=0.
                var h = this.CanConnectUsb.GetHashCode();
                h = ((h << 2) | (h >> 30)) + this.NeedToDisconnect.GetHashCode();
                return h;
            }
        }

        public virtual object DeepClone()
        {
            return this.DeepClone(new GuestConnectionInformations());
        }

        public override string ToString()
        {
            return $"{nameof(CanConnectUsb)} = {this.CanConnectUsb}" +
                   $"{nameof(NeedToDisconnect)} = {this.NeedToDisconnect} ";
        }

        /// <summary>
        /// Copies the flags in place, so every holder of this reference sees the new values; a null
        /// argument throws.
        /// </summary>
        public void UpdateGuestInformations(GuestConnectionInformations guestConnectionInformations)
        {
            this.CanConnectUsb = guestConnectionInformations.CanConnectUsb;
            this.NeedToDisconnect = guestConnectionInformations.NeedToDisconnect;
        }

        protected virtual object DeepClone(object obj)
        {
            // An object of any other type is returned unchanged, with nothing copied.
            if (obj is GuestConnectionInformations guestConnectionInformations)
            {
                guestConnectionInformations.CanConnectUsb = this.CanConnectUsb;
                guestConnectionInformations.NeedToDisconnect = this.NeedToDisconnect;
            }

            return obj;
        }
    }
}
