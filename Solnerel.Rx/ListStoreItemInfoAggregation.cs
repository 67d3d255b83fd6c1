using System;
using System.Collections.Generic;

using Solnerel.Types;

namespace Solnerel.Rx
{
	/// <summary>
	/// List entry for a group of transmitters. Its connectable, encrypted and wake-up flags are
	/// combined from the last state reported by each member transmitter.
	/// </summary>
	internal class ListStoreItemInfoAggregation : ListStoreItemInfo, IEquatable<ListStoreItemInfoAggregation>
	{
		private class TransmitterState
		{
			public TransmitterState(bool isConnectable, bool areAllStreamsEncrypted, bool canBeWakenUp)
			{
				IsConnectable = isConnectable;
				AreAllStreamsEncrypted = areAllStreamsEncrypted;
				CanBeWakenUp = canBeWakenUp;
			}

			public bool IsConnectable
			{
				get;
			}

			public bool AreAllStreamsEncrypted
			{
				get;
			}

			public bool CanBeWakenUp
			{
				get;
			}
		}

		/// <summary>
		/// A null key combination is stored as KeyCombination.None, so KeyCombination never holds
		/// null.
		/// </summary>
		public ListStoreItemInfoAggregation(string uuid, string name, KeyCombination keyCombination, bool isSeamlessSupported, bool mappingMismatch)
		    : base(uuid)
        {
			Name = name;
			KeyCombination = keyCombination ?? KeyCombination.None;
			IsSeamlessMouseSupported = isSeamlessSupported;
			MappingMismatch = mappingMismatch;
		}

		private ListStoreItemInfoAggregation()
		    : base(string.Empty)
        {
		}
		
		public bool IsSeamlessMouseSupported
		{
			get;
			private set;
		}

		public bool MappingMismatch
		{
			get;
			private set;
		}

		/// <summary>
		/// The last reported state per transmitter uuid. A second report for the same uuid replaces
		/// the earlier one, so each transmitter is counted only once.
		/// </summary>
		private Dictionary<string, TransmitterState> transmitterStateByUuid = new Dictionary<string, TransmitterState>(4);

		#region Operators
		public static bool operator ==(ListStoreItemInfoAggregation left, ListStoreItemInfoAggregation right)
		{
			if (object.ReferenceEquals(left, right))
            {
                return true;
            }
		    
			if (left is null || right is null)
            {
                return false;
            }
			// Make use of expensive Equals check since it is more relevant and reliable
			return left.Equals(right);
		}

		public static bool operator !=(ListStoreItemInfoAggregation left, ListStoreItemInfoAggregation right)
		{
			return !(left == right);
		}
		#endregion

        #region IEquatable
		public override bool Equals(object obj)
		{
			return Equals(obj as ListStoreItemInfoAggregation);
		}

		public bool Equals(ListStoreItemInfoAggregation other)
		{
			// Following strategy from the Microsoft example (See https://msdn.microsoft.com/en-us/library/bsc2ak47(v=vs.110).aspx)

			// Check for null values and compare run-time types.
			if (other is null)
            {
                return false;
            }

			// Test for reference equality since object comparison might be expensive
			if (object.ReferenceEquals(this, other))
            {
                return true;
            }
		    
			if (GetType() != other.GetType())
            {
                return false;
            }
		    
			// transmitterStateByUuid is not compared, so two groups built from different member
			// states can still be equal if their combined flags match.
			return (IsSeamlessMouseSupported == other.IsSeamlessMouseSupported
				&& MappingMismatch == other.MappingMismatch
				&& base.Equals(other));
		}

