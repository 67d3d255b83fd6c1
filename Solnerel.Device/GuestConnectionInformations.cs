using System;
using Solnerel.Types;

namespace Solnerel.Device {

    /// <summary>
    /// The informations about the connection of the guest.
    /// </summary>
    public class GuestConnectionInformations : IEquatable<GuestConnectionInformations>, IDeepCloneable {
        
        /// <summary>
        /// Constructor of the guest connection informations.
        /// </summary>
        /// <param name="canConnectUsb">True if the guest can connect a USB device.</param>
        /// <param name="disconnectAsGuest">True if we must disconnect the USB.</param>
        public GuestConnectionInformations(bool canConnectUsb, bool disconnectAsGuest = false) {
            CanConnectUsb = canConnectUsb;
            NeedToDisconnect = disconnectAsGuest;
        }

        /// <summary>
        /// Copy constructor of the guest informations.
        /// </summary>
        /// <param name="guestConnectionInformations">The guest informations to copy.</param>
        public GuestConnectionInformations(GuestConnectionInformations guestConnectionInformations) {
            CanConnectUsb = guestConnectionInformations.CanConnectUsb;
            NeedToDisconnect = guestConnectionInformations.NeedToDisconnect;
        }

        /// <summary>
        /// The constructor of the guest connection informations.
        /// </summary>
        private GuestConnectionInformations() {
        }

        /// <summary>
        /// Gets a value indicating whether the guest can connect a USB.
        /// </summary>
        public bool CanConnectUsb { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the guest must be disconnected.
        /// </summary>
        public bool NeedToDisconnect { get; private set; }

        /// <summary>
        /// Compare if the two guest informations are the same.
        /// </summary>
        /// <param name="left">The first guest informations.</param>
        /// <param name="right">The second guest informations.</param>
        /// <returns>True if the guest connection info are equal.</returns>
        public static bool operator ==(GuestConnectionInformations left, GuestConnectionInformations right) {
            // Reference check comes first so two nulls compare equal; the null checks below then
            // only see one null side.
            if (ReferenceEquals(left, right)) {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) {
                return false;
            }

            // Both sides are non-null here, so the instance Equals runs without a null receiver.
            return left.Equals(right);
        }

        /// <summary>
        /// Compare the two guest connection informations.
        /// </summary>
        /// <param name="left">The first guest informations.</param>
        /// <param name="right">The second guest informations.</param>
        /// <returns>True if the guest informations are different.</returns>
        public static bool operator !=(GuestConnectionInformations left, GuestConnectionInformations right) {
            return !(left == right);
        }

        /// <inheritdoc />
        public override bool Equals(object obj) {
            return Equals(obj as GuestConnectionInformations);
        }

        /// <inheritdoc />
        public bool Equals(GuestConnectionInformations other) {
            // Uses the overloaded == with a null right side, which returns false through the null
            // branch and does not recurse back into Equals.
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // Exact type check keeps a derived type from ever equalling a base instance with the
            // same flags.
            if (GetType() != other.GetType()) {
                return false;
            }

            return CanConnectUsb == other.CanConnectUsb && NeedToDisconnect == other.NeedToDisconnect;
        }

        /// <inheritdoc />
        public override int GetHashCode() {
            int result = CanConnectUsb.GetHashCode();
            // Rotates the first hash left by two bits before adding the second, so swapping the
            // two flags changes the result: (true, false) gives 4, (false, true) gives 1.
            result = (result << 2 | result >> 30) + NeedToDisconnect.GetHashCode();

            return result;
        }

        /// <inheritdoc />
        public virtual object DeepClone() {
            // Starts from the private parameterless constructor so the protected overload fills
            // every field; both properties are value types, so this copy shares nothing with the
            // source.
            return DeepClone(new GuestConnectionInformations());
        }

        /// <inheritdoc />
        public override string ToString() {
            // The two interpolated parts are joined with no separator, so the second name directly
            // follows the first value.
            return $"{nameof(CanConnectUsb)} = {CanConnectUsb}" + $"{nameof(NeedToDisconnect)} = {NeedToDisconnect} ";
        }

        /// <summary>
        /// Update the information about the guest if the guest can connect or if a reset is needed.
        /// </summary>
        /// <param name="guestConnectionInformations">The guest informations.</param>
        public void UpdateGuestInformations(GuestConnectionInformations guestConnectionInformations) {
            // Overwrites this instance in place, so every holder of this reference sees the new
            // flags.
            CanConnectUsb = guestConnectionInformations.CanConnectUsb;
            NeedToDisconnect = guestConnectionInformations.NeedToDisconnect;
        }

        /// <summary>
        /// Copies the values of this instance into the given object.
        /// </summary>
        /// <param name="obj">The object that receives the values.</param>
        /// <returns>The given object with the copied values.</returns>
        protected GuestConnectionInformations DeepClone(GuestConnectionInformations obj) {
            obj.CanConnectUsb = CanConnectUsb;
            obj.NeedToDisconnect = NeedToDisconnect;

            return obj;
        }
    }
}
