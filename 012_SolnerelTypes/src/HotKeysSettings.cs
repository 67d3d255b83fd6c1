using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using ServiceStack;


using Solnerel.Types.FrameworkHelper;

namespace Solnerel.Types {
    [DataContract]
    [Api(Description = "Keyboard shortcuts.")]
    public partial class HotKeysSettings: IEquatable<HotKeysSettings> {
        /// <summary>
        /// The defaults cover only Display0 to Display3. Reset copies this table, so other display
        /// outputs have no default hotkey.
        /// </summary>
        public static IReadOnlyDictionary<RxDisplayOutputId, KeyCombination> DefaultUSBFocusInvokesByRxDisplayOutputID { get; }
            = new Dictionary<RxDisplayOutputId, KeyCombination>(7) {
                { RxDisplayOutputId.Display0, new KeyCombination(Key.F1, new HashSet<Key> {Key.LeftControl, Key.LeftShift}) },
                { RxDisplayOutputId.Display1, new KeyCombination(Key.F2, new HashSet<Key> {Key.LeftControl, Key.LeftShift}) },
                { RxDisplayOutputId.Display2, new KeyCombination(Key.F3, new HashSet<Key> {Key.LeftControl, Key.LeftShift}) },
                { RxDisplayOutputId.Display3, new KeyCombination(Key.F4, new HashSet<Key> {Key.LeftControl, Key.LeftShift}) }
            };


        /// <summary>
        /// This overload exists so that serializers have a parameterless constructor. It still
        /// passes through Reset and so starts from the defaults.
        /// </summary>
        public HotKeysSettings() : this(null, null) { }
        public HotKeysSettings(KeyCombination osdInvoke = null,
            IDictionary<string, KeyCombination> transmitterInvokes = null) : this(osdInvoke, transmitterInvokes, null, null) { }
        public HotKeysSettings(KeyCombination osdInvoke = null,
            IDictionary<string, KeyCombination> transmitterInvokes = null,
            bool? useHotkeysToSwitchUsbFocus = null,
            IDictionary<RxDisplayOutputId, KeyCombination> usbFocusInvokes = null)
            : this(osdInvoke, transmitterInvokes, useHotkeysToSwitchUsbFocus, usbFocusInvokes, null) { }

        public HotKeysSettings(KeyCombination osdInvoke = null,
            IDictionary<string, KeyCombination> transmitterInvokes = null,
            bool? useHotkeysToSwitchUsbFocus = null,
            IDictionary<RxDisplayOutputId, KeyCombination> usbFocusInvokes = null,
            KeyCombination osdQuickInvoke = null) {
            // Reset runs first so that any argument left null keeps its default rather than
            // staying null.
            this.Reset();
            if(osdInvoke != null) {
                this.OSDInvoke = osdInvoke;
            }

            if(osdQuickInvoke != null) {
                this.OSDQuickInvoke = osdQuickInvoke;
            }

            if(transmitterInvokes != null) {
                // The caller's dictionary is copied, so later changes by the caller do not reach
                // this instance. The KeyCombination values are shared, not cloned.
                this.TransmitterInvokesByUuid = new Dictionary<string, KeyCombination>(transmitterInvokes);
            }

            if(useHotkeysToSwitchUsbFocus != null) {
                // A null flag keeps the default of false that Reset set.
                this.UseHotkeysToSwitchUsbFocus = useHotkeysToSwitchUsbFocus.Value;
            }

            if(usbFocusInvokes != null) {
                // A supplied dictionary replaces the defaults entirely and is not merged with
                // them, so displays missing from it get no hotkey.
                this.UsbFocusHotkeyPerDisplayOutput = new Dictionary<RxDisplayOutputId, KeyCombination>(usbFocusInvokes);
            }
        }

        /// <summary>
        /// The hot key that is to invoke OSD.
        /// <example>&lt;HotKeys&gt;
        /// &lt;OSDInvoke&gt;
        /// &lt;Key&gt;-1&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/OSDInvoke&gt;
        /// &lt;/HotKeys&gt;</example>
        /// </summary>
        [DataMember]
        [ApiMember(Name = "OSDInvoke", Description = "Hotkey to invoke the OSD.", IsRequired = true)]
        public KeyCombination OSDInvoke { get; set; }

