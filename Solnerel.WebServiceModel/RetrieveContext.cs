using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response to the RetrieveContext request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveContext request.")]
    [DataContract]
    public class RetrieveContextResponse
    {
        /// <summary>
        /// The context
        /// </summary>
        [ApiMember(Name = "Context", Description = "Device context.", IsRequired = true)]
        [DataMember]
        public Context Context { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Retrieves the entire context (settings + statistics) of the device.
    /// </summary>
    /// <remarks>
    /// When performing this request for the first time on a device, fill all 
    /// the mark counters with 0. On subsequent request, populate the marks 
    /// with those obtained in the previous response.
    /// </remarks>
    [Serializable]
    [Route("/api/context", "GET", Summary = "Retrieves the context of the device.", Notes = "When performing this request for the first time on a device, fill all the mark counters with 0. On subsequent requests, populate the marks with those obtained in the previous response.")]
    [DataContract]
    public class RetrieveContext : IReturn<RetrieveContextResponse>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public RetrieveContext()
        {
            // Every mark starts at 0, which by contract means "nothing received yet" and asks the
            // device for the full context. On later polls the client copies back the marks from
            // the previous response, so that only the parts whose mark changed need to be resent.
            // A new BootMark shows that the device rebooted.
            BootMark = 0;
            // Tracks Context.CommonInformation.
            CommonInfoMark = 0;
            // Tracks Context.RxInformation or Context.TxInformation, whichever applies to the
            // device.
            InfoMark = 0;
            // Tracks Context.CommonSettings, separately from the device-specific settings.
            CommonSettingsMark = 0;
            // Tracks the settings specific to the receiver or transmitter.
            SettingsMark = 0;
            // Changes whenever the statistics are replaced by a newer set.
            StatisticsMark = 0;
            // Tracks the EDIDs. Leaving it at 0 asks for them again.
            EDIDsMark = 0;
        }

        /// <summary>
        /// Mark of the device boot.
        /// </summary>
        [ApiMember(Name = "BootMark", Description = "Mark of the device boot last received, or 0.", IsRequired = true)]
        [DataMember]
        public long BootMark { get; set; }

        /// <summary>
        /// Mark of the CommonInfo.
        /// </summary>
        /// <remarks>
        /// When the general information of the receiver or transmitter 
        /// changes, the CommonInfoMark is changed.
        /// </remarks>
        [ApiMember(Name = "CommonInfoMark", Description = "Mark of the common device information (Context.CommonInformation) last received, or 0.", IsRequired = true)]
        [DataMember]
        public long CommonInfoMark { get; set; }

        /// <summary>
        /// Mark of the device information.
        /// </summary>
        /// <remarks>
        /// When the information of the receiver or transmitter changes, the 
        /// InfoMark is changed.
        /// </remarks>
        [ApiMember(Name = "InfoMark", Description = "Mark of the device information (Context.RxInformation or Context.TxInformation) last received, or 0.", IsRequired = true)]
        [DataMember]
        public long InfoMark { get; set; }

        /// <summary>
        /// Mark of CommonSettings.
        /// </summary>
        /// <remarks>
        /// When a the settings of the receiver or transmitter are modified by 
        /// any means, the SettingsMark is changed.
        /// </remarks>
        [ApiMember(Name = "CommonSettingsMark", Description = "Mark of the common device settings (Context.CommonSettings) last received, or 0.", IsRequired = true)]
        [DataMember]
        public long CommonSettingsMark { get; set; }

        /// <summary>
        /// Mark of the settings.
        /// </summary>
        /// <remarks>
        /// When the settings of the receiver or transmitter are modified by 
        /// any means, the SettingsMark is changed.
        /// </remarks>
        [ApiMember(Name = "SettingsMark", Description = "Mark of the settings last received, or 0.", IsRequired = true)]
        [DataMember]
        public long SettingsMark { get; set; }

        /// <summary>
        /// Mark of the statistics.
        /// </summary>
        /// <remarks>
        /// When previous statistics have been replaced by new ones, the 
        /// StatisticsMark is changed.
        /// </remarks>
        [ApiMember(Name = "StatisticsMark", Description = "Mark of the statistics last received, or 0.", IsRequired = true)]
        [DataMember]
        public long StatisticsMark { get; set; }

        /// <summary>
        /// Mark of the EDIDs.
        /// </summary>
        [ApiMember(Name = "EDIDsMark", Description = "Mark of the EDIDs last received, or 0.", IsRequired = true)]
        [DataMember]
        public long EDIDsMark { get; set; }
    }
}
