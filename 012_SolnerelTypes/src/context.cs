using System;
using System.Linq;
using System.Runtime.Serialization;

using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Context info of the unit.
    /// </summary>
    [DataContract]
    [Api(Description = "The context of the unit, holding information, settings, and statistics.")]
    // ReSharper disable once InconsistentNaming
    public class Context: IEquatable<Context>, IDeepCloneable
    {
        /// <summary>
        /// Constructs a Context container object.
        /// </summary>
        public Context()
        {
            // Only General is created up front. All other parts stay null until they are assigned,
            // so readers must allow for nulls.
            General = new General();
        }

        /// <summary>
        /// Gets/Sets General information about both the device and the context.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "General",
                   Description = "General information about the receiver or transmitter.",
                   IsRequired = true)]
        public General General { get; set; }

        /// <summary>
        /// Gets/Sets Information common to both the transmitter and the receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CommonInformation",
                   Description = "Information about the state of the device common to receivers and transmitters.",
                   IsRequired = true)]
        public CommonInformation CommonInformation { get; set; }

        /// <summary>
        /// Gets/Sets Information specific to the receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxInformation",
                   Description = "Information about the receiver.",
                   IsRequired = true)]
        public RxInformation RxInformation { get; set; }

        /// <summary>
        /// Gets/Sets Information Specific to the transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TxInformation",
                   Description = "Information about the transmitter.",
                   IsRequired = true)]
        public TxInformation TxInformation { get; set; }

        /// <summary>
        /// Gets/Sets Common settings of the device.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CommonSettings",
                   Description = "Modifiable settings common to receivers and transmitters.",
                   IsRequired = true)]
        public CommonSettings CommonSettings { get; set; }

        /// <summary>
        /// Gets/Sets Receiver settings of the device.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxSettings",
                   Description = "Modifiable settings specific to receivers.",
                   IsRequired = true)]
        public RxSettings RxSettings { get; set; }

        /// <summary>
        /// Gets/Sets Transmitter settings of the device.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TxSettings",
                   Description = "Modifiable settings specific to transmitters.",
                   IsRequired = true)]
        public TxSettings TxSettings { get; set; }

        /// <summary>
        /// Gets/Sets Network connection details for both ethernet interfaces.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ConnectionDetails",
                   Description = "Connection details of a receiver or transmitter.",
                   AllowMultiple = true,
                   IsRequired = true)]
        public ConnectionDetails[] ConnectionDetails { get; set; }
        
        /// <summary>
        /// Gets/Sets Statistical samples.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Statistics",
                   Description = "Statitics of a receiver or transmitter.",
                   AllowMultiple = true,
                   IsRequired = true)]
        public StatisticSample[] Statistics { get; set; }

        #region Operators and methods

        /// <summary>
        /// Override operator.
        /// </summary>
        /// <param name="left">Left operand.</param>
        /// <param name="right">Right operand.</param>
        /// <returns>True if both are equal, else returns false.</returns>
        public static bool operator ==(Context left, Context right)
        {
            // Two references to the same object, including two nulls, are equal before Equals is
            // ever called.
            if (ReferenceEquals(left, right))
                return true;
            // Exactly one operand is null at this point, so the operands cannot be equal.
            if (left is null || right is null)
                return false;
            return left.Equals(right);
        }

        /// <summary>
        /// Override operator.
        /// </summary>
        /// <param name="left">Left operand.</param>
        /// <param name="right">Right operand.</param>
        /// <returns>False if both are equal, else returns true.</returns>
        public static bool operator !=(Context left, Context right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines if a given object is equivalent.
        /// </summary>
        /// <param name="obj">Other object.</param>
        /// <returns>Returns true if both are equal, else returns false.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as Context);
        }

        /// <summary>
        /// Determines if two objects are equivalent. 
        /// </summary>
        /// <param name="other">Other object.</param>
        /// <returns>Return true if both are equal, else returns false.</returns>
        public bool Equals(Context other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // An instance of a derived type never equals a base instance, even when every member
            // matches.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Each member is compared with its own == operator, and each array element by element,
            // so two null members count as equal and a null against a non-null member counts as unequal.
            return (General == other.General) &&
                   (CommonInformation == other.CommonInformation) &&
                   (RxInformation == other.RxInformation) &&
                   (TxInformation == other.TxInformation) &&
                   (CommonSettings == other.CommonSettings) &&
                   (RxSettings == other.RxSettings) &&
                   (TxSettings == other.TxSettings) &&
                   ArraysEqual(ConnectionDetails, other.ConnectionDetails) &&
                   ArraysEqual(Statistics, other.Statistics);
        }

        private static bool ArraysEqual<T>(T[] left, T[] right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (left is null || right is null)
                return false;
            return left.SequenceEqual(right);
        }

        private static int ArrayHashCode<T>(T[] array)
        {
            if (array is null)
                return 0;
            var hash = array.Length;
            foreach (var item in array)
                hash = ((hash << 2) | (hash >> (32 - 2))) + (item?.GetHashCode() ?? 0);
            return hash;
        }

        /// <summary>
        /// Returns a hash code of the object.
        /// </summary>
        /// <returns>Returns a hash code of the object.</returns>
        public override int GetHashCode()
        {
            // Overflow is fine, just wrap
            // ReSharper disable once NonReadonlyMemberInGetHashCode
            var hash = General?.GetHashCode() ?? 0;
            // Rotates the running hash left by two bits before adding the next member, so the same
            // values in different members give different hashes. Overflow wraps, since the project
            // does not enable checked arithmetic here.
            hash = ((hash << 2) | (hash >> (32 - 2))) + (CommonInformation?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + (RxInformation?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + (TxInformation?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + (CommonSettings?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + (RxSettings?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + (TxSettings?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + ArrayHashCode(ConnectionDetails);
            hash = ((hash << 2) | (hash >> (32 - 2))) + ArrayHashCode(Statistics);
            return hash;
        }

        #endregion Operators and methods

        #region ICloneable Members

        /// <summary>
        /// Explicit deep copy obj to the supplied ref Context object
        /// </summary>
        /// <param name="obj">Supplied Context object reference to be copied to.</param>
        /// <returns>Returns a deep copied Context object.</returns>
        public Context DeepClone(Context obj)
        {
            // Each part is copied through its own DeepClone, so the copy shares no mutable parts
            // with this instance. A null part stays null in the copy.
            obj.General =            (General?.DeepClone()            as General);
            obj.CommonInformation =  (CommonInformation?.DeepClone()  as CommonInformation);
            obj.RxInformation =      (RxInformation?.DeepClone()      as RxInformation);
            obj.TxInformation =      (TxInformation?.DeepClone()      as TxInformation);
            obj.CommonSettings =     (CommonSettings?.DeepClone()     as CommonSettings);
            obj.RxSettings =         (RxSettings?.DeepClone()         as RxSettings);
            obj.TxSettings =         (TxSettings?.DeepClone()         as TxSettings);
            if (ConnectionDetails != null)
            {
                // A fresh array is built so that later changes to either array do not show up in
                // the other. An empty array gives an empty copy.
                obj.ConnectionDetails = new ConnectionDetails[ConnectionDetails.Length];
                // An element that is null would throw here, so every slot in the array must be set
                // before cloning.
                for (var i = 0; i < ConnectionDetails.Length; i++)
                    obj.ConnectionDetails[i] = (ConnectionDetails[i].DeepClone() as ConnectionDetails);
            }
            else
                // ReSharper disable once RedundantCheckBeforeAssignment
                if (obj.ConnectionDetails != null)
                    obj.ConnectionDetails = null;
            // This follows the same rules as ConnectionDetails: a new array of cloned samples, or
            // null when the source is null.
            if (Statistics != null)
            {
                obj.Statistics = new StatisticSample[Statistics.Length];
                for (var j = 0; j < Statistics.Length; j++)
                    obj.Statistics[j] = (Statistics[j].DeepClone() as StatisticSample);
            }
            else
                // ReSharper disable once RedundantCheckBeforeAssignment
                if (obj.Statistics != null)
                    obj.Statistics = null;
            return obj;
        }

        /// <summary>
        /// Creates and returns a deep copy of the object.
        /// </summary>
        /// <returns>Returns a deep copy of the object.</returns>
        public virtual Object DeepClone()
        {
            // The new Context already holds a General from its constructor, but DeepClone(Context)
            // replaces it with a clone of this General, or with null.
            return DeepClone(new Context());
        }

        #endregion ICloneable Members
    }
}
