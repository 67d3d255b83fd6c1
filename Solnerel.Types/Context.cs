using ServiceStack;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
   /// <summary>
   /// The context of the unit, holding information, settings, and statistics.
   /// </summary>
   [Serializable]
   [DataContract]
   [Api(Description = "The context of the unit, holding information, settings, and statistics.")]
   public class Context : IEquatable<Context>, IDeepCloneable
   {
      #region Constructors

      /// <summary>
      /// Constructor
      /// </summary>
      public Context()
      {
         // Only General is created up front; every other member starts null and stays null until
         // assigned, so Equals, GetHashCode and DeepClone all treat null members as legal.
         General = new General();
      }
      #endregion

      #region Operators

      /// <summary>
      /// Equality comparison operator
      /// </summary>
      /// <param name="left">first object</param>
      /// <param name="right">seconds object</param>
      /// <returns>true if equal</returns>
      public static bool operator ==(Context left, Context right)
      {
         // Same reference, or both null, counts as equal; checking this first also keeps a
         // null-versus-null comparison from reaching Equals.
         if (ReferenceEquals(left, right)) return true;

         // Exactly one side is null here, so they differ; Equals is never called on a null
         // receiver.
         if (left is null || right is null) return false;

         return left.Equals(right);
      }

      /// <summary>
      /// Inequality comparison operator
      /// </summary>
      /// <param name="left">first object</param>
      /// <param name="right">seconds object</param>
      /// <returns>true if not equal</returns>
      public static bool operator !=(Context left, Context right)
      {
         return !(left == right);
      }
      #endregion

      #region Properties

      /// <summary>
      /// General information
      /// </summary>
      [DataMember]
      [ApiMember(Name = "General", Description = "General information about the receiver or transmitter.", IsRequired = true)]
      public General General { get; set; }

      /// <summary>
      /// Common information between Rx and Tx
      /// </summary>
      [DataMember]
      [ApiMember(Name = "CommonInformation", Description = "Information about the state of the device common to receivers and transmitters.", IsRequired = true)]
      public CommonInformation CommonInformation { get; set; }

      /// <summary>
      /// Rx specific information
      /// </summary>
      [DataMember]
      [ApiMember(Name = "RxInformation", Description = "Information about the receiver.", IsRequired = true)]
      public RxInformation RxInformation { get; set; }

      /// <summary>
      /// Tx specific information
      /// </summary>
      [DataMember]
      [ApiMember(Name = "TxInformation", Description = "Information about the transmitter.", IsRequired = true)]
      public TxInformation TxInformation { get; set; }

      /// <summary>
      /// Common settings between Rx and Tx
      /// </summary>
      [DataMember]
      [ApiMember(Name = "CommonSettings", Description = "Modifiable settings common to receivers and transmitters.", IsRequired = true)]
      public CommonSettings CommonSettings { get; set; }

      /// <summary>
      /// Rx specific settings
      /// </summary>
      [DataMember]
      [ApiMember(Name = "RxSettings", Description = "Modifiable settings specific to receivers.", IsRequired = true)]
      public RxSettings RxSettings { get; set; }

      /// <summary>
      /// Tx specific settings
      /// </summary>
      [DataMember]
      [ApiMember(Name = "TxSettings", Description = "Modifiable settings specific to transmitters.", IsRequired = true)]
      public TxSettings TxSettings { get; set; }

      /// <summary>
      /// Current connection details
      /// </summary>
      [DataMember]
      [ApiMember(Name = "ConnectionDetails", Description = "Connection details of a receiver or transmitter.", AllowMultiple = true, IsRequired = true)]
      public ConnectionDetails[] ConnectionDetails { get; set; }

      /// <summary>
      /// Statistics
      /// </summary>
      [DataMember]
      [ApiMember(Name = "Statistics", Description = "Statitics of a receiver or transmitter.", AllowMultiple = true, IsRequired = true)]
      public StatisticSample[] Statistics { get; set; }
      #endregion

      #region Methods

      /// <summary>
      /// Determines whether the specified object is equal to this instance
      /// </summary>
      /// <param name="obj">object to compare to</param>
      /// <returns>true if equal</returns>
      public override bool Equals(object obj)
      {
         return Equals(obj as Context);
      }

      /// <summary>
      /// Determines whether the specified object is equal to this instance
      /// </summary>
      /// <param name="other">object to compare to</param>
      /// <returns>true if equal</returns>
      public bool Equals(Context other)
      {
         // This goes through the overloaded == operator, which returns false at once for a
         // non-null this and a null other, so it cannot recurse back into Equals.
         if (other == null)
         {
            return false;
         }

         if (ReferenceEquals(this, other))
         {
            return true;
         }

         // A derived type never equals a base Context even when every member matches, which keeps
         // the comparison symmetric.
         if (GetType() != other.GetType())
         {
            return false;
         }

         // Each nested type is compared with its own == operator, so two nulls count as equal and
         // non-null values compare by member. The two arrays are compared element by element, so
         // separately built arrays with the same elements count as equal.
         return
         (
            General == other.General &&
            CommonInformation == other.CommonInformation &&
            RxInformation == other.RxInformation &&
            TxInformation == other.TxInformation &&
            CommonSettings == other.CommonSettings &&
            RxSettings == other.RxSettings &&
            TxSettings == other.TxSettings &&
            ArrayEquals(ConnectionDetails, other.ConnectionDetails) &&
            ArrayEquals(Statistics, other.Statistics)
         );
      }

      /// <summary>
      /// Returns a hash code for this instance.
      /// </summary>
      /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
      public override int GetHashCode()
      {
         // A null member adds 0. Because the arrays hash by content, this hash stays consistent
         // with Equals, where the arrays also compare by content.
         var hashCode = General?.GetHashCode() ?? 0;
         // Each step rotates the running value left by 2 bits and then adds the next member, so
         // the same values in different slots hash differently. An arithmetic right shift on a
         // negative int fills in ones, so this is not a true rotation, but the result is still
         // deterministic. Integer overflow wraps silently in the default unchecked context.
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (CommonInformation?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (RxInformation?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (TxInformation?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (CommonSettings?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (RxSettings?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + (TxSettings?.GetHashCode() ?? 0);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + ArrayHashCode(ConnectionDetails);
         hashCode = ((hashCode << 2) | (hashCode >> 30)) + ArrayHashCode(Statistics);

         return hashCode;
      }

      /// <summary>
      /// DeepClone object
      /// </summary>
      /// <param name="obj">existing object to fill with deepclone values</param>
      /// <returns>new Context object</returns>
      public Context DeepClone(Context obj)
      {
         // The target object passed in is overwritten member by member, and any value it held
         // before is discarded. The null-conditional operator copies a null member across as null.
         obj.General = General?.DeepClone() as General;
         obj.CommonInformation = CommonInformation?.DeepClone() as CommonInformation;
         obj.RxInformation = RxInformation?.DeepClone() as RxInformation;
         obj.TxInformation = TxInformation?.DeepClone() as TxInformation;

         obj.CommonSettings = CommonSettings?.DeepClone() as CommonSettings;
         obj.RxSettings = RxSettings?.DeepClone() as RxSettings;
         obj.TxSettings = TxSettings?.DeepClone() as TxSettings;

         if (ConnectionDetails != null)
         {
            // A fresh array is allocated so the clone never shares storage with the source. Each
            // element is cloned on its own, and a null element would throw here.
            obj.ConnectionDetails = new ConnectionDetails[ConnectionDetails.Length];

            for (int i = 0; i < ConnectionDetails.Length; i++)
            {
               obj.ConnectionDetails[i] = ConnectionDetails[i].DeepClone() as ConnectionDetails;
            }
         }
         else
         {
            // This clears any array already on the target object, so the clone mirrors a null
            // source exactly.
            obj.ConnectionDetails = null;
         }

         if (Statistics != null)
         {
            obj.Statistics = new StatisticSample[Statistics.Length];

            for (int i = 0; i < Statistics.Length; i++)
            {
               obj.Statistics[i] = Statistics[i].DeepClone() as StatisticSample;
            }
         }
         else
         {
            obj.Statistics = null;
         }

         return obj;
      }

      private static bool ArrayEquals<T>(T[] left, T[] right)
      {
         if (ReferenceEquals(left, right)) return true;
         if (left is null || right is null) return false;
         return left.SequenceEqual(right);
      }

      private static int ArrayHashCode<T>(T[] array)
      {
         if (array is null) return 0;
         var hash = 0;
         foreach (var item in array)
         {
            hash = (hash * 31) + (item?.GetHashCode() ?? 0);
         }
         return hash;
      }
      #endregion

      #region IDeepCloneable implementation

      /// <summary>
      /// DeepClone object
      /// </summary>
      /// <returns>new Context object</returns>
      public virtual object DeepClone()
      {
         // The new Context already creates its own General, which the copy then replaces.
         return DeepClone(new Context());
      }
      #endregion
   }
}
