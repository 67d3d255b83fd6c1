/*
 * Represents a group entry in the list store whose connectability, encryption and wake-up flags
 * are derived from the transmitters fed to it. Each transmitter Update records that transmitter's
 * latest state by UUID, recomputes the three flags over every recorded transmitter, and reports
 * whether any flag changed. The network Update can then override the connectable state.
 * ResetTransmittersInfo empties the record and restores the starting flag values before a fresh
 * round of transmitter updates.
 */
using System;
using System.Collections.Generic;

using Solnerel.Types;

using KVMClient;

namespace Solnerel.Rx
{
	internal class ListStoreItemInfoAggregation : ListStoreItemInfo, IEquatable<ListStoreItemInfoAggregation>
	{
		/// <summary>
		/// Latest state of each member transmitter, keyed by its UUID. A repeated UUID overwrites
		/// its earlier entry, so each transmitter counts once in the aggregate.
		/// </summary>
		private Dictionary<string, TransmitterState> transmitterStateByUuid = new Dictionary<string, TransmitterState>( 4 );
		
		public ListStoreItemInfoAggregation( string uuid, string name, KeyCombination keyCombination )
			: base( uuid, keyCombination )
		{
			Name = name;
		}

		/// <summary>
		/// Immutable snapshot of the three transmitter values the aggregate needs.
		/// </summary>
		private class TransmitterState
		{
			public TransmitterState( ConnectableState connectableState, bool areAllStreamsEncrypted, bool canBeWakenUp )
			{
				ConnectableState = connectableState;
				AreAllStreamsEncrypted = areAllStreamsEncrypted;
				CanBeWakenUp = canBeWakenUp;
			}

			public ConnectableState ConnectableState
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
		/// Used by DeepClone to get a blank target for the base-class copy.
		/// </summary>
		private ListStoreItemInfoAggregation()
			: base( string.Empty, KeyCombination.None )
		{
		}

		public override bool IsAggregation
		{
			get
			{
				return true;
			}
		}
		
		#region IEquatable implementation

		public static bool operator ==( ListStoreItemInfoAggregation left, ListStoreItemInfoAggregation right )
		{
			if( ReferenceEquals( left, right ) )
			{
				return true;
			}

			if( ReferenceEquals( left, null ) || ReferenceEquals( right, null ) )
			{
				return false;
			}

			return left.Equals( right );
		}

		public static bool operator !=( ListStoreItemInfoAggregation left, ListStoreItemInfoAggregation right )
		{
			return !(left == right);
		}

		public override bool Equals( object obj )
		{
			return Equals( obj as ListStoreItemInfoAggregation );
		}

		/// <summary>
		/// Equality adds only an exact runtime-type check to the base comparison. The
		/// per-transmitter map is not compared, which matches GetHashCode below returning the base
		/// hash.
		/// </summary>
		public bool Equals( ListStoreItemInfoAggregation other )
		{
			if( ReferenceEquals( other, null ) )
			{
				return false;
			}

			if( ReferenceEquals( this, other ) )
			{
				return true;
			}

			if( GetType() != other.GetType() )
			{
				return false;
			}
			
			return
				base.Equals( other );
		}

		public override int GetHashCode()
		{
			return
				base.GetHashCode();
		}

		#endregion

		/// <summary>
		/// Returns true only when the name actually changed.
		/// </summary>
		public bool Update( string name )
		{
			if(Name != name)
			{
				Name = name;
				return true;
			}

			return false;
		}

		public bool Update( ListStoreItemInfoTransmitter transmitterInfo )
		{
			var hasInfoBeenUpdated = false;

			transmitterStateByUuid[transmitterInfo.Uuid] =
				new TransmitterState(
						transmitterInfo.ConnectableState,
						transmitterInfo.AreAllStreamsEncrypted,
						transmitterInfo.CanBeWakenUp );

			// These start at the values that hold when no transmitter says otherwise:
			// NotConnectable until some transmitter is connectable, encrypted until one is not,
			// not wakeable until one is. Example: A (connectable, encrypted, not wakeable) and B
			// (not connectable, unencrypted, wakeable) give None, false and true.
			var connectableState = ConnectableState.NotConnectable;
			var areAllStreamsEncrypted = true;
			var canBeWakenUp = false;
			
			foreach( var transmitterState in transmitterStateByUuid.Values )
			{
				if( transmitterState.ConnectableState.IsConnectable() )
				{
					connectableState = ConnectableState.None;
				}

				if( transmitterState.CanBeWakenUp)
				{
					canBeWakenUp = true;
				}

				if( ! transmitterState.AreAllStreamsEncrypted )
				{
					areAllStreamsEncrypted = false;
				}
			}

			if( ConnectableState != connectableState )
			{
				ConnectableState = connectableState;
				hasInfoBeenUpdated = true;
			}

			if( AreAllStreamsEncrypted != areAllStreamsEncrypted )
			{
				AreAllStreamsEncrypted = areAllStreamsEncrypted;
				hasInfoBeenUpdated = true;
			}

			if( CanBeWakenUp != canBeWakenUp )
			{
				CanBeWakenUp = canBeWakenUp;
				hasInfoBeenUpdated = true;
			}
			
			return hasInfoBeenUpdated;
		}

		/// <summary>
		/// Network presence overrides the transmitter-derived state. Without a network the group
		/// becomes NotConnectable. With one, a non-connectable group becomes None only when
		/// dynamicNotAffected is true, and a connectable state is left as is. Returns whether the
		/// state changed.
		/// </summary>
		public bool Update( bool dynamicNotAffected, bool isNetworkPresent )
		{
			var oldConnectableState = ConnectableState;

			if( isNetworkPresent )
			{
				if( ! ConnectableState.IsConnectable() && dynamicNotAffected )
				{
					ConnectableState = ConnectableState.None;
				}
			}
			else
			{
				ConnectableState = ConnectableState.NotConnectable;
			}

			return oldConnectableState != ConnectableState;
		}

		/// <summary>
		/// Missing with both flags true is the starting point. The next transmitter Update
		/// recomputes all three flags from the then single-entry map.
		/// </summary>
		public void ResetTransmittersInfo()
		{
			transmitterStateByUuid.Clear();
			ConnectableState = ConnectableState.Missing;
			AreAllStreamsEncrypted = true;
			CanBeWakenUp = true;
		}

		public override object DeepClone()
		{
			return DeepClone( new ListStoreItemInfoAggregation() );
		}

		/// <summary>
		/// Only state held by the base class is copied; the clone's per-transmitter map starts
		/// empty.
		/// </summary>
		protected override object DeepClone(object obj)
		{
			if( obj == null )
			{
				return null;
			}
			
			base.DeepClone(obj);

			return obj;
		}
	}
}
