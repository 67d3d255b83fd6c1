using System.Linq;
using System.Runtime.Serialization;

using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// WAN Mode Request
    /// </summary>
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/rx/wan", "PUT")]
    public class WanModeRequest : IReturn<AggregateResultResponse>
    {
        /// <summary>
        /// Enable WAN mode.
        /// </summary>
        [DataMember]
        public bool EnableWanMode { get; set; }
    }
}
