/*
 * Defines GET /api/context/info/rx, the receiver-only part of the combined info route: an empty
 * request typed through IReturn to a response holding just RxInformation and the response status.
 */
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Has no members, so nothing travels in the query string.
    /// </summary>
    [DataContract]
    [Route("/api/context/info/rx", "GET", Summary = "Obtains the part of the information specific to receivers.")]
    public class RetrieveReceiverInfo : IReturn<RetrieveReceiverInfoResponse>
    {
    }

    /// <summary>
    /// Response to the RetrieveReceiverInfo request.
    /// </summary>
    [DataContract]
    [Api("Response to the RetrieveReceiverInfo request.")]
    public class RetrieveReceiverInfoResponse
    {
        [DataMember]
        [ApiMember(Name = "RxInformation", Description = "Information specific to the receiver.", IsRequired = true)]
        public RxInformation RxInformation { get; set; }

        /// <summary>
        /// Holds error details when the call fails.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