		public override int GetHashCode()
		{
			var hashValue = base.GetHashCode();
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + IsSeamlessMouseSupported.GetHashCode());
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + MappingMismatch.GetHashCode());
    		return hashValue;
		}
		#endregion

		public bool Update(string name, KeyCombination keyCombination)
		{
			var isAnyComponentUpdated = false;

			if (Name != name)
			{
				Name = name;
				isAnyComponentUpdated = true;
			}

			// Passing null when the value is already None still counts as a change, because null
			// != None, even though None is stored again.
			if (KeyCombination != keyCombination)
			{
				KeyCombination = keyCombination ?? KeyCombination.None;
				isAnyComponentUpdated = true;
			}

			return isAnyComponentUpdated;
		}

		/// <summary>
		/// Records this transmitter's state, then recomputes the group: connectable or wakable if
		/// any member is, encrypted only if every member is. Returns true only when a combined flag
		/// actually changed.
		/// </summary>
		public bool Update(ListStoreItemInfoTransmitter transmitterInfo)
		{
			var isAnyComponentUpdated = false;

			transmitterStateByUuid[transmitterInfo.Uuid] = new TransmitterState(transmitterInfo.IsConnectable, transmitterInfo.AreAllStreamsEncrypted, transmitterInfo.CanBeWakenUp);

			var isAnyTransmitterConnectable = false;
			var areAllStreamEncrypted = true;
			var isAnyTransmitterWakableUp = false;

			foreach (var transmitter in transmitterStateByUuid.Values)
			{
				if (transmitter.IsConnectable)
					isAnyTransmitterConnectable = true;

				if (transmitter.CanBeWakenUp)
					isAnyTransmitterWakableUp = true;

				if (!transmitter.AreAllStreamsEncrypted)
					areAllStreamEncrypted = false;
			}

			if (IsConnectable != isAnyTransmitterConnectable)
			{
				IsConnectable = isAnyTransmitterConnectable;
				isAnyComponentUpdated = true;
			}

			if (AreAllStreamsEncrypted != areAllStreamEncrypted)
			{
				AreAllStreamsEncrypted = areAllStreamEncrypted;
				isAnyComponentUpdated = true;
			}

			if (CanBeWakenUp != isAnyTransmitterWakableUp)
			{
				CanBeWakenUp = isAnyTransmitterWakableUp;
				isAnyComponentUpdated = true;
			}

			return isAnyComponentUpdated;
		}

		/// <summary>
		/// Call this after the per-transmitter updates, since those can set IsConnectable back to
		/// false. This method only ever raises the flag, never lowers it.
		/// </summary>
		public bool Update(bool dynamicNotAffected)
		{
			var isAnyComponentUpdated = false;
		
			// If the dynamic target isn't affected and there isn't already a connectable target, this aggregated monitor is actually always connectable. The reason is,
			// that the last seen monitor is used by default in this case. Therefore it's ignored from the previous calculation in the IsConnectable flag.
			if (!IsConnectable && dynamicNotAffected)
			{
				IsConnectable = true;
				isAnyComponentUpdated = true;
			}
		
			return isAnyComponentUpdated;
		}

		/// <summary>
		/// Returns the flags to the same starting point the Update loop assumes: nothing
		/// connectable, everything encrypted. CanBeWakenUp is set to true here, while an Update
		/// with no wakable member sets it to false.
		/// </summary>
		public void ResetTransmittersInfo()
		{
			transmitterStateByUuid.Clear();
			IsConnectable = false;
			AreAllStreamsEncrypted = true;
			CanBeWakenUp = true;
		}

		#region Deep-Cloning
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new deep copy of this object.</returns>
		public override object DeepClone()
		{
			return DeepClone(new ListStoreItemInfoAggregation());
		}

        protected ListStoreItemInfoAggregation DeepClone(ListStoreItemInfoAggregation obj)
        {
            // Do not use Equality here as this is the emphasis
            if (obj == null)
            {
                return null;
            }

            // The base copy fills the shared fields first. Then the fields of this class are
            // added. The member state dictionary is not copied, so a clone starts with no
            // transmitters recorded.
            obj = base.DeepClone(obj) as ListStoreItemInfoAggregation;

            obj.IsSeamlessMouseSupported = IsSeamlessMouseSupported;
            obj.MappingMismatch = MappingMismatch;
            return obj;
        }
		#endregion
    }
}
