/*
 * Holds the last known state of one transmitter for a list entry and reports whether a refresh
 * changed it. An instance is built from a KnownUnit or a TxUnitSnapshot, and later snapshots are
 * passed to Update. Update compares each field with the snapshot and overwrites it only when it
 * differs, and its boolean result tells the caller whether any tracked component changed. Equality
 * and hashing cover the whole state, with the sets compared by content, so a DeepClone equals its
 * source. The IsConnectable, AreAllStreamsEncrypted and CanBeWakenUp flags set here are what
 * ListStoreItemInfoAggregation.Update combines across its transmitters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Solnerel.Types;

using KVMClient;

using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
	internal class ListStoreItemInfoTransmitter : ListStoreItemInfo, IEquatable<ListStoreItemInfoTransmitter>
	{
		/// <summary>
		/// Copies the known unit's address set, then merges in the single PhysicalAddress if it is
		/// non-blank and not already there, creating the set if the copy was null. For example,
		/// {"A"} with "B" gives {"A","B"}, a null set with "B" gives {"B"}, and a blank address
		/// leaves the set as it was, possibly null.
		/// </summary>
		public ListStoreItemInfoTransmitter(KnownUnit knownUnit)
		    : base(knownUnit.Uuid)
		{
			Name = knownUnit.LastKnownFriendlyName;
			Uri = knownUnit.LastKnownUri;
			DeviceType = knownUnit.DetailedDeviceType;
    		PhysicalAddresses = knownUnit.PhysicalAddresses?.DeepClone();
    		var physicalAddress = knownUnit.PhysicalAddress;
    		if (!string.IsNullOrWhiteSpace(physicalAddress) && !(PhysicalAddresses?.Contains(physicalAddress) ?? false))
    		{
				(PhysicalAddresses ?? (PhysicalAddresses = new HashSet<string>())).Add(physicalAddress);
    		}
		}

		/// <summary>
		/// Works like the KnownUnit constructor, but also takes presence and the key combination
		/// from the snapshot. A null keyCombination is stored as KeyCombination.None, so
		/// KeyCombination is never null after construction.
		/// </summary>
		public ListStoreItemInfoTransmitter(TxUnitSnapshot transmitterSnapshot, KeyCombination keyCombination)
		    : base(transmitterSnapshot.Uuid)
		{
			Name = transmitterSnapshot.LastKnownFriendlyName;
			IsPresent = transmitterSnapshot.IsPresent;
			Uri = transmitterSnapshot.Uri;
			DeviceType = transmitterSnapshot.DetailedDeviceType;
			KeyCombination = keyCombination ?? KeyCombination.None;
    		PhysicalAddresses = transmitterSnapshot.PhysicalAddresses?.DeepClone();
			if (!string.IsNullOrWhiteSpace(transmitterSnapshot.PhysicalAddress) && !(PhysicalAddresses?.Contains(transmitterSnapshot.PhysicalAddress) ?? false))
    		{
				(PhysicalAddresses ?? (PhysicalAddresses = new HashSet<string>())).Add(transmitterSnapshot.PhysicalAddress);
    		}
		}

		/// <summary>
		/// Used only by DeepClone with an empty uuid; every field is then overwritten from the
		/// source instance.
		/// </summary>
		private ListStoreItemInfoTransmitter()
		    : base(string.Empty)
        {
		}

		public DetailedDeviceType DeviceType
		{
			get;
			private set;
		}

		public bool IsPresent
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

		public Uri Uri
		{
			get;
			private set;
		}

		/// <summary>
		/// Unlike most properties here, this one and ConnectedGuestReceiverUuids have public
		/// setters, so code outside Update can change them.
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

		/// <summary>
		/// Only written by Update for appliance transmitters whose audio is not disabled; for every
		/// other device it keeps its last value.
		/// </summary>
		public bool HasOutputConnected
		{
			get;
			private set;
		} = false;
		
		public HashSet<string> PhysicalAddresses
		{
			get;
			private set;
		}

		#region Operators
		public static bool operator ==(ListStoreItemInfoTransmitter left, ListStoreItemInfoTransmitter right)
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

		public static bool operator !=(ListStoreItemInfoTransmitter left, ListStoreItemInfoTransmitter right)
		{
			return !(left == right);
		}
		#endregion

        #region IEquatable
		public override bool Equals(object obj)
		{
			return Equals(obj as ListStoreItemInfoTransmitter);
		}

		/// <summary>
		/// A null set equals only another null set, not an empty one. Non-null sets are compared
		/// with SetEquals, so the order of their elements does not matter.
		/// </summary>
		public bool Equals(ListStoreItemInfoTransmitter other)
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
		    
			var areEqual = (base.Equals(other) && IsPresent == other.IsPresent && Responsiveness == other.Responsiveness && IsAReceiverConnected == other.IsAReceiverConnected
			        && GuestConstraint == other.GuestConstraint && ConnectedUsername == other.ConnectedUsername && Uri == other.Uri && DeviceType == other.DeviceType
					&& ConnectedReceiverUuid == other.ConnectedReceiverUuid && HasOutputConnected == other.HasOutputConnected);

			// Perform elementwise equality check of containers.
			if (areEqual)
			{
                if (ConnectedGuestReceiverUuids == null != (other.ConnectedGuestReceiverUuids == null))
                {
                    areEqual = false;
                }
	            else if (ConnectedGuestReceiverUuids != null && other.ConnectedGuestReceiverUuids != null)
	            {
		            areEqual = ConnectedGuestReceiverUuids.SetEquals(other.ConnectedGuestReceiverUuids);
	            }
			}
			
			if (areEqual)
			{
                if (PhysicalAddresses == null != (other.PhysicalAddresses == null))
                {
                    areEqual = false;
                }
	            else if (PhysicalAddresses != null && other.PhysicalAddresses != null)
	            {
		            areEqual = PhysicalAddresses.SetEquals(other.PhysicalAddresses);
	            }
			}

			return areEqual;
		}

		public override int GetHashCode()
		{
			// Each step rotates the running value left by two bits and adds the next field's hash.
			// For example, with a running value of 1 and IsPresent true (hash 1), (1<<2)|(1>>30)
			// gives 4, and adding 1 gives 5.
			var hashValue = base.GetHashCode();
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + IsPresent.GetHashCode());
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + Responsiveness.GetHashCode());
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + IsAReceiverConnected.GetHashCode());
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + GuestConstraint.GetHashCode());
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + (ConnectedUsername?.GetHashCode() ?? 0));
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + (Uri?.GetHashCode() ?? 0));

			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + DeviceType.GetHashCode());
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + (ConnectedReceiverUuid?.GetHashCode() ?? 0));
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + HasOutputConnected.GetHashCode());
			// The guest set's element hashes are summed, so its enumeration order does not
			// change the hash.
			if (ConnectedGuestReceiverUuids != null)
			{
				var guestHash = 0;
				foreach (var connectedGuestReceiverUuid in ConnectedGuestReceiverUuids)
				{
					guestHash += (connectedGuestReceiverUuid != null ? connectedGuestReceiverUuid.GetHashCode() : 0);
				}
				hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + guestHash);
			}
    		if (PhysicalAddresses != null)
    		{
    			foreach (var physicalAddress in PhysicalAddresses)
    			{
    				hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + (physicalAddress != null ? physicalAddress.GetHashCode() : 0));
    			}
    		}
    		
    		return hashValue;
		}
		#endregion

		/// <summary>
		/// The order of steps matters: IsPresent is stored before CanBeWakenUp and isConnectable
		/// are derived from it, so both use the new presence. Fields that the snapshot does not
		/// carry are left untouched.
		/// </summary>
		public bool Update(TxUnitSnapshot transmitterSnapshot, bool isWhiteListMismatched, KeyCombination keyCombination, string receiverFirmwareVersion)
		{
			var isAnyComponentUpdated = false;
			
			if (DeviceType != transmitterSnapshot.DetailedDeviceType)
			{
				DeviceType = transmitterSnapshot.DetailedDeviceType;
				isAnyComponentUpdated = true;
			}

			if (Responsiveness != transmitterSnapshot.Responsiveness)
			{
				Responsiveness = transmitterSnapshot.Responsiveness;
				isAnyComponentUpdated = true;
			}

			if (IsPresent != transmitterSnapshot.IsPresent)
			{
				IsPresent = transmitterSnapshot.IsPresent;
				isAnyComponentUpdated = true;
			}

			if (CanBeWakenUp != !IsPresent)
			{
				CanBeWakenUp = !IsPresent;
				isAnyComponentUpdated = true;
			}

			// A transmitter is connectable only when it is present, not whitelist-mismatched,
			// responsive, and reports a firmware revision equal to receiverFirmwareVersion. A
			// missing Context yields a null revision, which matches only a null
			// receiverFirmwareVersion.
			var isConnectable = (IsPresent && !isWhiteListMismatched && transmitterSnapshot.Responsiveness == UnitResponsiveness.Responsive && transmitterSnapshot.Context?.CommonInformation?.FirmwareRevision == receiverFirmwareVersion);
			if (IsConnectable != isConnectable)
			{
				IsConnectable = isConnectable;
				isAnyComponentUpdated = true;
			}

			if (Uri != transmitterSnapshot.Uri)
			{
				Uri = transmitterSnapshot.Uri;
				isAnyComponentUpdated = true;
			}

            // The set is replaced by a copy when exactly one side is null or the contents differ.
            // Copying means later changes to the snapshot's set do not leak into this object.
            if (PhysicalAddresses == null != (transmitterSnapshot.PhysicalAddresses == null) || (transmitterSnapshot.PhysicalAddresses != null && PhysicalAddresses != null && !PhysicalAddresses.SetEquals(transmitterSnapshot.PhysicalAddresses)))
            {
			    PhysicalAddresses = transmitterSnapshot.PhysicalAddresses?.DeepClone();
            }
		    
			// The name falls back in this order: the friendly name from the context settings, then
			// the last known friendly name, then the uuid. An empty string counts as missing.
			var name = !string.IsNullOrEmpty(transmitterSnapshot?.Context?.CommonSettings?.FriendlyName)
				? transmitterSnapshot.Context.CommonSettings.FriendlyName : (!string.IsNullOrEmpty(transmitterSnapshot.LastKnownFriendlyName) ? transmitterSnapshot.LastKnownFriendlyName : transmitterSnapshot.Uuid);
			if (Name != name)
			{
				Name = name;
				isAnyComponentUpdated = true;
			}
			
			if (KeyCombination != keyCombination)
			{
				KeyCombination = keyCombination ?? KeyCombination.None;
				isAnyComponentUpdated = true;
			}
			
			// If the unit isn't present we remove connected users and a receiver
			if (!IsPresent || isWhiteListMismatched)
            {
				// Clearing these flags on absence or whitelist mismatch keeps a stale receiver or
				// user from showing for an unreachable unit.
				if (IsAReceiverConnected)
                {
					IsAReceiverConnected = false;
					isAnyComponentUpdated = true;
				}
				
				if (!string.IsNullOrWhiteSpace(ConnectedUsername))
				{
					ConnectedUsername = null;
					isAnyComponentUpdated = true;
				}
			}
			else
            {
				// Process transmitter settings
				var txSettings = transmitterSnapshot.Context?.TxSettings;
				// Without TxSettings, the encryption flag and guest constraint keep their previous
				// values.
				if (txSettings != null)
				{
					if (AreAllStreamsEncrypted != txSettings.IsStreamEncrypted)
					{
						AreAllStreamsEncrypted = txSettings.IsStreamEncrypted;
						isAnyComponentUpdated = true;
					}
					
					if (GuestConstraint != txSettings.GuestConstraint)
					{
						GuestConstraint = txSettings.GuestConstraint;
						isAnyComponentUpdated = true;
					}
				}

				// Process transmitter information
				var context = transmitterSnapshot.Context;
				if (context != null)
				{
					// But we filter the special case of an appliance transmitter without audio ... this is a speacial requirement
					if (DeviceType.IsAppliance() && context.CommonSettings?.DisableAudio == false)
					{
						var commonInformation = context.CommonInformation;
						if (commonInformation != null)
						{
							// Takes the first output whose AVSupport is Av. If there is no such
							// output, it counts as not connected.
							var hasOutputConnected = commonInformation.OutputsInformation.FirstOrDefault(o => o.AVSupport == AVCombination.Av)?.IsConnected ?? false;
							if (HasOutputConnected != hasOutputConnected)
							{
								HasOutputConnected = hasOutputConnected;
								isAnyComponentUpdated = true;
							}
						}
					}

					var txInformation = context.TxInformation;
					if (txInformation != null)
					{
						// A receiver counts as connected when the main receiver uuid is non-blank
						// or at least one guest receiver uuid is listed.
						var isAReceiverConnected = !string.IsNullOrWhiteSpace(txInformation.ConnectedReceiverUuid) || (txInformation.ConnectedGuestReceiverUuids?.Count ?? 0) > 0;
						if (IsAReceiverConnected != isAReceiverConnected)
						{
							IsAReceiverConnected = isAReceiverConnected;
							isAnyComponentUpdated = true;
						}

						// A blank uuid is stored as an empty string, so equality compares ""
						// rather than null or whitespace variants.
						if (string.IsNullOrWhiteSpace(txInformation.ConnectedReceiverUuid))
						{
							ConnectedReceiverUuid = string.Empty;
						}
						else
						{
							ConnectedReceiverUuid = txInformation.ConnectedReceiverUuid;
						}
						
	                    // The guest set is replaced by a copy only when it has actually changed,
	                    // using the same null and SetEquals rules as Equals.
	                    if (ConnectedGuestReceiverUuids == null != (txInformation.ConnectedGuestReceiverUuids == null) || (txInformation.ConnectedGuestReceiverUuids != null && ConnectedGuestReceiverUuids != null && !ConnectedGuestReceiverUuids.SetEquals(txInformation.ConnectedGuestReceiverUuids)))
	                    {
		                    ConnectedGuestReceiverUuids = txInformation.ConnectedGuestReceiverUuids?.DeepClone();
		                    isAnyComponentUpdated = true;
	                    }

	                    // The connected username wil not be set id there isn't any connected receiver
						string connectedUsername = null;
						// This reads IsAReceiverConnected just updated above. When a receiver is
						// connected but the snapshot gives no username, the localized
						// "ConnectedUser" string is shown; otherwise the name stays null.
						if (IsAReceiverConnected)
						{
							if (!string.IsNullOrWhiteSpace(txInformation.ConnectedUsername))
							{
								connectedUsername = txInformation.ConnectedUsername;
							}
							else
							{
								connectedUsername = StringHelper.LoadString("ConnectedUser");
							}
						}

						if (ConnectedUsername != connectedUsername)
						{
							ConnectedUsername = connectedUsername;
							isAnyComponentUpdated = true;
						}
					}
				}
			}
			
			return isAnyComponentUpdated;
		}
		
		#region Deep-Cloning
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new deep copy of this object.</returns>
		public override object DeepClone()
		{
			return DeepClone(new ListStoreItemInfoTransmitter());
		}

        protected ListStoreItemInfoTransmitter DeepClone(ListStoreItemInfoTransmitter obj)
        {
            // Do not use Equality here as this is the emphasis
            if (obj == null)
            {
                return null;
            }

            // The base part is copied into obj first, and this class's fields are copied after it.
            obj = base.DeepClone(obj) as ListStoreItemInfoTransmitter;

            obj.DeviceType = DeviceType;
            obj.IsPresent = IsPresent;
            obj.Responsiveness = Responsiveness;
            obj.IsAReceiverConnected = IsAReceiverConnected;
            obj.GuestConstraint = GuestConstraint;
            obj.ConnectedUsername = ConnectedUsername;
            // The Uri is rebuilt from AbsoluteUri, so the clone does not share the source's Uri
            // instance.
            obj.Uri = Uri == null ? null : new Uri(Uri.AbsoluteUri);
            obj.ConnectedReceiverUuid = ConnectedReceiverUuid;
            obj.PhysicalAddresses = PhysicalAddresses?.DeepClone();
            obj.ConnectedGuestReceiverUuids = ConnectedGuestReceiverUuids?.DeepClone();
            obj.HasOutputConnected = HasOutputConnected;
            return obj;

        }
		#endregion
	}
}
