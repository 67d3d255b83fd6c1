/*
 * Holds the keyboard shortcut settings: the OSD hotkeys, per-transmitter hotkeys keyed by string,
 * a flag for switching USB focus by hotkey, and USB focus hotkeys keyed by display output. Every
 * constructor funnels into the five-argument one, which calls Reset to install defaults and then
 * overrides only the arguments that are non-null. Equality checks the two OSD hotkeys and the flag
 * first, and compares the two dictionaries only after those match. GetHashCode folds in the same
 * members, so equal settings hash alike. DeepClone copies into a fresh instance with its own
 * dictionaries, while the KeyCombination objects are shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Keyboard shortcuts.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Keyboard shortcuts.")]
    public class HotKeysSettings: IEquatable<HotKeysSettings>, IDeepCloneable
    {
        /// <summary>
        /// Every argument passed on is null, so this produces exactly the defaults from Reset.
        /// </summary>
        public HotKeysSettings()
            : this(null, null, null, null)
        {
        }

        /// <summary>
        /// Leaves the USB focus flag, the USB focus hotkeys and the quick OSD hotkey at their
        /// defaults.
        /// </summary>
        public HotKeysSettings(KeyCombination osdInvoke = null, IDictionary<string, KeyCombination> transmitterInvokes = null)
            : this(osdInvoke, transmitterInvokes, null, null)
        {
        }

        /// <summary>
        /// Leaves only OSDQuickInvoke at its default.
        /// </summary>
        public HotKeysSettings(KeyCombination osdInvoke = null, IDictionary<string, KeyCombination> transmitterInvokes = null, bool? useHotkeysToSwitchUsbFocus = default(bool?), IDictionary<RxDisplayOutputId, KeyCombination> usbFocusInvokes = null)
            : this(osdInvoke, transmitterInvokes, useHotkeysToSwitchUsbFocus, usbFocusInvokes, null)
        {
        }

        public HotKeysSettings(KeyCombination osdInvoke = null, IDictionary<string, KeyCombination> transmitterInvokes = null, bool? useHotkeysToSwitchUsbFocus = default(bool?), IDictionary<RxDisplayOutputId, KeyCombination> usbFocusInvokes = null, KeyCombination osdQuickInvoke = null)
        {
            // Reset runs first so that any argument left null keeps its default value; it also
            // replaces the dictionary created by the property initializer.
            Reset();

            if (osdInvoke != null)
            {
                OSDInvoke = osdInvoke;
            }

            if (osdQuickInvoke != null)
            {
                OSDQuickInvoke = osdQuickInvoke;
            }

            if (transmitterInvokes != null)
            {
                // Copies the entries into a new dictionary, so later changes to the caller's
                // dictionary do not reach these settings; the KeyCombination values themselves are
                // shared.
                TransmitterInvokesByUuid = new Dictionary<string, KeyCombination>(transmitterInvokes);
            }

            if (useHotkeysToSwitchUsbFocus != null)
            {
                // A null flag keeps the default false set by Reset.
                UseHotkeysToSwitchUsbFocus = useHotkeysToSwitchUsbFocus.Value;
            }

            if (usbFocusInvokes != null)
            {
                UsbFocusHotkeyPerDisplayOutput = new Dictionary<RxDisplayOutputId, KeyCombination>(usbFocusInvokes);
            }
        }

        /// <summary>
        /// The hotkey to open OSD.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "OSDInvoke", Description = "Hotkey to invoke the OSD.", IsRequired = true)]
        public KeyCombination OSDInvoke { get; set; }
        /// <summary>
        /// The Hotkey to open OSD on the stream selection page.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "OSDQuickInvoke", Description = "Hotkey to quickly invoke the OSD on the specific stream selection page.", IsRequired = false)]
        public KeyCombination OSDQuickInvoke { get; set; }
        /// <summary>
        /// hot key to switch to specific transmitter
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TransmitterInvokesByUuid", Description = "Collection of hotkeys to invoke a connection/switch to a specific transmitter or aggregation. The collection is indexed by transmitter UUID or the unique aggregation ID.", AllowMultiple = true, IsRequired = true)]
        public Dictionary<string, KeyCombination> TransmitterInvokesByUuid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether USB input focus is switched using hotkeys instead of using the mouse reaching the edge of a transmitter "desktop".
        /// </summary>
        /// <value>
        ///   <c>true</c> if USB input focus is switched using hotkeys instead of using the mouse reaching the edge of a transmitter "desktop".; otherwise, <c>false</c>.
        /// </value>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "UseHotkeysToSwitchUsbFocus", Description = "Indicates whether hotkeys are used to switch USB input focus instead of using the mouse reaching the edge of a transmitter 'desktop' to perform the switch.", IsRequired = false)]
        public bool UseHotkeysToSwitchUsbFocus { get; set; }

        /// <summary>
        /// Gets the USB focus hotkey per display output.
        /// </summary>
        /// <value>
        /// Collection holding USB focus hotkeys used to invoke a change of the USB input focus to the transmitter at the specified display output.
        /// </value>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "UsbFocusHotkeyPerDisplayOutput", Description = "Collection holding hotkeys used to invoke a change of the USB input focus to the transmitter at the specified display output. The collection is indexed by  display output ID (see RxDisplayOutputId).", AllowMultiple = true, IsRequired = false)]
        [ApiAllowableValues("UsbFocusHotkeyPerDisplayOutput key", typeof(RxDisplayOutputId))]
        public Dictionary<RxDisplayOutputId, KeyCombination> UsbFocusHotkeyPerDisplayOutput { get; set; } = new Dictionary<RxDisplayOutputId, KeyCombination>();

        /// <summary>
        /// Handles null on either side before calling Equals: two null references compare equal,
        /// and null against an instance compares unequal without calling a member on null.
        /// </summary>
        public static bool operator ==(HotKeysSettings left, HotKeysSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(HotKeysSettings left, HotKeysSettings right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Restores the defaults: ScrollLock opens the OSD, RightShift plus ScrollLock is the quick
        /// OSD hotkey, there are no transmitter hotkeys, USB focus follows the mouse, and the four
        /// default USB focus hotkeys apply.
        /// </summary>
        public void Reset()
        {
            OSDInvoke = new KeyCombination(Key.ScrollLock);
            OSDQuickInvoke = new KeyCombination(Key.ScrollLock, new HashSet<Key> { Key.RightShift });
            TransmitterInvokesByUuid = new Dictionary<string, KeyCombination>();
            UseHotkeysToSwitchUsbFocus = false;
            // Copies the static default table into a new dictionary, so editing this instance's
            // entries never changes the shared defaults.
            UsbFocusHotkeyPerDisplayOutput = DefaultUSBFocusInvokesByRxDisplayOutputID.ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        public override bool Equals(object obj)
        {
            // An argument that is not a HotKeysSettings becomes null through as, and the typed
            // overload then reports it as unequal.
            return Equals(obj as HotKeysSettings);
        }

        public bool Equals(HotKeysSettings other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Requires the exact runtime type, so a derived instance never equals a base instance
            // holding the same values.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // The OSD hotkeys and the flag are compared first; each dictionary comparison runs
            // only while everything so far has matched.
            var result = OSDInvoke == other.OSDInvoke && OSDQuickInvoke == other.OSDQuickInvoke && UseHotkeysToSwitchUsbFocus == other.UseHotkeysToSwitchUsbFocus;
            if (result)
            {
                result = FrameworkHelper.DictionaryHelper.CompareDictionaries(TransmitterInvokesByUuid, other.TransmitterInvokesByUuid);
            }
            if (result)
            {
                result = FrameworkHelper.DictionaryHelper.CompareDictionaries(UsbFocusHotkeyPerDisplayOutput, other.UsbFocusHotkeyPerDisplayOutput);
            }

            return result;
        }

        public override int GetHashCode()
        {
            // Each step shifts the running hash left by two bits, ORs in its top two bits and adds
            // the next member's hash, so the same hash placed in a different member gives a
            // different result. For example, a running hash of 1 becomes 4|0 = 4 before the next
            // hash is added.
            int hash = OSDInvoke?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + (OSDQuickInvoke?.GetHashCode() ?? 0);

            if (TransmitterInvokesByUuid != null)
            {
                // Only the values are hashed, not the keys. The value hashes are summed, so the
                // result does not depend on the dictionary's enumeration order. Keep this loop in
                // line with CompareDictionaries in Equals.
                int mapHash = 0;
                foreach (var pair in TransmitterInvokesByUuid)
                {
                    mapHash += pair.Value?.GetHashCode() ?? 0;
                }
                hash = ((hash << 2) | (hash >> 30)) + mapHash;
            }

            // The flag is mixed in even when the transmitter dictionary was skipped because it was
            // null.
            hash = ((hash << 2) | (hash >> 30)) + (UseHotkeysToSwitchUsbFocus.GetHashCode());

            int focusHash = 0;
            // Unlike TransmitterInvokesByUuid, this dictionary is enumerated without a null check,
            // so it must be non-null when hashing. As above, only the values are summed, which
            // keeps the result independent of enumeration order.
            foreach (var pair in UsbFocusHotkeyPerDisplayOutput)
            {
                focusHash += pair.Value?.GetHashCode() ?? 0;
            }
            hash = ((hash << 2) | (hash >> 30)) + focusHash;

            return hash;
        }

        /// <summary>
        /// Builds multi-line text: a header, each OSD hotkey that is set, a key line and a value
        /// line for each transmitter hotkey, the USB focus flag, and a key line and a value line
        /// for each USB focus hotkey.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder();
            str.AppendLine("Hot keys:");

            if (OSDInvoke != null)
            {
                str.AppendLine(string.Format("OSD invoke: {0}", OSDInvoke));
            }

            if (OSDQuickInvoke != null)
            {
                str.AppendLine(string.Format("OSD quick invoke: {0}", OSDQuickInvoke));
            }

            if (TransmitterInvokesByUuid != null)
            {
                foreach (var pair in TransmitterInvokesByUuid)
                {
                    str.AppendFormat("{0} invoke:\n", pair.Key).AppendLine(pair.Value.ToString());
                }
            }

            str.AppendLine("Use hotkeys to switch usb focus:").AppendLine(UseHotkeysToSwitchUsbFocus.ToString());
            foreach (var pair in UsbFocusHotkeyPerDisplayOutput)
            {
                str.AppendFormat("{0} usb focus invoke:\n", pair.Key).AppendLine(pair.Value.ToString());
            }

            return str.ToString();
        }

        #region IDeepCloneable implementation

        /// <summary>
        /// Starts from a new instance whose constructor has already applied the defaults; the
        /// protected overload then overwrites every member.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new HotKeysSettings());
        }

        /// <summary>
        /// Lets a derived type pass its own fresh instance so the base members are copied into it;
        /// a null target yields null.
        /// </summary>
        protected HotKeysSettings DeepClone(HotKeysSettings obj)
        {
            if (obj == null)
            {
                return null;
            }

            // KeyCombination objects are assigned by reference, so the clone shares them with the
            // source; only the dictionaries get new containers.
            obj.OSDInvoke = OSDInvoke;
            obj.OSDQuickInvoke = OSDQuickInvoke;
            obj.UseHotkeysToSwitchUsbFocus = UseHotkeysToSwitchUsbFocus;

            if (TransmitterInvokesByUuid != null)
            {
                obj.TransmitterInvokesByUuid = new Dictionary<string, KeyCombination>(TransmitterInvokesByUuid);
            }
            else
            {
                // A null transmitter dictionary stays null in the clone, instead of keeping the
                // empty default set by the new instance's Reset.
                obj.TransmitterInvokesByUuid = null;
            }

            // Copied without a null check, so the source dictionary must be non-null.
            obj.UsbFocusHotkeyPerDisplayOutput = new Dictionary<RxDisplayOutputId, KeyCombination>(UsbFocusHotkeyPerDisplayOutput);

            return obj;
        }

        #endregion

        /// <summary>
        /// Default USB focus hotkeys: Display0 to Display3 use LeftControl plus LeftShift with F1
        /// to F4 in turn. The table is exposed read-only, and Reset copies it for each instance.
        /// The capacity of 7 is only an initial size; four entries are added.
        /// </summary>
        public static IReadOnlyDictionary<RxDisplayOutputId, KeyCombination> DefaultUSBFocusInvokesByRxDisplayOutputID { get; } = new Dictionary<RxDisplayOutputId, KeyCombination>(7)
        {
            {RxDisplayOutputId.Display0, new KeyCombination(Key.F1, new HashSet<Key> { Key.LeftControl, Key.LeftShift }) },
            {RxDisplayOutputId.Display1, new KeyCombination(Key.F2, new HashSet<Key> { Key.LeftControl, Key.LeftShift }) },
            {RxDisplayOutputId.Display2, new KeyCombination(Key.F3, new HashSet<Key> { Key.LeftControl, Key.LeftShift }) },
            {RxDisplayOutputId.Display3, new KeyCombination(Key.F4, new HashSet<Key> { Key.LeftControl, Key.LeftShift }) },
        };
    }
}
