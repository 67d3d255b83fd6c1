/*
 * Aggregation item with no behavior of its own; its constructor passes uuid, name, mapping and
 * transmitter parameters straight to the base class.
 */
using Solnerel.Device;
using Solnerel.Types;
using System.Collections.Generic;

namespace Solnerel.Rx
{
	internal class ConnectionItemVolatileAggregation : ConnectionItemAggregation
	{
		public ConnectionItemVolatileAggregation(string uuid, string name, ConnectionMapping mapping, IEnumerable<TransmitterConnectionParameters> transmitterConnectionParameters) : base(uuid, name, mapping, transmitterConnectionParameters)
		{
		}
	}
}
