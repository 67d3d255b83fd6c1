/*
 * Carries a new network congestion control level in a PUT to its route, with a ResultResponse as
 * the declared reply type.
 */
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using Solnerel.WebServiceModel;
using Solnerel.Types;

namespace Solnerel.ServiceInterface.WebServiceModel
{
	[DataContract]
	[Exclude(Feature.All)]
	[Route("/api/operation/tx/network_congestion_control", "PUT")]
	public class UpdateNetworkCongestionControlLevelRequest : IReturn<ResultResponse>
	{
		[DataMember]
		public NetworkCongestionControlLevel NetworkCongestionControl { get; set; }
	}
}
