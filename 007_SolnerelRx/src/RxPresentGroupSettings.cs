/*
 * Holds a group of receiver presentation settings and gives them value equality, a matching hash
 * and a deep copy. Equality and hashing both skip the power-management delay unless power
 * management is enabled, and the border colour unless the border is shown, so the two agree on
 * which fields count. The OSD output set is compared as a set, and a null set equals only another
 * null set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;

namespace Solnerel.Rx
{
	public sealed class RxPresentGroupSettings : IEquatable<RxPresentGroupSettings>, IDeepCloneable
	{
		public bool MaximizeMonitorCompatibility { get; set; }

		public bool EnableMonitorPowerManagement { get; set; }

		public int MonitorPowerManagementDelay { get; set; }

		public bool KeepOverlayMessagesHidden { get; set; }

		public bool MuteDigitalAudioOutWhenHeadphoneConnected { get; set; }

		public NetworkCongestionControlLevel NetworkCongestionControl { get; set; }

		/// <summary>
		/// Starts as an empty set but may be assigned null; Equals, GetHashCode, ToString and
		/// DeepClone each handle null.
		/// </summary>
		public HashSet<RxDisplayOutputId> RxDisplayOutputIdsWithOSD { get; set; } = new HashSet<RxDisplayOutputId>();

		public IGMPv3 IGMPv3 { get; set; }

		public bool ShowBorderOnInputFocusRegion { get; set; }

		/// <summary>
		/// The default border colour has only Red set to 255, with the other channels left at their
		/// default.
		/// </summary>
		public ArgbPixel BorderColorOfInputFocusRegion { get; set; } = new ArgbPixel
		{
			Red = byte.MaxValue
		};

		public bool ShowStreamsIdentification { get; set; }

		public static bool operator ==(RxPresentGroupSettings left, RxPresentGroupSettings right)
		{
			// Checking references first returns true when both sides are null and avoids calling
			// Equals on null.
			if ((object)left == right)
			{
				return true;
			}
			if ((object)left == null || (object)right == null)
			{
				return false;
			}
			return left.Equals(right);
		}

		public static bool operator !=(RxPresentGroupSettings left, RxPresentGroupSettings right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as RxPresentGroupSettings);
		}

		public bool Equals(RxPresentGroupSettings other)
		{
			if ((object)other == null)
			{
				return false;
			}
			if ((object)this == other)
			{
				return true;
			}
			if (GetType() != other.GetType())
			{
				return false;
			}
			// These fields are compared unconditionally; the delay, colour and set are checked
			// afterwards only when the fields so far match.
			bool flag = MaximizeMonitorCompatibility == other.MaximizeMonitorCompatibility && EnableMonitorPowerManagement == other.EnableMonitorPowerManagement && KeepOverlayMessagesHidden == other.KeepOverlayMessagesHidden && MuteDigitalAudioOutWhenHeadphoneConnected == other.MuteDigitalAudioOutWhenHeadphoneConnected && NetworkCongestionControl == other.NetworkCongestionControl && IGMPv3 == other.IGMPv3 && ShowBorderOnInputFocusRegion == other.ShowBorderOnInputFocusRegion && ShowStreamsIdentification == other.ShowStreamsIdentification;
			// The first comparison already showed that both objects share this flag. For example,
			// two objects with power management off and delays of 30 and 60 still compare equal.
			if (flag && EnableMonitorPowerManagement)
			{
				flag = MonitorPowerManagementDelay == other.MonitorPowerManagementDelay;
			}
			if (flag && ShowBorderOnInputFocusRegion)
			{
				flag = BorderColorOfInputFocusRegion == other.BorderColorOfInputFocusRegion;
			}
			if (flag)
			{
				// One null set and one non-null set make the objects unequal; two null sets count
				// as equal.
				if (RxDisplayOutputIdsWithOSD == null != (other.RxDisplayOutputIdsWithOSD == null))
				{
					flag = false;
				}
				else if (RxDisplayOutputIdsWithOSD != null)
				{
					flag = RxDisplayOutputIdsWithOSD.SetEquals(other.RxDisplayOutputIdsWithOSD);
				}
			}
			return flag;
		}

		public override int GetHashCode()
		{
			int num = MaximizeMonitorCompatibility.GetHashCode();
			// Each step shifts the running value left by two, ORs in its top bits and adds the
			// next field's hash. For example, with both flags true (hash 1): num = 1, and num2 = 4
			// + 1 = 5.
			int num2 = ((num << 2) | (num >> 30)) + EnableMonitorPowerManagement.GetHashCode();
			int num3 = ((num2 << 2) | (num2 >> 30)) + KeepOverlayMessagesHidden.GetHashCode();
			num3 = ((num3 << 2) | (num3 >> 30)) + MuteDigitalAudioOutWhenHeadphoneConnected.GetHashCode();
			num3 = ((num3 << 2) | (num3 >> 30)) + NetworkCongestionControl.GetHashCode();
			num3 = ((num3 << 2) | (num3 >> 30)) + IGMPv3.GetHashCode();
			num3 = ((num3 << 2) | (num3 >> 30)) + ShowBorderOnInputFocusRegion.GetHashCode();
			num3 = ((num3 << 2) | (num3 >> 30)) + ShowStreamsIdentification.GetHashCode();
			if (ShowBorderOnInputFocusRegion)
			{
				// When the colour is null, the nullable sum is null and GetValueOrDefault turns
				// the hash into 0 at this step.
				num3 = (((num3 << 2) | (num3 >> 30)) + BorderColorOfInputFocusRegion?.GetHashCode()).GetValueOrDefault();
			}
			if (EnableMonitorPowerManagement)
			{
				// The delay is added only when power management is enabled, matching Equals, so
				// objects that differ only in an ignored delay still hash alike.
				num3 = ((num3 << 2) | (num3 >> 30)) + MonitorPowerManagementDelay.GetHashCode();
			}
			// The ids are combined with XOR, so sets that are equal under SetEquals give the same
			// value whatever their enumeration order.
			if (RxDisplayOutputIdsWithOSD != null)
			{
				foreach (RxDisplayOutputId item in RxDisplayOutputIdsWithOSD)
				{
					num3 ^= item.GetHashCode();
				}
			}
			return num3;
		}

		/// <summary>
		/// Deep-copies into a new instance. The OSD set and the border colour are copied; every
		/// other property is assigned as it stands.
		/// </summary>
		public object DeepClone()
		{
			return DeepClone(new RxPresentGroupSettings());
		}

		public override string ToString()
		{
			// A null OSD set prints as empty text.
			return "MaximizeMonitorCompatibility" + " = " + MaximizeMonitorCompatibility + "," + "MonitorPowerManagementDelay" + " = " + MonitorPowerManagementDelay + "," + "EnableMonitorPowerManagement" + " = " + EnableMonitorPowerManagement + "," + "KeepOverlayMessagesHidden" + " = " + KeepOverlayMessagesHidden + "," + "MuteDigitalAudioOutWhenHeadphoneConnected" + " = " + MuteDigitalAudioOutWhenHeadphoneConnected + "," + "NetworkCongestionControl" + " = " + NetworkCongestionControl + "," + "RxDisplayOutputIdsWithOSD" + " = " + string.Join(",", RxDisplayOutputIdsWithOSD ?? Enumerable.Empty<RxDisplayOutputId>()) + "," + "IGMPv3" + " = " + IGMPv3 + "," + "ShowBorderOnInputFocusRegion" + " = " + ShowBorderOnInputFocusRegion + "BorderColorOfInputFocusRegion" + " = " + BorderColorOfInputFocusRegion + "ShowStreamsIdentification" + " = " + ShowStreamsIdentification;
		}

		/// <summary>
		/// Copies each property onto obj. The OSD set goes into a new HashSet holding the same
		/// items, so adding or removing ids on either copy does not affect the other.
		/// </summary>
		private RxPresentGroupSettings DeepClone(RxPresentGroupSettings obj)
		{
			RxPresentGroupSettings rxPresentGroupSettings = obj ?? new RxPresentGroupSettings();
			rxPresentGroupSettings.MaximizeMonitorCompatibility = MaximizeMonitorCompatibility;
			rxPresentGroupSettings.MonitorPowerManagementDelay = MonitorPowerManagementDelay;
			rxPresentGroupSettings.EnableMonitorPowerManagement = EnableMonitorPowerManagement;
			rxPresentGroupSettings.KeepOverlayMessagesHidden = KeepOverlayMessagesHidden;
			rxPresentGroupSettings.MuteDigitalAudioOutWhenHeadphoneConnected = MuteDigitalAudioOutWhenHeadphoneConnected;
			rxPresentGroupSettings.NetworkCongestionControl = NetworkCongestionControl;
			rxPresentGroupSettings.IGMPv3 = IGMPv3;
			rxPresentGroupSettings.ShowBorderOnInputFocusRegion = ShowBorderOnInputFocusRegion;
			rxPresentGroupSettings.BorderColorOfInputFocusRegion = (ArgbPixel)BorderColorOfInputFocusRegion?.DeepClone();
			rxPresentGroupSettings.ShowStreamsIdentification = ShowStreamsIdentification;
			if (RxDisplayOutputIdsWithOSD != null)
			{
				rxPresentGroupSettings.RxDisplayOutputIdsWithOSD = new HashSet<RxDisplayOutputId>(RxDisplayOutputIdsWithOSD);
			}
			else
			{
				rxPresentGroupSettings.RxDisplayOutputIdsWithOSD = null;
			}
			return obj;
		}
	}
}
