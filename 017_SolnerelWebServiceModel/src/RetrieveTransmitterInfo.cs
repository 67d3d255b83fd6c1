/*
 * Defines GET /api/context/info/tx, the transmitter-only part of the combined info route: an empty
 * request typed through IReturn to a response holding just TxInformation and the response status.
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
    [Route("/api/context/info/tx", "GET", Summary = "Obtains the part of the information specific to transmitters.")]
    public class RetrieveTransmitterInfo : IReturn<RetrieveTransmitterInfoResponse>
    {
    }

    /// <summary>
    /// Response to the RetrieveTransmitterInfo request.
    /// </summary>
    [DataContract]
    [Api("Response to the RetrieveTransmitterInfo request.")]
    public class RetrieveTransmitterInfoResponse
    {
        [DataMember]
        [ApiMember(Name = "TxInformation", Description = "Information specific to transmitter.", IsRequired = true)]
        public TxInformation TxInformation { get; set; }

        /// <summary>
        /// Holds error details when the call fails.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
