/*
 * Defines the GET /api/context/info message pair. The request is empty and is tied through IReturn
 * to its response, so typed ServiceStack clients know which type to deserialize. The response
 * carries common information plus either a receiver part or a transmitter part.
 */
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Has no members, so only the route path and the GET verb identify the operation.
    /// </summary>
    [DataContract]
    [Route("/api/context/info", "GET", Summary = "Retrieves the information from a receiver or transmitter.")]
    public class RetrieveInfo : IReturn<RetrieveInfoResponse>
    {
    }

    /// <summary>
    /// Response to the RetrieveInfo request.
    /// </summary>
    [DataContract]
    [Api("Response to the RetrieveInfo request.")]
    public class RetrieveInfoResponse
    {
        [DataMember]
        [ApiMember(Name = "CommonInformation", Description = "Information common to receivers and transmitters.", IsRequired = true)]
        public CommonInformation CommonInformation { get; set; }

        /// <summary>
        /// This is not required; a client tells the device kind by checking which of RxInformation
        /// and TxInformation is non-null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxInformation", Description = "Information specific to the receiver. Null for a transmitter.", IsRequired = false)]
        public RxInformation RxInformation { get; set; }

        [DataMember]
        [ApiMember(Name = "TxInformation", Description = "Information of the transmitter. Null for a receiver.", IsRequired = false)]
        public TxInformation TxInformation { get; set; }

        /// <summary>
        /// On failure ServiceStack puts the error details here, and the other members may then be
        /// unset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
