/*
 * Defines the replies to the three receiver GETs declared in Rx.cs: receiver information, settings
 * and statistics. Each reply wraps one receiver-only object next to a ResponseStatus, member for
 * member like the transmitter replies in Tx.cs, so code serving both device types can treat the
 * two sets alike.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    #region RetrieveReceiverInfo

    /// <summary>
    /// Response to the RetrieveReceiverInfo request
    /// </summary>
    /// 
    [DataContract]
    [ApiResponse(Description = "Response to the RetrieveReceiverInfo request.")]
    public class RetrieveReceiverInfoResponse
    {
        /// <summary>
        /// Left unset when the request fails, so check ResponseStatus first.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxInformation", 
                    Description = "Information specific to receiver.", 
                    IsRequired = true)]
        public RxInformation RxInformation { get; set; }


        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }  
    #endregion

    #region RetrieveReceiverSettings


    /// <summary>
    /// Response of the RetrieveReceiverSettings request.
    /// </summary>
    [DataContract]
    [ApiResponse(Description = "Response to the RetrieveReceiverSettings request.")]
    public class RetrieveReceiverSettingsResponse 
    {
        /// <summary>
        /// The same RxSettings type that UpdateReceiverSettings sends with PUT to
        /// /api/context/settings/rx, so a value read here can be edited and sent back.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxSettings", 
                    Description = "Settings specific to receiver.", 
                    IsRequired = true)]
        public RxSettings RxSettings { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }

    }
    #endregion

    #region RetrieveReceiverStatistics

    /// <summary>
    /// Response to the RetrieveReceiverStatistics request.
    /// </summary>
    [DataContract]
    [ApiResponse(Description = "Response to the RetrieveReceiverStatistics request.")]
    public class RetrieveReceiverStatisticsResponse 
    {
        /// <summary>
        /// Holds only the statistics specific to a receiver. The general samples come from
        /// RetrieveStatistics.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxStatistics", 
                    Description = "Statistics specific to a receiver.", 
                    IsRequired = true)]
        public RxStatistics RxStatistics { get; set; }

        /// <summary>
        /// ServiceStack sets this on failure, leaving RxStatistics unset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
        
    }
    #endregion
}
