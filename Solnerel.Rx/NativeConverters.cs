/*
 * Converts hotkeys between KeyCombination objects and packed uint codes, where the low byte is the
 * key and bits 8–15 carry modifier flags. The uint[] results feed rx_SetHotkeys. The
 * HotKeysSettings overload lays the codes out in a fixed order that the receiver's hotkey list
 * follows.
 */
using System.Linq;
using Solnerel.Types;
using log4net;

namespace Solnerel.Rx
{
	static class NativeConverters
	{
		static readonly Utilities.Device.Log4NetExt Log = new Utilities.Device.Log4NetExt (LogManager.GetLogger(typeof(NativeConverters)));

		public static KeyCombination ToManaged (this uint other)
		{
			// The mask keeps only bits 8–15 as modifier flags. For example, 0x0204 yields
			// modifiers 0x0200 and key 0x04.
			var deadKeys = (DeadKey)(other & 0xFF00u);
			var keyValue = other & 0xFFu;

			// The key occupies only the low byte, so a round trip holds only for Key values from 0
			// to 0xFF.
			var key = (Key)keyValue;
			var desiredDeadKeys = new System.Collections.Generic.HashSet<Key>();

			if (deadKeys.HasFlag (DeadKey.LeftControl)) desiredDeadKeys.Add(Key.LeftControl);
			if (deadKeys.HasFlag (DeadKey.LeftShift)) desiredDeadKeys.Add (Key.LeftShift);
			if (deadKeys.HasFlag (DeadKey.LeftAlt)) desiredDeadKeys.Add (Key.LeftAlt);
			if (deadKeys.HasFlag (DeadKey.LeftMeta)) desiredDeadKeys.Add (Key.LeftMeta);
			if (deadKeys.HasFlag (DeadKey.RightControl)) desiredDeadKeys.Add (Key.RightControl);
			if (deadKeys.HasFlag (DeadKey.RightShift)) desiredDeadKeys.Add (Key.RightShift);
			if (deadKeys.HasFlag (DeadKey.RightAlt)) desiredDeadKeys.Add (Key.RightAlt);
			if (deadKeys.HasFlag (DeadKey.RightMeta)) desiredDeadKeys.Add (Key.RightMeta);

			return new KeyCombination (key, desiredDeadKeys);
		}

		public static uint ToNative(this KeyCombination other)
		{
			uint native = (uint)(other.ActiveKey);

			// Dead keys other than the eight left and right modifiers fall through the switch
			// without adding a bit.
			foreach (var deadkey in other.DeadKeys) {
				switch (deadkey) {
				case Key.LeftControl:
					native |= (uint)DeadKey.LeftControl;
					break;
				case Key.LeftShift:
					native |= (uint)DeadKey.LeftShift;
					break;
				case Key.LeftAlt:
					native |= (uint)DeadKey.LeftAlt;
					break;
				case Key.LeftMeta:
					native |= (uint)DeadKey.LeftMeta;
					break;
				case Key.RightControl:
					native |= (uint)DeadKey.RightControl;
					break;
				case Key.RightShift:
					native |= (uint)DeadKey.RightShift;
					break;
				case Key.RightAlt:
					native |= (uint)DeadKey.RightAlt;
					break;
				case Key.RightMeta:
					native |= (uint)DeadKey.RightMeta;
					break;
				}
			}
			return native;
		}

		public static uint[] ToNative (this KeyCombination[] other)
		{
			uint[] native = new uint[other.Length];

			for (int index = 0; index < other.Length; index++) {
				native [index] = other [index].ToNative ();
			}

			return native;
		}

		public static uint[] ToNative (this HotKeysSettings other)
		{
 			// There is one slot per transmitter invoke plus one for OSDInvoke. With 3
 			// transmitters, for example, indexes 0–2 hold the invokes in dictionary Values order
 			// and index 3 holds OSDInvoke.
 			int keyCombinationLength = other.TransmitterInvokesByUuid.Count + 1;

			uint[] native = new uint[keyCombinationLength];

			for (int index = 0; index < other.TransmitterInvokesByUuid.Count; index++ )
			{
				native [index] = other.TransmitterInvokesByUuid.Values.ElementAt (index).ToNative ();
			}

			// Only the appended quick-view and per-output entries are filtered for null. The
			// transmitter invokes and OSDInvoke are converted as they are.
			native [keyCombinationLength - 1] = other.OSDInvoke.ToNative ();

			// The quick-view and per-output USB focus hotkeys follow: the receiver acts on them too.
			return native.Concat (new[] { other.OSDQuickInvoke }.Concat (other.UsbFocusHotkeyPerDisplayOutput.Values).Where (i => i != null).Select (i => i.ToNative ())).ToArray ();
		}
	}
}
