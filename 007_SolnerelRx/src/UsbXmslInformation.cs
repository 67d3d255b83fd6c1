/*
 * Holds a snapshot of a receiver's USB focus, keyboard, digitizer and whitelist state, set once
 * through the public constructor because every setter is private. The == and != operators and
 * Equals(object) all lead to the typed Equals, and GetHashCode folds the same fields into one int.
 * DeepClone() creates an empty instance with the private constructor and passes it to
 * DeepClone(obj), which fills every property with copies of this instance's containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.Device;

using FrameworkHelper;

using Solnerel.Common;
using Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Rx
{
    public class UsbXmslInformation : IEquatable<UsbXmslInformation>, IDeepCloneable
    {
        public bool UseHotkeysToSwitchUsbFocus { get; private set; }

        public string CurrentlyFocusedTransmitterUUID { get; private set; }

        public List<USBDeviceInfo> UsbDevices { get; private set; }

        public List<USBDeviceInfoBase> UsbDevicesWhiteList { get; private set; }

        public Dictionary<string, LinkedDisplayOutput> LinkedDisplayOutputByDigitizerId { get; private set; }

        public List<RxDisplayOutputId> DisplayOutputIdsLinkedToDigitizer { get; private set; }

        public bool IsKeyboardConnected { get; private set; }

        public bool IsDigitizerMatchingInProgress { get; private set; }

        public bool IsSmartAviPresent { get; private set; }

        public bool IsRxUsbFocusSelected { get; private set; }


        /// <summary>
        /// Only DeepClone() calls this, and it fills every property right after; on its own it
        /// leaves the lists and the dictionary null.
        /// </summary>
        private UsbXmslInformation() { }

        /// <summary>
        /// The lists and the dictionary are stored as passed, so the caller and this object share
        /// the same instances until DeepClone makes copies.
        /// </summary>
        public UsbXmslInformation(
            bool useHotkeysToSwitchUsbFocus,
            string currentlyFocusedTransmitterUUID,
            List<USBDeviceInfo> usbDevices,
            List<USBDeviceInfoBase> usbDevicesWhiteList,
            Dictionary<string, LinkedDisplayOutput> linkedDisplayOutputByDigitizerId,
            List<RxDisplayOutputId> displayOutputIdsLinkedToDigitizer,
            bool isKeyboardConnected,
            bool isDigitizerMatchingInProgress,
            bool isSmartAviPresent,
            bool isRxUsbFocusSelected)
        {
            this.UseHotkeysToSwitchUsbFocus = useHotkeysToSwitchUsbFocus;
            this.CurrentlyFocusedTransmitterUUID = currentlyFocusedTransmitterUUID;
            this.UsbDevices = usbDevices;
            this.UsbDevicesWhiteList = usbDevicesWhiteList;
            this.LinkedDisplayOutputByDigitizerId = linkedDisplayOutputByDigitizerId;
            this.DisplayOutputIdsLinkedToDigitizer = displayOutputIdsLinkedToDigitizer;
            this.IsKeyboardConnected = isKeyboardConnected;
            this.IsDigitizerMatchingInProgress = isDigitizerMatchingInProgress;
            this.IsSmartAviPresent = isSmartAviPresent;
            this.IsRxUsbFocusSelected = isRxUsbFocusSelected;
        }

        /// <summary>
        /// ReferenceEquals runs first so that two nulls count as equal; the casts to object below
        /// keep the null test from calling this operator again and recursing.
        /// </summary>
        public static bool operator ==(UsbXmslInformation left, UsbXmslInformation right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Defined through == so the two operators can never disagree.
        /// </summary>
        public static bool operator !=(UsbXmslInformation left, UsbXmslInformation right)
        {
            bool isDifferent = !(left == right);

            return isDifferent;
        }

        /// <summary>
        /// The as cast yields null for any other type, and the typed Equals turns that null into
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as UsbXmslInformation);
        }

        public bool Equals(UsbXmslInformation other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // An instance of a derived type is never equal to a base instance, even when every
            // field matches.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Lists are compared without regard to order: counts must match and each element of
            // this list must be found in the other with Contains, so [A, B] equals [B, A].
            // DictionaryHelper compares the dictionary. All three lists are read here without a
            // null check, so both instances are expected to hold non-null lists.
            var isEqual = this.UseHotkeysToSwitchUsbFocus == other.UseHotkeysToSwitchUsbFocus
                && this.CurrentlyFocusedTransmitterUUID == other.CurrentlyFocusedTransmitterUUID
                && this.UsbDevices.Count == other.UsbDevices.Count
                && this.UsbDevices.All(other.UsbDevices.Contains)
                && this.UsbDevicesWhiteList.Count == other.UsbDevicesWhiteList.Count
                && this.UsbDevicesWhiteList.All(other.UsbDevicesWhiteList.Contains)
                && DictionaryHelper.CompareDictionaries(
                    this.LinkedDisplayOutputByDigitizerId,
                    other.LinkedDisplayOutputByDigitizerId)
                && this.DisplayOutputIdsLinkedToDigitizer.Count == other.DisplayOutputIdsLinkedToDigitizer.Count
                && this.DisplayOutputIdsLinkedToDigitizer.All(other.DisplayOutputIdsLinkedToDigitizer.Contains)
                && this.IsKeyboardConnected == other.IsKeyboardConnected
                && this.IsDigitizerMatchingInProgress == other.IsDigitizerMatchingInProgress
                && this.IsSmartAviPresent == other.IsSmartAviPresent
                && this.IsRxUsbFocusSelected == other.IsRxUsbFocusSelected;

            return isEqual;
        }

        /// <summary>
        /// Starts from the bool hash. Each later field is mixed in by shifting the running value
        /// left 2 bits, ORing in that value shifted right 30 bits, and adding the field's hash.
        /// Unchecked lets the sum wrap on overflow. For example, with a running hash of 1 the mix
        /// step gives 1 &lt;&lt; 2 | 1 &gt;&gt; 30 = 4 before the next field's hash is added.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = this.UseHotkeysToSwitchUsbFocus.GetHashCode();

                // A null UUID contributes 0 instead of throwing.
                hash = (hash << 2 | hash >> 30) + (this.CurrentlyFocusedTransmitterUUID?.GetHashCode() ?? 0);

                // A null collection contributes nothing, and list elements are mixed in the order
                // they are stored.
                if (this.UsbDevices != null)
                {
                    foreach (var usbDevice in this.UsbDevices)
                    {
                        hash = (hash << 2 | hash >> 30) + usbDevice.GetHashCode();
                    }
                }

                if (this.UsbDevicesWhiteList != null)
                {
                    foreach (var usbDeviceWhilelistEntry in this.UsbDevicesWhiteList)
                    {
                        hash = (hash << 2 | hash >> 30) + usbDeviceWhilelistEntry.GetHashCode();
                    }
                }

                // Only the dictionary values are hashed, in the dictionary's enumeration order;
                // the keys do not affect the result.
                if (this.LinkedDisplayOutputByDigitizerId != null)
                {
                    foreach (var linkedDisplayOutput in this.LinkedDisplayOutputByDigitizerId.Values)
                    {
                        hash = (hash << 2 | hash >> 30) + linkedDisplayOutput.GetHashCode();
                    }
                }

                if (this.DisplayOutputIdsLinkedToDigitizer != null)
                {
                    foreach (var displayOutputId in this.DisplayOutputIdsLinkedToDigitizer)
                    {
                        hash = (hash << 2 | hash >> 30) + displayOutputId.GetHashCode();
                    }
                }

                hash = (hash << 2 | hash >> 30) + this.IsKeyboardConnected.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.IsDigitizerMatchingInProgress.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.IsSmartAviPresent.GetHashCode();
                hash = (hash << 2 | hash >> 30) + this.IsRxUsbFocusSelected.GetHashCode();

                return hash;
            }
        }

        /// <summary>
        /// Writes into the given instance and returns it. The lists and the dictionary become new
        /// containers, so adding or removing entries on the clone leaves this instance untouched.
        /// The elements inside them are the same object references, and a null container stays null
        /// on the clone.
        /// </summary>
        public UsbXmslInformation DeepClone(UsbXmslInformation obj)
        {
            obj.UseHotkeysToSwitchUsbFocus = this.UseHotkeysToSwitchUsbFocus;
            obj.CurrentlyFocusedTransmitterUUID = this.CurrentlyFocusedTransmitterUUID;
            obj.UsbDevices = this.UsbDevices?.ToList();
            obj.UsbDevicesWhiteList = this.UsbDevicesWhiteList?.ToList();

            if (this.LinkedDisplayOutputByDigitizerId != null)
            {
                obj.LinkedDisplayOutputByDigitizerId = new Dictionary<string, LinkedDisplayOutput>(this.LinkedDisplayOutputByDigitizerId);
            }
            else
            {
                obj.LinkedDisplayOutputByDigitizerId = null;
            }

            obj.DisplayOutputIdsLinkedToDigitizer = this.DisplayOutputIdsLinkedToDigitizer?.ToList();
            obj.IsKeyboardConnected = this.IsKeyboardConnected;
            obj.IsDigitizerMatchingInProgress = this.IsDigitizerMatchingInProgress;
            obj.IsSmartAviPresent = this.IsSmartAviPresent;
            obj.IsRxUsbFocusSelected = this.IsRxUsbFocusSelected;
            return obj;
        }

        /// <summary>
        /// Virtual so a derived type can supply its own clone; the result is typed object, and
        /// callers cast it back.
        /// </summary>
        public virtual object DeepClone()
        {
            return this.DeepClone(new UsbXmslInformation());
        }
    }
}
