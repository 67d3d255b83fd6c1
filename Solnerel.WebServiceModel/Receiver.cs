/*
 * Holds two receiver-side write requests. One updates a stored aggregation configuration addressed
 * by identifier. The other switches the receiver from its current transmitter to another one,
 * given by address and serial number. The aggregation update answers with a plain ResultResponse,
 * while the switch answers with the device Context after the change plus an AggregateResult, so
 * the caller sees the new state in one round trip.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    #region Aggregation handling

    /// <summary>
    /// The {AggregationId} placeholder in the route binds to the AggregationId property, so the
    /// identifier comes from the URL path. As the Notes say, a successful reply does not mean the
    /// device already runs with the new mapping.
    /// </summary>
    [Route("/api/rx/aggregations/{AggregationId}", "PUT",
    Summary = "Updates an aggregation configuration on a receiver.",
    Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.")]
    [Serializable]
    [DataContract]
    public class UpdateAggregationRequest : IReturn<ResultResponse>
    {
        [DataMember]
        [ApiMember(Name = "AggregationId", Description = "Identifier of the aggregation configuration to retrieve.",
            IsRequired = true)]
        public string AggregationId { get; set; }
        [DataMember]
        [ApiMember(Name = "Name", Description = "Name of the aggregation configuration.",
            IsRequired = true)]
        public string Name { get; set; }
        [DataMember]
        [ApiMember(Name = "Mapping", Description = "The connection mapping of the aggregated configuration to update.",
            IsRequired = true)]
        public ConnectionMapping Mapping { get; set; }
    }   
    #endregion

    #region Connection change

    /// <summary>
    /// Response to the ModifyConnectionToTx request.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the ModifyConnectionToTx request.")]
    public class ModifyConnectionToTxResponse
    {
        [DataMember]
        [ApiMember(Name = "Context", Description = "Device context once the connection change is processed.", 
            IsRequired = true)]
        public Context Context { get; set; }


        [DataMember]
        [ApiMember(Name = "Result",
                   Description = "Aggregate result of the operation",
                   IsRequired = true)]
        public AggregateResult Result { get; set; }


        /// <summary>
        /// ServiceStack sets this with the error details when the handler throws, so check it
        /// before reading Context or Result.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }

    }

    /// <summary>
    /// Request to modify the connection of a receiver to an already-connected transmitter.
    /// </summary>
    [Route("/api/rx/connect/switch", "PUT",
    Summary = "Modifies the connection of the receiver from an already-connected transmitter to another transmitter.")]
    [Serializable]
    [DataContract]
    public class ModifyConnectionToTx : IReturn<ModifyConnectionToTxResponse>
    {
        /// <summary>
        /// Address and SerialNumber are plain strings, and nothing in this DTO checks their format,
        /// so an empty or malformed value reaches the service as sent.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Address", 
                   Description = "IP address of the new transmitter.",
                   IsRequired = true)]
        public string Address { get; set; }

        [DataMember]
        [ApiMember(Name = "SerialNumber", 
                   Description = "Serial number of the new transmitter.",
                   IsRequired = true)]
        public string SerialNumber { get; set; }
    }
    #endregion
    
}