        /// <summary>
        /// The hot key that is to invoke OSD quickly on the specific stream selection page.
        /// <example>&lt;HotKeys&gt;
        /// &lt;OSDQuickInvoke&gt;
        /// &lt;Key&gt;-1&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/OSDQuickInvoke&gt;
        /// &lt;/HotKeys&gt;</example>
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "OSDQuickInvoke", Description = "Hotkey to quickly invoke the OSD on the specific stream selection page.", IsRequired = false)]
        public KeyCombination OSDQuickInvoke { get; set; }

        /// <summary>
        /// The hot keys that are to invoke connection to a transmitter.
        /// <remarks>
        /// With current firmware, up to 24 distinct transmitters can have their invoke hot keys defined.
        /// </remarks>
        /// <example>&lt;HotKeys&gt;
        /// &lt;TransmitterInvokesByUuid&gt;
        /// &lt;item&gt;
        /// &lt;Key&gt;7f1a3023-e97f-4682-83ee-010212de25f4&lt;/Key&gt;
        /// &lt;Value&gt;
        /// &lt;Key&gt;-1&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/Value&gt;
        /// &lt;/item&gt;
        /// &lt;item&gt;
        /// &lt;Key&gt;450fce0a-b57c-408b-89da-1c6b06658b0e&lt;/Key&gt;
        /// &lt;Value&gt;
        /// &lt;Key&gt;-1&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/Value&gt;
        /// &lt;/item&gt;
        /// &lt;/TransmitterInvokesByUuid&gt;
        /// &lt;/HotKeys&gt;</example>
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TransmitterInvokesByUuid", Description = "Collection of hotkeys to invoke a connection/switch to a specific transmitter. The collection is indexed by transmitter UUID.", AllowMultiple = true, IsRequired = true)]
        public Dictionary<string, KeyCombination> TransmitterInvokesByUuid { get; set; }

        /// <summary>
        /// Indicates whether hotkeys are used to switch USB input focus (a.k.a. USB route). If this flag is
        /// <c>true</c> then the <see cref="UsbFocusHotkeyPerDisplayOutput"/> is used to perform the USB input focus switch. If it is
        /// <c>false</c> then moving the mouse to the edge of a local 'desktop' of a transmitter will cause the transmitter of that
        /// 'desktop' to receive the USB input focus.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "UseHotkeysToSwitchUsbFocus", Description = "Indicates whether hotkeys are used to switch USB input focus instead of using the mouse reaching the edge of a transmitter 'desktop' to perform the switch.", IsRequired = false)]
        public bool UseHotkeysToSwitchUsbFocus { get; set; }

        /// <summary>
        /// The collection of hot keys (indexed by Rx Display ID) that are to invoke a USB input focus change to the transmitter associated with a single Rx Display.
        /// </summary>
        /// <remarks>
        /// <see cref="KVM.ConfigurationManager.HotKeysManager"/> ensures the collection has an entry for every RxDisplay known by the configuration.
        /// <see cref="KVM.ConfigurationManager.HotKeysManager"/> also ensures no two entries hold identical key combinations.
        /// </remarks>
        /// <example>&lt;HotKeys&gt;
        /// &lt;UsbFocusHotkeyPerDisplayOutput&gt;
        /// &lt;item&gt;
        /// &lt;Key&gt;Display_7&lt;/Key&gt;
        /// &lt;Value&gt;
        /// &lt;Key&gt;67&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/Value&gt;
        /// &lt;/item&gt;
        /// &lt;item&gt;
        /// &lt;Key&gt;Display_6&lt;/Key&gt;
        /// &lt;Value&gt;
        /// &lt;Key&gt;66&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/Value&gt;
        /// &lt;/item&gt;
        /// &lt;item&gt;
        /// &lt;Key&gt;Display_5&lt;/Key&gt;
        /// &lt;Value&gt;
        /// &lt;Key&gt;65&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/Value&gt;
        /// &lt;/item&gt;
        /// &lt;item&gt;
        /// &lt;Key&gt;Display_4&lt;/Key&gt;
        /// &lt;Value&gt;
        /// &lt;Key&gt;64&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/Value&gt;
        /// &lt;/item&gt;
        /// &lt;item&gt;
        /// &lt;Key&gt;Display_3&lt;/Key&gt;
        /// &lt;Value&gt;
        /// &lt;Key&gt;63&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/Value&gt;
        /// &lt;/item&gt;
        /// &lt;item&gt;
        /// &lt;Key&gt;Display_2&lt;/Key&gt;
        /// &lt;Value&gt;
        /// &lt;Key&gt;62&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/Value&gt;
        /// &lt;/item&gt;
        /// &lt;item&gt;
        /// &lt;Key&gt;Display_1&lt;/Key&gt;
        /// &lt;Value&gt;
        /// &lt;Key&gt;61&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/Value&gt;
        /// &lt;/item&gt;
        /// &lt;item&gt;
        /// &lt;Key&gt;Display_0&lt;/Key&gt;
        /// &lt;Value&gt;
        /// &lt;Key&gt;60&lt;/Key&gt;
        /// &lt;ModifierKeys /&gt;
        /// &lt;/Value&gt;
        /// &lt;/item&gt;
        /// &lt;/UsbFocusHotkeyPerDisplayOutput&gt;
        /// &lt;/HotKeys&gt;</example>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "UsbFocusHotkeyPerDisplayOutput", Description = "Collection holding hotkeys used to invoke a change of the USB input focus to the transmitter at the specified display output. The collection is indexed by "
            + " display output ID (see RxDisplayOutputId).", AllowMultiple = true, IsRequired = false)]
        [ApiAllowableValues("UsbFocusHotkeyPerDisplayOutput key", typeof(RxDisplayOutputId))]
        /* Probably cannot be readonly due to WCF serialization framework. Does not really matter because there are
         * no public methods that would modify the contents of the collection other than create a brand new collection
         * and copy over elements - the very definition of "read only" once the deserialization is done. */
        public Dictionary<RxDisplayOutputId, KeyCombination> UsbFocusHotkeyPerDisplayOutput { get; set; } = new Dictionary<RxDisplayOutputId, KeyCombination>();

        /// <summary>
        /// Reference checks first, so that two nulls are equal and Equals is never called on null.
        /// </summary>
        public static bool operator ==(HotKeysSettings left, HotKeysSettings right) {
            if(ReferenceEquals(left, right)) {
                return true; // both null or same instance
            }

            if(ReferenceEquals(left, null) || ReferenceEquals(right, null)) {
                return false;
            }

            return left.Equals(right);
        }


        public static bool operator !=(HotKeysSettings left, HotKeysSettings right) {
            return !(left == right);
        }


        public void Reset() {
            // These are the default OSD hotkeys: Scroll Lock alone, and Right Shift with Scroll
            // Lock for the quick invoke.
            this.OSDInvoke = new KeyCombination(Key.ScrollLock);
            this.OSDQuickInvoke = new KeyCombination(Key.ScrollLock, new HashSet<Key> { Key.RightShift });
            this.TransmitterInvokesByUuid = new Dictionary<string, KeyCombination>();
            this.UseHotkeysToSwitchUsbFocus = false;
            // The defaults are copied into a new dictionary, so editing this instance never
            // changes the shared static table. The KeyCombination values are shared.
            this.UsbFocusHotkeyPerDisplayOutput = HotKeysSettings.DefaultUSBFocusInvokesByRxDisplayOutputID.ToDictionary(pair => pair.Key, pair => pair.Value);
        }


        public override bool Equals(object obj) {
            return Equals(obj as HotKeysSettings);
        }


        public bool Equals(HotKeysSettings other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            if (GetType() != other.GetType()) {
                return false;
            }

            // The cheap scalar and operator comparisons run first, and the dictionaries are
            // compared only when these already match.
            var retVal =
                this.OSDInvoke == other.OSDInvoke &&
                this.OSDQuickInvoke == other.OSDQuickInvoke &&
                this.UseHotkeysToSwitchUsbFocus == other.UseHotkeysToSwitchUsbFocus;

            if (retVal) {
                retVal = DictionaryHelper.CompareDictionaries(this.TransmitterInvokesByUuid, other.TransmitterInvokesByUuid);
            }

            if (retVal) {
                retVal = DictionaryHelper.CompareDictionaries(this.UsbFocusHotkeyPerDisplayOutput, other.UsbFocusHotkeyPerDisplayOutput);
            }

            return retVal;
        }


        /// <summary>
        /// Only the values of the dictionaries are hashed, not their keys, and they are summed, so
        /// the enumeration order does not matter.
        /// </summary>
        public override int GetHashCode() {
            var hash = this.OSDInvoke?.GetHashCode() ?? 0;
            hash = (hash << 2 | hash >> 30) + (this.OSDQuickInvoke?.GetHashCode() ?? 0);

            if (this.TransmitterInvokesByUuid != null) {
                var invokesHash = 0;
                foreach (var pair in this.TransmitterInvokesByUuid) {
                    invokesHash += pair.Value?.GetHashCode() ?? 0;
                }
                hash = (hash << 2 | hash >> 30) + invokesHash;
            }

            hash = (hash << 2 | hash >> 30) + this.UseHotkeysToSwitchUsbFocus.GetHashCode();
            if (this.UsbFocusHotkeyPerDisplayOutput != null) {
                var focusHash = 0;
                foreach (var usbFocusHotkey in this.UsbFocusHotkeyPerDisplayOutput) {
                    focusHash += usbFocusHotkey.Value?.GetHashCode() ?? 0;
                }
                hash = (hash << 2 | hash >> 30) + focusHash;
            }

            return hash;
        }


        public override string ToString() {
            var builder = new StringBuilder();
            builder.AppendLine("Hot keys:");
            if (this.OSDInvoke != null) {
                builder.AppendLine("OSD invoke: " + this.OSDInvoke.ToString());
            }

            if (this.OSDQuickInvoke != null) {
                builder.AppendLine("OSD quick invoke: " + this.OSDQuickInvoke.ToString());
            }

            if (this.TransmitterInvokesByUuid != null) {
                foreach (var pair in this.TransmitterInvokesByUuid) {
                    // This call throws if an entry has a null KeyCombination. The other sections
                    // check for null first.
                    builder.AppendFormat("{0} invoke:\n", pair.Key).AppendLine(pair.Value.ToString());
                }
            }

            builder.AppendLine("Use hotkeys to switch usb focus:").AppendLine(this.UseHotkeysToSwitchUsbFocus.ToString());
            if (this.UsbFocusHotkeyPerDisplayOutput != null) {
                foreach (var pair in this.UsbFocusHotkeyPerDisplayOutput) {
                    builder.AppendFormat("{0} usb focus invoke:\n", pair.Key).AppendLine(pair.Value.ToString());
                }
            }

            return builder.ToString();
        }
    }
}
