/*
 * A receiver POSTs its UUID, as a plain string, to signal that it is alive, and the reply tells it
 * which KeepAliveAction to take.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Exclude(Feature.All) hides this DTO from ServiceStack's metadata features.
    /// </summary>
    [Route("/api/keepalive", "POST")]
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    public class RxKeepAliveRequest : IReturn<RxKeepAliveResponse>
    {
        [DataMember]
        public string RxUuid { get; set; }
    }

    [Serializable]
    [DataContract]
    public class RxKeepAliveResponse
    {
        /// <summary>
        /// When nothing sets it, this holds the enum's zero value.
        /// </summary>
        [DataMember]
        public KeepAliveAction ActionRequested { get; set; }
    }
}
