/*
 * Holds the list-store view of a single transmitter, built from a SecureUnitSnapshot and kept
 * current by Update. Update copies each snapshot value that differs and reports whether anything
 * changed, so callers can skip a refresh. The ItemUpdateType flags passed in decide which parts of
 * the snapshot are read. A missing or off-network transmitter has its receiver connection and user
 * name cleared instead of read. Equality compares the two string sets as unordered sets, and
 * DeepClone copies every field into a private blank instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Solnerel.Device;
using Solnerel.Types;

using KVMClient;

using Utilities.Device;
using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
	internal class ListStoreItemInfoTransmitter : ListStoreItemInfo, IEquatable<ListStoreItemInfoTransmitter>
	{
		public ListStoreItemInfoTransmitter( SecureUnitSnapshot transmitterSnapshot, KeyCombination keyCombination )
			: base( transmitterSnapshot.Uuid, keyCombination )
		{
			Name = transmitterSnapshot.LastKnownFriendlyName;
			Uri = transmitterSnapshot.Uri;
			DeviceType = transmitterSnapshot.DetailedDeviceType;
			// The snapshot's address set goes through DeepClone. The single PhysicalAddress is
			// then merged in when it is non-blank and not already present, creating the set if
			// there was none. For example, a null set plus a non-blank address yields a
			// one-element set.
			PhysicalAddresses = transmitterSnapshot.PhysicalAddresses?.DeepClone();

			if( ! string.IsNullOrWhiteSpace( transmitterSnapshot.PhysicalAddress ) )
			{
				if( ! (PhysicalAddresses?.Contains( transmitterSnapshot.PhysicalAddress ) ?? false) )
				{
					if( PhysicalAddresses == null )
					{
						PhysicalAddresses = new HashSet<string>();
					}
					
					PhysicalAddresses.Add( transmitterSnapshot.PhysicalAddress );
				}
			}
		}

		/// <summary>
		/// DeepClone uses this to obtain a blank target.
		/// </summary>
		private ListStoreItemInfoTransmitter()
			: base( string.Empty, KeyCombination.None )
		{
		}

		public override bool IsAggregation
		{
			get
			{
				return false;
			}
		}

		public DetailedDeviceType DeviceType
		{
			get;
			private set;
		}

		public UnitResponsiveness Responsiveness
		{
			get;
			private set;
		}

		public bool IsAReceiverConnected
		{
			get;
			private set;
		}

		/// <summary>
		/// Update sets this to the snapshot's receiver UUID, or to an empty string when that UUID
		/// is blank.
		/// </summary>
		public string ConnectedReceiverUuid
		{
			get;
			set;
		}

		public HashSet<string> ConnectedGuestReceiverUuids
		{
			get;
			set;
		}

		public GuestConnectionConstraint GuestConstraint
		{
			get;
			private set;
		}

		public string ConnectedUsername
		{
			get;
			private set;
		}

		public UnitUri Uri
		{
			get;
			private set;
		}

		public HashSet<string> PhysicalAddresses
		{
			get;
			private set;
		}

		public bool HasOutputConnected
		{
			get;
			private set;
		}
		
		#region IEquatable implementation

		public static bool operator ==( ListStoreItemInfoTransmitter left, ListStoreItemInfoTransmitter right )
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

		public static bool operator !=( ListStoreItemInfoTransmitter left, ListStoreItemInfoTransmitter right )
		{
			return !(left == right);
		}

		public override bool Equals( object obj )
		{
			return Equals( obj as ListStoreItemInfoTransmitter );
		}

		/// <summary>
		/// Checks run in order: null, then same reference, then exact runtime type, so an instance
		/// of a subclass never equals one of this class.
		/// </summary>
		public bool Equals( ListStoreItemInfoTransmitter other )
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

			var isSameTransmitter =
				   base.Equals( other )
				&& Responsiveness == other.Responsiveness
				&& IsAReceiverConnected == other.IsAReceiverConnected
				&& GuestConstraint == other.GuestConstraint
				&& ConnectedUsername == other.ConnectedUsername
				&& Uri == other.Uri
				&& DeviceType == other.DeviceType
				&& ConnectedReceiverUuid == other.ConnectedReceiverUuid
				&& HasOutputConnected == other.HasOutputConnected;

			if( isSameTransmitter )
			{
				// special comparison for null sequences

				if( (ConnectedGuestReceiverUuids == null) != (other.ConnectedGuestReceiverUuids == null) )
				{
					isSameTransmitter = false;
				}
				else if( ConnectedGuestReceiverUuids != null && other.ConnectedGuestReceiverUuids != null )
				{
					// When both sets exist they are compared as sets, so enumeration order does
					// not matter. When both are null they count as equal.
					isSameTransmitter = ConnectedGuestReceiverUuids.SetEquals( other.ConnectedGuestReceiverUuids );
				}
			}
			
			if( isSameTransmitter )
			{
				// special comparison for null sequences

				if( (PhysicalAddresses == null) != (other.PhysicalAddresses == null) )
				{
					isSameTransmitter = false;
				}
				else if( PhysicalAddresses != null && other.PhysicalAddresses != null )
				{
					isSameTransmitter = PhysicalAddresses.SetEquals( other.PhysicalAddresses );
				}
			}
			
			return isSameTransmitter;
		}

		/// <summary>
		/// Each step shifts the running hash left by 2, ORs in the hash shifted right by 30, and
		/// adds the next field's hash. This way equal values held in different fields tend to
		/// affect the result differently.
		/// </summary>
		public override int GetHashCode()
		{
			var hash = base.GetHashCode();

			hash = hash << 2 | hash >> (32 - 2);
			hash += Responsiveness.GetHashCode();

			hash = hash << 2 | hash >> (32 - 2);
			hash += IsAReceiverConnected.GetHashCode();

			hash = hash << 2 | hash >> (32 - 2);
			hash += GuestConstraint.GetHashCode();

			hash = ((hash << 2 | hash >> (32 - 2)) + ConnectedUsername?.GetHashCode()).GetValueOrDefault();

			hash = ((hash << 2 | hash >> (32 - 2)) + Uri?.GetHashCode()).GetValueOrDefault();

			hash = (hash << 2 | hash >> (32 - 2)) + DeviceType.GetHashCode();
			hash = (hash << 2 | hash >> (32 - 2)) + (ConnectedReceiverUuid?.GetHashCode() ?? 0);

			hash = hash << 2 | hash >> (32 - 2);
			hash += HasOutputConnected.GetHashCode();

			// The guest set's element hashes are summed, so its enumeration order does not
			// change the hash.
			if( ConnectedGuestReceiverUuids != null )
			{
				var guestHash = 0;
				foreach( var guestReceiverUuid in ConnectedGuestReceiverUuids )
				{
					guestHash += (guestReceiverUuid != null ? guestReceiverUuid.GetHashCode() : 0);
				}
				hash = (hash << 2 | hash >> (32 - 2)) + guestHash;
			}

			if( PhysicalAddresses != null )
			{
				foreach( var physicalAddress in PhysicalAddresses )
				{
					hash = (hash << 2 | hash >> (32 - 2)) + (physicalAddress != null ? physicalAddress.GetHashCode() : 0);
				}
			}

			return hash;
		}

		#endregion

		/// <summary>
		/// Each block compares one value with the snapshot and assigns it only when it differs,
		/// setting hasInfoBeenUpdated, so the result is true when at least one tracked value
		/// changed. connectableState comes from the caller rather than the snapshot. The
		/// ItemUpdateType flags gate which snapshot sections are read.
		/// </summary>
		public bool Update( SecureUnitSnapshot transmitterSnapshot, ItemUpdateType snapshotUpdateType, ConnectableState connectableState, OperationalMode operationalMode )
		{
			var hasInfoBeenUpdated = false;

			if( DeviceType != transmitterSnapshot.DetailedDeviceType )
			{
				DeviceType = transmitterSnapshot.DetailedDeviceType;
				hasInfoBeenUpdated = true;
			}
			
			if( Responsiveness != transmitterSnapshot.Responsiveness )
			{
				Responsiveness = transmitterSnapshot.Responsiveness;
				hasInfoBeenUpdated = true;
			}

			if( ConnectableState != connectableState )
			{
				ConnectableState = connectableState;
				hasInfoBeenUpdated = true;
			}

			// A transmitter that is not present is treated as one that can be woken, so
			// CanBeWakenUp follows the inverse of presence on every call.
			var isMissing = !connectableState.IsPresent();
			
			if( CanBeWakenUp != isMissing )
			{
				CanBeWakenUp = isMissing;
				hasInfoBeenUpdated = true;
			}

			if( Uri != transmitterSnapshot.Uri )
			{
				Uri = transmitterSnapshot.Uri;
				hasInfoBeenUpdated = true;
			}

			// The set is replaced only when the snapshot carries one and the current set is null
			// or differs as a set. A null set in the snapshot leaves the current one in place.
			if( (PhysicalAddresses == null && transmitterSnapshot.PhysicalAddresses != null)
			    || (transmitterSnapshot.PhysicalAddresses != null
			        && PhysicalAddresses != null
			        && ! PhysicalAddresses.SetEquals( transmitterSnapshot.PhysicalAddresses )) )
			{
				PhysicalAddresses = transmitterSnapshot.PhysicalAddresses?.DeepClone();
				hasInfoBeenUpdated = true;
			}

			if( snapshotUpdateType.HasFlag( ItemUpdateType.CommonSettings ) )
			{
				// Name fallback runs configured friendly name, then last known name, then UUID.
				// For example, an empty configured name and an empty last known name make the UUID
				// the displayed name.
				var friendlyName =
					! string.IsNullOrEmpty( transmitterSnapshot?.Context?.CommonSettings?.FriendlyName )
					? transmitterSnapshot.Context.CommonSettings.FriendlyName
					: (
						! string.IsNullOrEmpty( transmitterSnapshot.LastKnownFriendlyName )
						? transmitterSnapshot.LastKnownFriendlyName
						: transmitterSnapshot.Uuid
					);
					
				if( Name != friendlyName )
				{
					Name = friendlyName;
					hasInfoBeenUpdated = true;
				}
			}

			// An absent or off-network transmitter has its connection flag and user name cleared,
			// and its transmitter settings and information are not read.
			if( isMissing || connectableState.HasFlag( ConnectableState.MissingFromNetwork ) )
			{
				if( IsAReceiverConnected )
				{
					IsAReceiverConnected = false;
					hasInfoBeenUpdated = true;
				}
					
				if( ! string.IsNullOrWhiteSpace( ConnectedUsername ) )
				{
					ConnectedUsername = null;
					hasInfoBeenUpdated = true;
				}
			}
			else
			{
				var txSettings = transmitterSnapshot.Context?.TxSettings;
				
				if( snapshotUpdateType.HasFlag( ItemUpdateType.TransmitterSettings ) && txSettings != null )
				{
					var streamEncrypted = txSettings.IsStreamEncrypted;
					
					// In over-the-internet mode the encryption flag comes from the forced WAN
					// settings instead of the transmitter's own setting.
					if( operationalMode.IsOverInternetMode() )
					{
						streamEncrypted = TxSettingsForcedForWanConnection.Settings.StreamEncrypted;
					}
					
					if( AreAllStreamsEncrypted != streamEncrypted )
					{
						AreAllStreamsEncrypted = streamEncrypted;
						hasInfoBeenUpdated = true;
					}
						
					if( GuestConstraint != txSettings.GuestConstraint )
					{
						GuestConstraint = txSettings.GuestConstraint;
						hasInfoBeenUpdated = true;
					}
				}
				
				var context = transmitterSnapshot.Context;
				
				if( context != null )
				{
					if( snapshotUpdateType.HasFlag( ItemUpdateType.CommonInformation ) || snapshotUpdateType.HasFlag( ItemUpdateType.CommonSettings ) )
					{
						// The audio output is only checked on appliances with audio enabled.
						// Without common settings the audio output is not checked.
						if( DeviceType.IsAppliance() && context.CommonSettings != null && ! context.CommonSettings.DisableAudio )
						{
							var commonInformation = context.CommonInformation;
							
							if( commonInformation is object )
							{
								// Uses the first output whose AV support is AudioMatrix. With no
								// such output, or a null IsConnected, the flag is false.
								var hasOutputConnected =
									commonInformation.OutputsInformation
										.FirstOrDefault(o => o.AVSupport == AVCombination.AudioMatrix)
										?.IsConnected
									?? false;
						
								if( HasOutputConnected != hasOutputConnected )
								{
									HasOutputConnected = hasOutputConnected;
									hasInfoBeenUpdated = true;
								}
							}
						}
					}
					
					if( snapshotUpdateType.HasFlag( ItemUpdateType.TransmitterInformation ) )
					{
						var txInformation = context.TxInformation;
						
						if( txInformation != null )
						{
							// A receiver counts as connected when the primary receiver UUID is not
							// blank or the guest receiver set is not null or empty.
							var hasInformationAReceiverConnected =
								! string.IsNullOrWhiteSpace( txInformation.ConnectedReceiverUuid )
							    || ! txInformation.ConnectedGuestReceiverUuids.IsNullOrEmpty();
							
							if( IsAReceiverConnected != hasInformationAReceiverConnected )
							{
								IsAReceiverConnected = hasInformationAReceiverConnected;
								hasInfoBeenUpdated = true;
							}

							// A blank UUID is normalized to an empty string.
							if( string.IsNullOrWhiteSpace( txInformation.ConnectedReceiverUuid ) )
							{
								ConnectedReceiverUuid = string.Empty;
							}
							else
							{
								ConnectedReceiverUuid = txInformation.ConnectedReceiverUuid;
							}

							// Replaced when exactly one side is null, or when both exist and
							// differ as sets. A change to null therefore also counts.
							if(     ConnectedGuestReceiverUuids == null != (txInformation.ConnectedGuestReceiverUuids == null)
							    || (txInformation.ConnectedGuestReceiverUuids != null
							        && ConnectedGuestReceiverUuids != null
							        && ! ConnectedGuestReceiverUuids.SetEquals( txInformation.ConnectedGuestReceiverUuids)) )
							{
								ConnectedGuestReceiverUuids = txInformation.ConnectedGuestReceiverUuids?.DeepClone();
								hasInfoBeenUpdated = true;
							}
							
							// This must run after IsAReceiverConnected is updated above. With a
							// receiver connected, the reported user name is used, or a localized
							// placeholder when that name is blank. With no receiver connected, the
							// name is null.
							string connectedUsername = null;
							
							if( IsAReceiverConnected )
							{
								if( ! string.IsNullOrWhiteSpace( txInformation.ConnectedUsername ) )
								{
									connectedUsername = txInformation.ConnectedUsername;
								}
								else
								{
									connectedUsername = StringHelper.LoadString( "ConnectedUser" );
								}
							}
								
							if( ConnectedUsername != connectedUsername )
							{
								ConnectedUsername = connectedUsername;
								hasInfoBeenUpdated = true;
							}
						}
					}
				}
			}
			
			return hasInfoBeenUpdated;
		}

		public override object DeepClone()
		{
			return DeepClone( new ListStoreItemInfoTransmitter() );
		}

		/// <summary>
		/// Copies base state and then every transmitter field onto obj. Uri and both string sets go
		/// through their own DeepClone, while strings and value types are assigned directly.
		/// </summary>
		protected override object DeepClone(object obj)
		{
			if( obj == null )
			{
				return null;
			}
			
			base.DeepClone(obj);

			var info = obj as ListStoreItemInfoTransmitter;
			if( info != null )
			{
				info.DeviceType = DeviceType;
				info.Responsiveness = Responsiveness;
				info.IsAReceiverConnected = IsAReceiverConnected;
				info.GuestConstraint = GuestConstraint;
				info.ConnectedUsername = ConnectedUsername;
				info.Uri = Uri?.DeepClone() as UnitUri;
				info.ConnectedReceiverUuid = ConnectedReceiverUuid;
				info.PhysicalAddresses = PhysicalAddresses?.DeepClone();
				info.ConnectedGuestReceiverUuids = ConnectedGuestReceiverUuids?.DeepClone();
				info.HasOutputConnected = HasOutputConnected;
			}

			return obj;
		}
	}
}
