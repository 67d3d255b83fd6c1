/*
 * Exposes one shared instance whose StreamEncrypted is true and whose RoutingScheme keeps its
 * default value.
 */
using Solnerel.Types;

namespace Solnerel.Rx
{
	internal class TxSettingsForcedForWanConnection
	{
		public static TxSettingsForcedForWanConnection Settings { get; } = new TxSettingsForcedForWanConnection();

		public bool StreamEncrypted { get; } = true;

		public RoutingScheme RoutingScheme { get; }

		private TxSettingsForcedForWanConnection()
		{
		}
	}
}
