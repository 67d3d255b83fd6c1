/*
 * Holds the guest connection state reported for a receiver: the connected master, the guest
 * constraint and the set of all connected guest UUIDs, plus the guests that joined or left since
 * an earlier state. InitializeNewlyConnectedDisconnected fills the two delta sets from a previous
 * instance. Equality and hashing cover all five values so two states can be compared.
 */
namespace Solnerel.Rx {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Solnerel.Types;
	using KVMSharedTypes;

	public class GuestInformation : IEquatable<GuestInformation> {
		public HashSet<string> NewlyConnected { get; private set; } = new HashSet<string>();
		public HashSet<string> NewlyDisconnected { get; private set; } = new HashSet<string>();
		public HashSet<string> AllConnected { get; private set; } = new HashSet<string>();

		public GuestInformation() {
		}

		public GuestInformation(GuestConnectionConstraint guestConstraint, string connectedMaster, HashSet<string> allConnectedGuests) {
			this.GuestConstraint = guestConstraint;
			this.ConnectedMaster = connectedMaster;
			// The set is stored as given, not copied.
			this.AllConnected = allConnectedGuests;
		}

		public string ConnectedMaster { get; private set; }
		public GuestConnectionConstraint GuestConstraint { get; private set; }

		public static bool operator ==(GuestInformation left, GuestInformation right) {
			if (object.ReferenceEquals(left, right)) {
				return true;
			}

			if (left is null || right is null) {
				return false;
			}

			return left.Equals(right);
		}

		public static bool operator !=(GuestInformation left, GuestInformation right) {
			return !(left == right);
		}

		public override bool Equals(object obj) => Equals(obj as GuestInformation);

		public bool Equals(GuestInformation other) {
			if (other is null) {
				return false;
			}

			if (object.ReferenceEquals(this, other)) {
				return true;
			}

			// Instances of different runtime types never compare equal, even with the same values.
			if (this.GetType() != other.GetType()) {
				return false;
			}

			// Scalars are compared first; the sets are compared with SetEquals, so the order of
			// their items does not matter.
			var isEqual = this.ConnectedMaster == other.ConnectedMaster
				&& this.GuestConstraint == other.GuestConstraint;

			if (isEqual) {
				isEqual = this.AllConnected.SetEquals(other.AllConnected);
			}

			if (isEqual) {
				isEqual = this.NewlyConnected.SetEquals(other.NewlyConnected);
			}

			if (isEqual) {
				isEqual = this.NewlyDisconnected.SetEquals(other.NewlyDisconnected);
			}

			return isEqual;
		}

		/// <summary>
		/// Item hashes are summed, so two sets that are SetEquals give the same hash whatever their
		/// enumeration order.
		/// </summary>
		public override int GetHashCode() {
			var hashCode = this.ConnectedMaster?.GetHashCode() ?? 0;
			hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
			hashCode += this.GuestConstraint.GetHashCode();

			// A null set or null item adds nothing, so a null set hashes like an empty one.
			if (this.AllConnected != null) {
				foreach (var item in this.AllConnected) {
					if (item != null) {
						hashCode += (item?.GetHashCode() ?? 0);
					}
				}
			}

			if (this.NewlyConnected != null) {
				foreach (var item in this.NewlyConnected) {
					if (item != null) {
						hashCode += (item?.GetHashCode() ?? 0);
					}
				}
			}

			if (this.NewlyDisconnected != null) {
				foreach (var item in this.NewlyDisconnected) {
					if (item != null) {
						hashCode += (item?.GetHashCode() ?? 0);
					}
				}
			}

			return hashCode;
		}

		/// <summary>
		/// Compare the old and new guest information and identify the newly connected and 
		/// the newly disconnected guests.
		/// </summary>
		/// <param name="oldGuestInformation">Old guest information</param>
		public void InitializeNewlyConnectedDisconnected(GuestInformation oldGuestInformation) {
			// Only STATIC and DYNAMIC constraints get deltas; for any other constraint both sets
			// stay as they are. A null previous state counts as no guests, so every current guest
			// becomes newly connected. Example: old {A, B} and current {B, C} give disconnected
			// {A} and connected {C}.
			if (this.GuestConstraint == GuestConnectionConstraint.STATIC || this.GuestConstraint == GuestConnectionConstraint.DYNAMIC) {
				var connectedGuest = oldGuestInformation?.AllConnected ?? new HashSet<string>();
				var allConnectedGuest = this.AllConnected ?? new HashSet<string>();
				var disconnected = connectedGuest.Except(allConnectedGuest);
				var onlyNewGuest = allConnectedGuest.Except(connectedGuest);

				// Items are added to whatever the sets already hold, so calling this twice
				// accumulates the deltas of both calls.
				foreach (var guestUuid in disconnected) {
					this.NewlyDisconnected.Add(guestUuid);
				}

				foreach (var guestUuid in onlyNewGuest) {
					this.NewlyConnected.Add(guestUuid);
				}
			}
		}
	}
}
