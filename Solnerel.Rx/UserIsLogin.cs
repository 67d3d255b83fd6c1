/*
 * Immutable event data for user session changes: one type reports a completed logon with its
 * automatic-logon and auto-reconnect flags, and the other reports a logout and whether it was
 * manual.
 */
using System;
using Gtk;

namespace Solnerel.Rx
{
	public class UserIsLoggedOnEventArgs : EventArgs
	{
		public UserIsLoggedOnEventArgs(string userName, bool isAutomaticLogon, bool autoReconnect)
		{
			UserName = userName;
			IsAutomaticLogon = isAutomaticLogon;
			AutoReconnect = autoReconnect;
		}

		public string UserName { get; }
		public bool IsAutomaticLogon { get; }
		public bool AutoReconnect { get; }
	}

	public class UserIsLoggingOutEventArgs : EventArgs
	{
		public UserIsLoggingOutEventArgs(string userName, bool manualLogout)
		{
			UserName = userName;
			ManualLogout = manualLogout;
		}

		public string UserName { get; }
		public bool ManualLogout { get; }
	}
}
