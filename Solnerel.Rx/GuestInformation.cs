/*
 * Records which master and which guests are connected under a guest connection constraint, plus
 * the guests that joined or left since an earlier snapshot. InitNewlyConnectedDisconnected fills
 * the two delta sets by comparing with that earlier snapshot. Equality and hashing cover the
 * master, the constraint and all three sets, with sets compared by content, so the same members in
 * a different order still compare equal.
 */
using System;
using System.Collections.Generic;

using Solnerel.Types;
using System.Linq;

namespace Solnerel.Rx
{
    internal class GuestInformation : IEquatable<GuestInformation>
	{
		public GuestInformation() {}

		public GuestInformation(GuestConnectionConstraint guestConstraint, string connectedMaster, HashSet<string> allConnectedGuests)
		{
			GuestConstraint = guestConstraint;
			ConnectedMaster = connectedMaster;
			AllConnected = allConnectedGuests;
		}

		public string ConnectedMaster { get; private set; }
		public GuestConnectionConstraint GuestConstraint { get; private set; }
		/// <summary>
		/// These two sets start empty and are filled only by InitNewlyConnectedDisconnected.
		/// </summary>
		public HashSet<string> NewlyConnected { get; private set; } = new HashSet<string>();
		public HashSet<string> NewlyDisconnected { get; private set; } = new HashSet<string>();
		public HashSet<string> AllConnected { get; private set; } = new HashSet<string>();

        public static bool operator ==(GuestInformation left, GuestInformation right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(GuestInformation left, GuestInformation right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GuestInformation);
        }

        public bool Equals(GuestInformation other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact type check stops an instance of a derived type from equaling an instance
            // of this type.
            if (GetType() != other.GetType())
            {
                return false;
            }

            bool eq = (this.ConnectedMaster == other.ConnectedMaster) && (this.GuestConstraint == other.GuestConstraint);

            if (eq)
            {
                eq = this.AllConnected.SetEquals(other.AllConnected);
            }

            if (eq)
            {
                eq = this.NewlyConnected.SetEquals(other.NewlyConnected);
            }

            if (eq)
            {
                eq = this.NewlyDisconnected.SetEquals(other.NewlyDisconnected);
            }

            return eq;
        }

        public override int GetHashCode()
        {
            int hash = this.ConnectedMaster?.GetHashCode() ?? 0;

            // Rotates the hash left by 2 bits, then adds the constraint's hash; for example
            // 0x40000001 rotates to 0x00000005, because the top two bits wrap around to the
            // bottom.
            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.GuestConstraint.GetHashCode());

            if (this.AllConnected != null)
            {
                foreach (var i in AllConnected)
                {
                    // Hash sets are iterated in no set order, so element hashes are summed,
                    // which gives the same value for equal sets in any order.
                    if (i != null)
                        hash = (int)((uint)hash + (uint)i.GetHashCode());
                }
            }

            if (this.NewlyConnected != null)
            {
                foreach (var i in NewlyConnected)
                {
                    if (i != null)
                        hash = (int)((uint)hash + (uint)i.GetHashCode());
                }
            }

            if (this.NewlyDisconnected != null)
            {
                foreach (var i in NewlyDisconnected)
                {
                    if (i != null)
                        hash = (int)((uint)hash + (uint)i.GetHashCode());
                }
            }

            return hash;
        }

		public void InitNewlyConnectedDisconnected(GuestInformation oldGuestInformation)
		{
			// Deltas are computed only under GuestLimit or GuestAndMasterLimit; under any other
			// constraint both delta sets stay as they are.
			if (this.GuestConstraint == GuestConnectionConstraint.GuestLimit || this.GuestConstraint == GuestConnectionConstraint.GuestAndMasterLimit)
			{
				// A null old snapshot or a null AllConnected counts as no guests, so with no old
				// snapshot every current guest is reported as newly connected.
				var oldConnectedGuests = oldGuestInformation?.AllConnected ?? new HashSet<string>();
				var currentlyConnected = this.AllConnected ?? new HashSet<string>();

				var newlyDisconnected = oldConnectedGuests.Except(currentlyConnected);
				var newlyConnected = currentlyConnected.Except(oldConnectedGuests);

				// Results are added to the existing sets, not put in place of them. Example: old
				// {a, b} and current {b, c} give NewlyDisconnected {a} and NewlyConnected {c}.
				foreach (var item in newlyDisconnected) this.NewlyDisconnected.Add(item);

				foreach (var item in newlyConnected) this.NewlyConnected.Add(item);
			}
		}
	}
}
