/*
 * Copies hot-key settings into a fresh instance. Both dictionaries are rebuilt, so adding or
 * removing entries on the clone leaves the source untouched. The KeyCombination values and both
 * OSD combinations remain shared references.
 */
using System.Collections.Generic;

using ServiceStack;

using Solnerel.Types.FrameworkHelper;

namespace Solnerel.Types {
    public partial class HotKeysSettings: IDeepCloneable {
        public virtual object DeepClone() {
            // The parameterless constructor runs Reset, but the overload below overwrites every
            // property, and a null source dictionary stays null.
            return DeepClone(new HotKeysSettings());
        }


        protected HotKeysSettings DeepClone(HotKeysSettings obj) {
            if (obj == null) {
                return null;
            }

            obj.OSDInvoke = this.OSDInvoke;
            obj.OSDQuickInvoke = this.OSDQuickInvoke;
            obj.UseHotkeysToSwitchUsbFocus = this.UseHotkeysToSwitchUsbFocus;
            if (this.TransmitterInvokesByUuid != null) {
                obj.TransmitterInvokesByUuid = new Dictionary<string, KeyCombination>(this.TransmitterInvokesByUuid); // copy
            }
            else {
                obj.TransmitterInvokesByUuid = null;
            }
            obj.UsbFocusHotkeyPerDisplayOutput = this.UsbFocusHotkeyPerDisplayOutput != null
                ? new Dictionary<RxDisplayOutputId, KeyCombination>(this.UsbFocusHotkeyPerDisplayOutput) // copy
                : null;
            return obj;
        }
    }
}
