/*
 * Carries the single flag for a PUT to /api/operation/rx/wan, answered with an
 * AggregateResultResponse.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Exclude(Feature.All) hides this request from ServiceStack's feature listings.
    /// </summary>
    [Exclude(Feature.All)]
    [Route("/api/operation/rx/wan", "PUT")]
    [Serializable]
    [DataContract]
    public class WanModeRequest : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public bool EnableWanMode { get; set; }        
    }
}
