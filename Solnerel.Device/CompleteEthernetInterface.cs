/*
 * Groups a current Ethernet interface, two further interfaces and information for each of those
 * two into one value with member-wise equality, hashing, a text dump and deep copying. The
 * equality operators, Equals and GetHashCode all read the same five properties. DeepClone builds
 * the copy from each member's own DeepClone result, and derived classes can reuse the protected
 * overload to fill in these members on their own instance.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Solnerel.Types;

namespace Solnerel.Device
{
    public class CompleteEthernetInterface : IEquatable<CompleteEthernetInterface>, IDeepCloneable
    {
        public EthernetInterface CurrentEthernetInterface { get; set; }
        public EthernetInterface EthernetInterface1 { get; set; }
        public EthernetInterface EthernetInterface2 { get; set; }
        public EthernetInterfaceInformation EthernetInterface1Information { get; set; }
        public EthernetInterfaceInformation EthernetInterface2Information { get; set; }

        /// <summary>
        /// The reference check first makes two nulls equal; a single null then makes them unequal;
        /// otherwise the result comes from Equals.
        /// </summary>
        public static bool operator ==(CompleteEthernetInterface left, CompleteEthernetInterface right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if ((left is null) || (right is null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(CompleteEthernetInterface left, CompleteEthernetInterface right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CompleteEthernetInterface);
        }

        public bool Equals(CompleteEthernetInterface other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // A derived instance never equals a base instance, even when all five members match.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Each property is compared with its own type's == operator, and all five must match.
            return (CurrentEthernetInterface == other.CurrentEthernetInterface) && (EthernetInterface1 == other.EthernetInterface1) && (EthernetInterface2 == other.EthernetInterface2) && (EthernetInterface1Information == other.EthernetInterface1Information) && (EthernetInterface2Information == other.EthernetInterface2Information);
        }
        
        public override int GetHashCode()
        {
            int hashCode = (CurrentEthernetInterface?.GetHashCode() ?? 0);
            // Shifts the running hash left by two bits, ORs in the same value shifted right by 30,
            // then adds the next property's hash, with a null property adding 0. Because each
            // property is folded in at a different step, swapping EthernetInterface1 and
            // EthernetInterface2 usually changes the result.
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (EthernetInterface1?.GetHashCode() ?? 0);
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (EthernetInterface2?.GetHashCode() ?? 0);
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (EthernetInterface1Information?.GetHashCode() ?? 0);
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + (EthernetInterface2Information?.GetHashCode() ?? 0);
            return hashCode;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("----------------------------------------");
            sb.AppendLine($"CurrentEthernetInterface: {CurrentEthernetInterface?.ToString() ?? "none"}");
            sb.AppendLine("----------------------------------------");
            sb.AppendLine($"EthernetInterface1: {EthernetInterface1?.ToString() ?? "none"}");
            sb.AppendLine($"EthernetInterface2: {EthernetInterface2?.ToString() ?? "none"}");
            sb.AppendLine("----------------------------------------");
            sb.AppendLine($"EthernetInterface1Information: {EthernetInterface1Information?.ToString() ?? "none"}");
            sb.AppendLine($"EthernetInterface2Information: {EthernetInterface2Information?.ToString() ?? "none"}");
            sb.AppendLine("----------------------------------------");
            // Multiline mode lets ^ and $ match at each line, so every empty or whitespace-only
            // line in the built text is removed before it is returned.
            return Regex.Replace(sb.ToString(), @"^\s*$\n", string.Empty, RegexOptions.Multiline); //on retire les lignes vides
        }

        /// <summary>
        /// A derived class can override this and pass its own new instance to the protected
        /// overload so these base members are filled in too.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new CompleteEthernetInterface());
        }

        /// <summary>
        /// Fills obj with clones of this instance's members and returns it; null members stay null,
        /// and a null obj returns null.
        /// </summary>
        protected CompleteEthernetInterface DeepClone(CompleteEthernetInterface obj)
        {
            if (obj is null)
            {
                return null;
            }

            // The as casts yield null if a member's DeepClone returns some other type.
            obj.CurrentEthernetInterface = (CurrentEthernetInterface?.DeepClone()) as EthernetInterface;
            obj.EthernetInterface1 = (EthernetInterface1?.DeepClone()) as EthernetInterface;
            obj.EthernetInterface2 = (EthernetInterface2?.DeepClone()) as EthernetInterface;
            obj.EthernetInterface1Information = (EthernetInterface1Information?.DeepClone()) as EthernetInterfaceInformation;
            obj.EthernetInterface2Information = (EthernetInterface2Information?.DeepClone()) as EthernetInterfaceInformation;
            return obj;
        }
    }
}
