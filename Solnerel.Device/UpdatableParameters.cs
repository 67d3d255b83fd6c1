/*
 * Groups the update options, connection information and dynamic connection parameters that travel
 * together, and formats them for logs.
 */
using Solnerel.Types;

namespace Solnerel.Device
{
	public class UpdatableParameters
	{
		public AVPresentGroupUpdateOptions AVPGUpdateOptions { get; set; }
		public ConnectionInformations ConnectionInformations { get; set; }
		public ConnectionDynamicParameters ConnectionDynamicParameters { get; set; }

		public override string ToString()
		{
			// A missing section prints as Name = none, and each section goes on its own line after
			// a ---> marker.
			return $"{GetType().Name}: " +
				$"{nameof(AVPGUpdateOptions)} = {AVPGUpdateOptions} " +
				$"\r\n--->{ConnectionDynamicParameters?.ToString() ?? $"{nameof(ConnectionDynamicParameters)} = none"}" +
				$"\r\n--->{ConnectionInformations?.ToString() ?? $"{nameof(ConnectionInformations)} = none"}";
		}

	}

}
