/*
 * Parameterless GET that returns details of the device's existing connections along with a
 * ResponseStatus.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/context/connections", "GET", Summary = "Retrieves detailed information about existing connections.")]
    public class RetrieveConnectionDetails : IReturn<RetrieveConnectionDetailsResponse>
    {
    }

    [DataContract]
    [Api("Response to the RetrieveConnectionDetails request.")]
    public class RetrieveConnectionDetailsResponse
    {
        /// <summary>
        /// Declared as an array, so one reply can carry several connections. No constructor sets
        /// it, so it is null unless the service assigns it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ConnectionDetails", Description = "Details about the current connection, if any.", AllowMultiple = true, IsRequired = true)]
        public ConnectionDetails[] ConnectionDetails { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
