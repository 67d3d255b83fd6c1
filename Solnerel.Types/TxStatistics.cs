/*
 * Transmitter statistics that add no fields of their own: equality, hashing and cloning all defer
 * to DeviceStatistics. ToString prefixes the base text with a header line.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ServiceStack;


namespace Solnerel.Types
{
    /// <summary>
    /// TxStatistics from a transmitter.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "TxStatistics from a transmitter.")]
    public sealed class TxStatistics : DeviceStatistics, IEquatable<TxStatistics>, IDeepCloneable
    {
        public static bool operator ==(TxStatistics left, TxStatistics right)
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

        public static bool operator !=(TxStatistics left, TxStatistics right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TxStatistics);
        }

        public bool Equals(TxStatistics other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact type check runs before the base comparison, so only two TxStatistics
            // instances can compare equal here.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public TxStatistics DeepClone(TxStatistics obj)
        {
            // The base DeepClone fills the target, and the as cast yields null if it returns an
            // object of another type.
            return base.DeepClone(obj) as TxStatistics;
        }

        public override object DeepClone()
        {
            return DeepClone(new TxStatistics());
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("[TxStatistics]");
            // The ?? "" writes an empty line when the base text is null.
            sb.AppendLine(base.ToString() ?? "");
            return sb.ToString();
        }
    }
}
