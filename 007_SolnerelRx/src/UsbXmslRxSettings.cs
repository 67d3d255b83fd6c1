/*
 * Holds a receiver's USB settings: hotkeys, two permit-all flags, a device whitelist, the physical
 * monitor layout and the idle auto-logout options. Every property is get-only, so values are set
 * in one of three constructors: an empty default, one that copies from RxSettings, and a private
 * copy constructor used by DeepClone. Equals and AreWhitelistSettingsEquals share
 * AreWhitelistSettingsEqualsInternal, so both compare the permit flags and the whitelist the same
 * way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solnerel.Common;
using Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Rx
{
    public class UsbXmslRxSettings : IEquatable<UsbXmslRxSettings>, IDeepCloneable
    {
        public HotKeysSettings HotKeys { get; }

        public bool PermitAllUsbHidDevices { get; }

        public bool PermitAllUsbNonHidDevices { get; }

        /// <summary>
        /// The initializer gives the default constructor an empty list; the other constructors
        /// replace it with a copy of their source list.
        /// </summary>
        public List<USBDeviceInfoBase> UsbDevicesWhiteList { get; } = new List<USBDeviceInfoBase>();

        public PhysicalMonitorsLayout PhysicalMonitorsLayout { get; }

        public bool EnableAutoLogOutWhenIdle { get; }

        /// <summary>
        /// Only the default constructor keeps this 15; the other constructors overwrite it.
        /// </summary>
        public int AutoLogOutWhenIdleDuration { get; } = 15; // seconds

        /// <summary>
        /// Leaves HotKeys and PhysicalMonitorsLayout null, both permit flags and auto-logout false,
        /// and the whitelist empty.
        /// </summary>
        public UsbXmslRxSettings()
        {

        }

        /// <summary>
        /// Clones the hotkeys and monitor layout and copies the whitelist into a new list, so later
        /// changes to those objects in rxSettings do not reach this instance; the whitelist entries
        /// themselves are shared.
        /// </summary>
        public UsbXmslRxSettings(RxSettings rxSettings)
        {
            this.HotKeys = rxSettings.HotKeys.DeepClone() as HotKeysSettings;
            this.PermitAllUsbHidDevices = rxSettings.PermitAllUsbHidDevices;
            this.PermitAllUsbNonHidDevices = rxSettings.PermitAllUsbNonHidDevices;
            this.UsbDevicesWhiteList = new List<USBDeviceInfoBase>(rxSettings.UsbDevicesWhiteList);
            this.PhysicalMonitorsLayout = rxSettings.PhysicalMonitorsLayout.DeepClone() as PhysicalMonitorsLayout;
            this.EnableAutoLogOutWhenIdle = rxSettings.EnableAutoLogOutWhenIdle;
            // The source value is multiplied by 60, so 15 becomes 900.
            this.AutoLogOutWhenIdleDuration = rxSettings.AutoLogOutWhenIdleDuration * 60; // seconds
        }

        /// <summary>
        /// Copies another instance for DeepClone. The duration is taken as it is, so a clone of an
        /// instance holding 900 also holds 900 instead of being multiplied again.
        /// </summary>
        private UsbXmslRxSettings(UsbXmslRxSettings usbRxSettings)
        {
            this.HotKeys = usbRxSettings.HotKeys.DeepClone() as HotKeysSettings;
            this.PermitAllUsbHidDevices = usbRxSettings.PermitAllUsbHidDevices;
            this.PermitAllUsbNonHidDevices = usbRxSettings.PermitAllUsbNonHidDevices;
            this.UsbDevicesWhiteList = new List<USBDeviceInfoBase>(usbRxSettings.UsbDevicesWhiteList);
            this.PhysicalMonitorsLayout = usbRxSettings.PhysicalMonitorsLayout.DeepClone() as PhysicalMonitorsLayout;
            this.EnableAutoLogOutWhenIdle = usbRxSettings.EnableAutoLogOutWhenIdle;
            this.AutoLogOutWhenIdleDuration = usbRxSettings.AutoLogOutWhenIdleDuration;
        }

        public static bool operator ==(UsbXmslRxSettings left, UsbXmslRxSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Casting to object keeps the null test from calling this operator recursively.
            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(UsbXmslRxSettings left, UsbXmslRxSettings right)
        {
            bool isDifferent = !(left == right);

            return isDifferent;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as UsbXmslRxSettings);
        }

        public bool Equals(UsbXmslRxSettings other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // HotKeys and PhysicalMonitorsLayout are compared with ==, whose meaning depends on
            // those types. The permit flags and the whitelist go through
            // AreWhitelistSettingsEqualsInternal.
            return this.HotKeys == other.HotKeys
                && this.AreWhitelistSettingsEqualsInternal(other)
                && this.PhysicalMonitorsLayout == other.PhysicalMonitorsLayout
                && this.EnableAutoLogOutWhenIdle == other.EnableAutoLogOutWhenIdle
                && this.AutoLogOutWhenIdleDuration == other.AutoLogOutWhenIdleDuration;
        }

        /// <summary>
        /// Applies the same null, reference and type guards as Equals but compares only the permit
        /// flags and the whitelist, ignoring hotkeys, monitor layout and auto-logout.
        /// </summary>
        public bool AreWhitelistSettingsEquals(UsbXmslRxSettings other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return this.AreWhitelistSettingsEqualsInternal(other);
        }

        /// <summary>
        /// Uses the same shift-and-add mixing as UsbXmslInformation, with unchecked wrap on
        /// overflow. HotKeys and PhysicalMonitorsLayout are read without a null check.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = HotKeys.GetHashCode();

                hash = (hash << 2 | hash >> 30) + this.PermitAllUsbHidDevices.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.PermitAllUsbNonHidDevices.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.EnableAutoLogOutWhenIdle.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.AutoLogOutWhenIdleDuration.GetHashCode();

                if (this.UsbDevicesWhiteList != null)
                {
                    foreach (var entry in this.UsbDevicesWhiteList)
                    {
                        // A null whitelist entry contributes 0 instead of throwing.
                        hash = (hash << 2 | hash >> 30) + (entry?.GetHashCode() ?? 0);
                    }
                }

                hash = (hash << 2 | hash >> 30) + this.PhysicalMonitorsLayout.GetHashCode();

                return hash;
            }
        }

        /// <summary>
        /// Writes one "Name = value" line per setting. Whitelist entries appear one per line
        /// between brackets, and null entries are shown as (null). The builder starts at 128
        /// characters and grows as needed.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(128);

            stringBuilder.AppendLine($"{nameof(HotKeys)} = {HotKeys}");
            stringBuilder.AppendLine($"{nameof(PermitAllUsbHidDevices)} = {PermitAllUsbHidDevices}");
            stringBuilder.AppendLine($"{nameof(PermitAllUsbNonHidDevices)} = {PermitAllUsbNonHidDevices}");

            if (UsbDevicesWhiteList != null)
            {
                stringBuilder.AppendLine("UsbDevicesWhiteList = [");
                this.UsbDevicesWhiteList.ForEach(u => { stringBuilder.AppendLine(u?.ToString() ?? "(null)"); });
                stringBuilder.AppendLine("]");
            }
            else
            {
                stringBuilder.AppendLine("UsbDevicesWhiteList = (null)");
            }

            stringBuilder.AppendLine($"{nameof(EnableAutoLogOutWhenIdle)} = {EnableAutoLogOutWhenIdle}");
            stringBuilder.AppendLine($"{nameof(AutoLogOutWhenIdleDuration)} = {AutoLogOutWhenIdleDuration}");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns object, so callers cast the result back to UsbXmslRxSettings.
        /// </summary>
        public object DeepClone()
        {
            return new UsbXmslRxSettings(this);
        }

        /// <summary>
        /// The permit flags are checked first, and the whitelist is compared only when both flags
        /// match.
        /// </summary>
        private bool AreWhitelistSettingsEqualsInternal(UsbXmslRxSettings other)
        {
            bool isEqual =
                this.PermitAllUsbHidDevices == other.PermitAllUsbHidDevices
                && this.PermitAllUsbNonHidDevices == other.PermitAllUsbNonHidDevices;

            if (isEqual)
            {
                // Exactly one null list makes the settings unequal; two null lists leave the
                // result true.
                if ((this.UsbDevicesWhiteList == null) != (other.UsbDevicesWhiteList == null))
                {
                    isEqual = false;
                }
                else if (this.UsbDevicesWhiteList != null)
                {
                    // Unlike UsbXmslInformation, order matters here: [A, B] and [B, A] differ.
                    // Each pair of entries is compared with the default equality comparer.
                    isEqual = this.UsbDevicesWhiteList.SequenceEqual(other.UsbDevicesWhiteList);
                }
            }

            return isEqual;
        }
    }
}
