using System;

namespace Solnerel.Device.XDirect
{
	/// <summary>
	/// An open session on the low-level library (see <see cref="NativeMethods.Xmsl_CreateSession"/>); the
	/// XDirect modules are created in it.
	/// </summary>
	public class XSession
	{
		/// <summary>Name shown for a module or link that was given none.</summary>
		public const string DefaultModuleName = "(unnamed)";

		/// <summary>When true, the XDirect calls log their duration (set by the device from its configuration).</summary>
		public static bool EnableTimingLogging { get; internal set; }

		/// <summary>Interval between two reads of a module's buffer count while waiting for its data.</summary>
		public static TimeSpan ModuleBufferCountSamplingInterval { get; set; } = TimeSpan.FromMilliseconds(10);

		public XSession(IntPtr handle)
		{
			Handle = handle;
		}

		/// <summary>Session handle returned by the low-level library.</summary>
		public IntPtr Handle { get; }
	}
}
