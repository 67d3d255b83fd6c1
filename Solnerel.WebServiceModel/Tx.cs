/*
 * Declares the GET contracts specific to transmitters: information, settings and statistics. Each
 * is an empty request routed under /api/context and paired with a response that holds one
 * transmitter-only object plus ResponseStatus. They mirror the receiver requests in Rx.cs, whose
 * responses live in WebServiceModel.cs, so code serving both device types picks the pair that
 * matches the device it talks to. The settings read uses the same path that
 * UpdateTransmitterSettings sends its PUT to.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Carries only the transmitter part of the device information, with no common part alongside.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the RetrieveTransmitterInfo request.")]
    public class RetrieveTransmitterInfoResponse
    {
        [DataMember]
        [ApiMember(Name = "TxInformation", 
                    Description = "Information specific to transmitter.", 
                    IsRequired = true)]
        public TxInformation TxInformation { get; set; }


        /// <summary>
        /// When handling fails, ServiceStack fills this and TxInformation stays unset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
        
    }

    /// <summary>
    /// Retrieves the part of the information specific to transmitters.
    /// </summary>
    [Route("/api/context/info/tx", "GET",
    Summary = "Obtains the part of the information specific to transmitters.")]
    [Serializable]
    [DataContract]
    public class RetrieveTransmitterInfo : IReturn<RetrieveTransmitterInfoResponse>
    {
    }

    /// <summary>
    /// Response of the RetrieveTransmitterSettings request.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response of the RetrieveTransmitterSettings request.")]
    public class RetrieveTransmitterSettingsResponse
    {
        /// <summary>
        /// The same TxSettings type that UpdateTransmitterSettings sends with PUT to this route, so
        /// a value read here can be edited and sent back.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TxSettings",
                    Description = "Settings specific to the transmitter.",
                    IsRequired = true)]
        public TxSettings TxSettings { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }

    }

    /// <summary>
    /// Retrieves the part of the settings specific to transmitters.
    /// </summary>
    [Route("/api/context/settings/tx", "GET",
    Summary = "Obtain the part of the settings specific to transmitters.")]
    [Serializable]
    [DataContract]
    public class RetrieveTransmitterSettings : IReturn<RetrieveTransmitterSettingsResponse>
    {
    }

    /// <summary>
    /// Response to the RetrieveTransmitterStatistics request.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the RetrieveTransmitterStatistics request.")]
    public class RetrieveTransmitterStatisticsResponse
    {
        /// <summary>
        /// Holds only the statistics specific to the transmitter. The general samples come from
        /// RetrieveStatistics in Statistics.cs.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TxStatistics",
                    Description = "Statistics specific to the transmitter.",
                    IsRequired = true)]
        public TxStatistics TxStatistics { get; set; }

        /// <summary>
        /// Check this before TxStatistics, which stays unset on failure.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }

    }

    /// <summary>
    /// Retrieves the part of the statistics specific to the transmitter.
    /// </summary>
    [Route("/api/context/statistics/tx", "GET",
    Summary = "Retrieves the part of the statistics specific to the transmitter.")]
    [Serializable]
    [DataContract]
    public class RetrieveTransmitterStatistics : IReturn<RetrieveTransmitterStatisticsResponse>
    {
    }
}
