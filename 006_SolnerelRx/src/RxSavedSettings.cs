/*
 * Holds the receiver settings to persist: shared and receiver settings, the point-to-point flag
 * and an auto-login user name.
 */
using Solnerel.Types;

namespace Solnerel.Rx
{
	class RxSavedSettings
	{
		public CommonSettings CommonSettings { get; set; }
		public RxSettings RxSettings { get; set; }

		public bool IsPointToPointModeEnabled { get; set; }

		public string AutomaticLoginUserName { get; set; }
	}
}
