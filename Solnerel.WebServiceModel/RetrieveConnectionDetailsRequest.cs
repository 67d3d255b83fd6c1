using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves detailed information about the connections of a receiver.
    /// </summary>
    [Serializable]
    [Route("/api/context/connections", "GET", Summary = "Retrieves detailed information about existing connections.")]
    [DataContract]
    public class RetrieveConnectionDetails : IReturn<RetrieveConnectionDetailsResponse> { }

    /// <summary>
    /// Response to the RetrieveConnectionDetails request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveConnectionDetails request.")]
    [DataContract]
    public class RetrieveConnectionDetailsResponse
    {
        /// <summary>
        /// Information about the current connection, if any.
        /// </summary>
        [ApiMember(Name = "ConnectionDetails", Description = "Details about the current connection, if any.", AllowMultiple = true, IsRequired = true)]
        [DataMember]
        public ConnectionDetails[] ConnectionDetails { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
