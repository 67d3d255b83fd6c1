/*
 * Value object holding newly disconnected and newly connected guests as strings, plus a guest
 * count. It offers value equality over all three fields, a copy constructor, an in-place update
 * and a deep clone. Equality, == and GetHashCode all use the same three fields.
 * UpdateMasterConnectionInformations replaces all three values, and with them the hash code.
 */
using System;
using Solnerel.Types;

namespace Solnerel.Device
{    
    public class MasterConnectionInformations: IEquatable<MasterConnectionInformations>, IDeepCloneable
    {
        public MasterConnectionInformations(string newDisconnectedGuests,string newConnectedGuests ,int guestsCount)
        {
            NewDisconnectedGuests = newDisconnectedGuests;
            NewConnectedGuests = newConnectedGuests;
            GuestsCount = guestsCount;
        }        

        public MasterConnectionInformations(MasterConnectionInformations masterConnectionInformations)
        {
            NewDisconnectedGuests = masterConnectionInformations.NewDisconnectedGuests;
            NewConnectedGuests = masterConnectionInformations.NewConnectedGuests;
            GuestsCount = masterConnectionInformations.GuestsCount;
        }

        /// <summary>
        /// Used only by DeepClone to get an empty instance that the protected overload then fills.
        /// </summary>
        private MasterConnectionInformations()
        {
        }

        public string NewDisconnectedGuests { get; private set; }

        public string NewConnectedGuests { get; private set; }


        public int GuestsCount { get; private set; }

        public static bool operator ==(MasterConnectionInformations left, MasterConnectionInformations right)
        {
            // The reference check also makes two nulls equal. After it, a single null operand
            // gives false.
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }

            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(MasterConnectionInformations left, MasterConnectionInformations right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MasterConnectionInformations);
        }

        public bool Equals(MasterConnectionInformations other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact-type check means a derived instance never equals a base instance holding
            // the same values.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return GuestsCount == other.GuestsCount
                && NewConnectedGuests == other.NewConnectedGuests
                && NewDisconnectedGuests == other.NewDisconnectedGuests;
        }

        /// <summary>
        /// Mixes the fields by shifting left two bits, OR-ing in the top bits, then adding the next
        /// hash; a null string adds 0. Example: GuestsCount 3 and both strings null gives 3, then
        /// 12, then 48.
        /// </summary>
        public override int GetHashCode()
        {
            int result = GuestsCount.GetHashCode();
            result = (result << 2 | result >> 30) + (NewDisconnectedGuests?.GetHashCode() ?? 0);
            result = (result << 2 | result >> 30) + (NewConnectedGuests?.GetHashCode() ?? 0);
            return result;
        }

        /// <summary>
        /// Virtual so derived types can create their own instance and pass it to the protected
        /// overload. Copying the string references is enough because strings are immutable.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new MasterConnectionInformations());
        }

        /// <summary>
        /// Null strings are shown as "none"; the count is always printed.
        /// </summary>
        public override string ToString()
        {
            return "NewDisconnectedGuests = " + (NewDisconnectedGuests ?? "none") +
                ", NewConnectedGuests = " + (NewConnectedGuests ?? "none") +
                $", {nameof(GuestsCount)} = {GuestsCount}";
        }

        /// <summary>
        /// Copies all three values from the argument, which must not be null.
        /// </summary>
        public void UpdateMasterConnectionInformations(MasterConnectionInformations masterConnectionInformations)
        {
            NewConnectedGuests = masterConnectionInformations.NewConnectedGuests;
            NewDisconnectedGuests = masterConnectionInformations.NewDisconnectedGuests;
            GuestsCount = masterConnectionInformations.GuestsCount;
        }

        protected MasterConnectionInformations DeepClone(MasterConnectionInformations obj)
        {   
            obj.GuestsCount = GuestsCount;
            obj.NewConnectedGuests = NewConnectedGuests;
            obj.NewDisconnectedGuests = NewDisconnectedGuests;
            return obj;
        }
    }    
}
