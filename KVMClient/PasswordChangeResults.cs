using System;

namespace KVMClient
{
	/// <summary>
	/// Results given by setting a new password
	/// </summary>
	[Flags]
	public enum PasswordChangeResults
	{
		/// <summary>
		/// No flag set means no outcome was recorded, which is distinct from Success. Because the
		/// type is a flags enum, a result can combine bits, for example Success together with
		/// InaccessibleDevicesExist gives 65, so test with HasFlag rather than equality.
		/// </summary>
		None = 0,
		
		/// <summary>
		/// It worked.  Unit kicks out.
		/// </summary>
		Success = 1,

		/// <summary>
		/// Failed provided existing password check.
		/// </summary>
		OldPasswordInvalid = 2,
		
		/// <summary>
		/// The new password is somehow invalid.
		/// </summary>
		NewPasswordInvalid = 4,
		
		/// <summary>
		/// The new password was absent.
		/// </summary>
		NewPasswordMissing = 8,
		
		/// <summary>
		/// PC-side, non-device credential save failure.
		/// </summary>
		FailedPCSide = 16,

		/// <summary>
		/// Failed to save the new password
		/// </summary>
		FailedDeviceSide = 32,
		
		/// <summary>
		/// New pw saved, but some units offline, thus won't be upgraded.
		/// </summary>
		InaccessibleDevicesExist = 64,

		/// <summary>
		/// Error message returned unit is already accessible
		/// </summary>
		DeviceAlreadyAccessible = 128,

		/// <summary>
		/// Cannot resolve address
		/// </summary>
		DeviceAddressUnknown = 256,

		/// <summary>
		/// Cannot authenticate with the device
		/// </summary>
		DeviceAccessDenied = 512,
	}
}
