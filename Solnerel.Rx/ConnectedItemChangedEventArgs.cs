/*
 * Event data pairing a connectable item with a flag for whether its connection was made
 * automatically, both fixed at construction.
 */
using System;
using Solnerel.ServiceInterface;

namespace Solnerel.Rx
{
	internal class ConnectedItemChangedEventArgs : EventArgs
	{
		public ConnectedItemChangedEventArgs(IConnectableItem item, bool automaticConnection)
		{
			Item = item;
			AutomaticConnection = automaticConnection;
		}

		public IConnectableItem Item { get; }
		public bool AutomaticConnection { get; }
	}
}
