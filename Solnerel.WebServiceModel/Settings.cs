/*
 * Defines the PUT contracts that change device settings at several granularities. One request
 * sends the whole settings (common, receiver and transmitter parts). Others send only the friendly
 * name, the receiver part, the common part, the transmitter part, or fixed EDIDs per display port.
 * Each request is paired with its response class through IReturn, which lets a typed ServiceStack
 * client know what comes back. Most responses report an AggregateResult and the friendly-name
 * response a single Result. Only UpdateSettingsResponse also returns the resulting device Context.
 */
using Solnerel.Types;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Solnerel.WebServiceModel
{
    #region Settings handling

    /// <summary>
    /// Response to the UpdateSettings request.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the UpdateSettings request.")]
    public class UpdateSettingsResponse
    {
        /// <summary>
        /// Unlike UpdateFriendlyNameResponse, the result here is an AggregateResult, which fits a
        /// request that can carry up to three settings parts.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Aggregated result of the operation.",
            IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Returning the post-update context spares the client a follow-up RetrieveSettings call to
        /// see what the device now holds.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Context", Description = "Device context once the operation is completed.",
            IsRequired = true)]
        public Context Context { get; set; }

        /// <summary>
        /// ServiceStack fills this when the handler throws, and Result and Context are then left
        /// unset, so read this first.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus",
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Request to update device settings.
    /// </summary>
    [Route("/api/context/settings", "PUT",
    Summary = "Updates the settings of the receiver or transmitter.")]
    [Serializable]
    [DataContract]
    public class UpdateSettings : IReturn<UpdateSettingsResponse>
    {
        /// <summary>
        /// The only part every device needs, so it is marked required, while the two
        /// device-specific parts below are not.
        /// </summary>
        [DataMember]
        [ApiMember(Name="CommonSettings", Description = "Part of the settings common to receivers and transmitters.",
            IsRequired = true)]
        public CommonSettings CommonSettings { get; set; }

        /// <summary>
        /// A transmitter sends CommonSettings plus TxSettings and leaves this null or omits it. A
        /// receiver does the opposite and leaves TxSettings out.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RxSettings", Description = "Part of the settings specific to receivers. 'Null' or missing for transmitters.",
            IsRequired = false)]
        public RxSettings RxSettings { get; set; }

        [DataMember]
        [ApiMember(Name = "TxSettings", Description = "Part of the settings specific to transmitters. 'Null' or missing for receivers.",
            IsRequired = false)]
        public TxSettings TxSettings { get; set; }
    }
    #endregion

    #region Change name handling

    /// <summary>
    /// Response to the UpdateFriendlyName request
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the UpdateFriendlyName request")]
    public class UpdateFriendlyNameResponse
    {
        /// <summary>
        /// A single Result rather than an AggregateResult, since the request changes one value
        /// only.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result",
                   Description = "Result of the operation.",
                   IsRequired = true)]
        public Result Result { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
        
    }

    /// <summary>
    /// Request to change the friendly name of a receiver or a transmitter
    /// </summary>
    [Route("/api/context/settings/common/friendly_name", "PUT",
        Summary = "Updates the friendly name of the receiver or transmitter.")]
    [Serializable]
    [DataContract]
    public class UpdateFriendlyName : IReturn<UpdateFriendlyNameResponse>            
    {
        /// <summary>
        /// A plain string. This DTO puts no limit on its length and does not reject an empty or
        /// null name, so any such check is left to whatever handles the request.
        /// </summary>
        [DataMember]
        [ApiMember(Name="FriendlyName", Description = "Friendly name of the device.",
            IsRequired = true)]
        public string FriendlyName { get; set; }
    }
    #endregion

    #region Receiver settings handling

    /// <summary>
    /// Response to the UpdateReceiverSettings request.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the UpdateReceiverSettings request.")]
    public class UpdateReceiverSettingsResponse
    {
        /// <summary>
        /// Unlike UpdateSettingsResponse, no Context comes back. A client that needs the applied
        /// receiver settings reads them again with RetrieveReceiverSettings, a GET on the same
        /// path.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Aggregated result of the operation.",
            IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Same ResponseStatus convention as the other responses: it is set on failure, leaving
        /// Result unset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus",
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Request to update the part of the settings specific to receivers.
    /// </summary>
    [Route("/api/context/settings/rx", "PUT",
        Summary = "Updates the part of the settings specific to receivers.")]
    [Serializable]
    [DataContract]
    public class UpdateReceiverSettings : IReturn<UpdateReceiverSettingsResponse>
    {
        [DataMember]
        [ApiMember(Name="RxSettings", Description = "Part of the settings specific to receivers.",
            IsRequired = true)]
        public RxSettings RxSettings { get; set; }
    }
    #endregion

    #region Fixed EDID handling

    
    /// <summary>
    /// Response to the UpdateFixedEdidSettingsRequest request.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the UpdateFixedEdidSettingsRequest request.")]
    public class UpdateFixedEdidSettingsResponse
    {
        /// <summary>
        /// Result of the operation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result",
                    Description = "Result of the operation.",
                    IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Set when handling fails, in which case Result is left unset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus",
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
    
    
    /// <summary>
    /// Updates the fixed EDID for multiple display ports.
    /// </summary>
    [Route("/api/fixed_edid_settings", "PUT",
        Summary = "Applies new EDID settings to the transmitter.")]
    [Serializable]
    [DataContract]
    public class UpdateFixedEdidSettingsRequest : IReturn<UpdateFixedEdidSettingsResponse>
    {
        /// <summary>
        /// Keys are display port indexes and values hold their EDID settings. Dictionary keys are
        /// unique, so each port appears at most once per request, and an empty dictionary names no
        /// port at all. In JSON the int keys travel as property names, so keys written as "0" and
        /// "2" address ports 0 and 2 only. Unlike the other settings routes in this file, this one
        /// sits outside /api/context/settings.
        /// </summary>
        [DataMember]
        [ApiMember(Name="EdidByDisplayPortIndex", Description = "EDID collection indexed by display port index. Only the EDIDs whose port index is specified in the collection will be updated. Byte array should be 'null' to change the EDID behavior to dynamic. Byte array should be 128 zeroes to represent the absence of a monitor.",
            IsRequired = true, AllowMultiple = true)]
        public Dictionary<int, EdidSettings> EdidByDisplayPortIndex { get; set; }
    }
    #endregion

    #region Common settings handling

    /// <summary>
    /// Response to the UpdateCommonSettings request.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the UpdateCommonSettings request.")]
    public class UpdateCommonSettingsResponse
    {
        /// <summary>
        /// Reports the outcome as an AggregateResult but, unlike UpdateSettingsResponse, returns no
        /// Context.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Aggregated result of the operation.",
            IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Set by ServiceStack on failure, as in the other responses here.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus",
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Request to update common settings.
    /// </summary>
    [Route("/api/context/settings/common", "PUT",
    Summary = "Updates the settings common to receivers and transmitters.")]
    [Serializable]
    [DataContract]
    public class UpdateCommonSettings : IReturn<UpdateCommonSettingsResponse>
    {
        /// <summary>
        /// Gets or sets the new settings common to receivers and transmitters.
        /// </summary>
        [DataMember]
        [ApiMember(Name="CommonSettings", Description = "Settings common to receivers and transmitters.",
            IsRequired = true)]
        public CommonSettings CommonSettings { get; set; }
    }
    #endregion
    
    #region Settings handling on a transmitter

    /// <summary>
    /// Response to the UpdateTransmitterSettings request.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the UpdateTransmitterSettings request.")]
    public class UpdateTransmitterSettingsResponse
    {
        /// <summary>
        /// Like the other narrow updates, this returns only an AggregateResult. To see what was
        /// applied, read the settings again with RetrieveTransmitterSettings, which is a GET on the
        /// same path.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Aggregated result of the operation.",
            IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Set when the request fails, and Result is then left unset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus",
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Update the transmitter part of the settings.
    /// </summary>
    [Route("/api/context/settings/tx", "PUT",
        Summary = "Updates the part of the settings specific to transmitters.")]
    [Serializable]
    [DataContract]
    public class UpdateTransmitterSettings : IReturn<UpdateTransmitterSettingsResponse>
    {
        /// <summary>
        /// The transmitter settings.
        /// </summary>
        [DataMember]
        [ApiMember(Name="TxSettings", Description = "Part of the settings specific to the transmitter.",
            IsRequired = true)]
        public TxSettings TxSettings { get; set; }
    }   
    #endregion
}
