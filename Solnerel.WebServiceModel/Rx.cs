/*
 * Declares receiver-facing requests. A PUT tells the receiver which device is commanding it,
 * identified by UUID and friendly name, and answers with a ResultResponse. Three GETs without a
 * body read the receiver part of the information, settings and statistics. Those GETs carry no
 * fields because the route alone selects what is read, and their response types are declared in
 * WebServiceModel.cs.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    #region IDs handling

    /// <summary>
    /// Sends the commanding device contact information to the receiver.
    /// </summary>
    [Route("/api/commanderinfo", "PUT",
    Summary = "Sends the commanding device contact information to the receiver.")]
    [DataContract]
    public class CommanderInformationRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Commanding device Universally Unique Identifier.
        /// </summary>
        [DataMember]
        [ApiMember(Name="CommanderDeviceUuid", Description = "Commanding device Universally Unique Identifier.",
            IsRequired = true)]
        public Guid CommanderDeviceUuid { get; set; }

        /// <summary>
        /// The friendly name of the commanding device.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CommanderDeviceFriendlyName", Description = "The friendly name of the commanding device.",
            IsRequired = true)]
        public String CommanderDeviceFriendlyName { get; set; }
    }

    #endregion

    #region RetrieveReceiverInfo handling

    /// <summary>
    /// An empty DataContract class serializes to an empty body, so only the route path tells the
    /// service what to return.
    /// </summary>
    [Route("/api/context/info/rx", "GET",
    Summary = "Obtains the part of the information specific to receivers.")]
    [DataContract]
    public class RetrieveReceiverInfo : IReturn<RetrieveReceiverInfoResponse>
    {
    }
    #endregion

    #region RetrieveReceiverSettings handling

    /// <summary>
    /// Returns only the receiver slice of what RetrieveSettings returns as a whole.
    /// </summary>
    [Route("/api/context/settings/rx", "GET",
    Summary = "Obtain the part of the settings specific to receivers.")]
    [DataContract]
    public class RetrieveReceiverSettings : IReturn<RetrieveReceiverSettingsResponse>
    {
    }
    #endregion

    #region RetrieveReceiverStatistics handling

    [Route("/api/context/statistics/rx", "GET",
    Summary = "Retrieves the part of the statistics specific to receivers.")]
    [DataContract]
    public class RetrieveReceiverStatistics : IReturn<RetrieveReceiverStatisticsResponse>
    {
    }
    #endregion
}
