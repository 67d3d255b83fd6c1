/*
 * Incremental fetch of the device context. A GET to /api/context sends six mark counters and
 * receives the device Context with a ResponseStatus. The route has no path placeholders, so
 * ServiceStack binds the marks from the query string. Each call depends on the previous one: the
 * caller feeds the marks it last received back into the next request.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/context", "GET", Summary = "Retrieves the context of the device.", Notes = "When performing this request for the first time on a device, fill all the mark counters with 0. On subsequent requests, populate the marks with those obtained in the previous response.")]
    public class RetrieveContext : IReturn<RetrieveContextResponse>
    {
        /// <summary>
        /// A long already defaults to 0, so these assignments restate the first-request state. A
        /// new RetrieveContext is treated as a first request until the caller copies marks in from
        /// an earlier response.
        /// </summary>
        public RetrieveContext()
        {
            BootMark = 0;
            CommonInfoMark = 0;
            InfoMark = 0;
            CommonSettingsMark = 0;
            SettingsMark = 0;
            StatisticsMark = 0;
        }

        /// <summary>
        /// Each mark pairs with one section of Context. For example, a caller that already holds
        /// common settings sends their mark in CommonSettingsMark but can still send 0 in the other
        /// marks.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BootMark", Description = "Mark of the device boot last received, or 0.", IsRequired = true)]
        public long BootMark { get; set; }

        [DataMember]
        [ApiMember(Name = "CommonInfoMark", Description = "Mark of the common device information (Context.CommonInformation) last received, or 0.", IsRequired = true)]
        public long CommonInfoMark { get; set; }

        [DataMember]
        [ApiMember(Name = "InfoMark", Description = "Mark of the device information (Context.RxInformation or Context.TxInformation) last received, or 0.", IsRequired = true)]
        public long InfoMark { get; set; }

        [DataMember]
        [ApiMember(Name = "CommonSettingsMark", Description = "Mark of the common device settings (Context.CommonSettings) last received, or 0.", IsRequired = true)]
        public long CommonSettingsMark { get; set; }

        /// <summary>
        /// InfoMark and SettingsMark cover the receiver-or-transmitter specific sections, while the
        /// Common marks cover the parts shared by both device kinds.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SettingsMark", Description = "Mark of the settings last received, or 0.", IsRequired = true)]
        public long SettingsMark { get; set; }

        [DataMember]
        [ApiMember(Name = "StatisticsMark", Description = "Mark of the statistics last received, or 0.", IsRequired = true)]
        public long StatisticsMark { get; set; }
    }

    [DataContract]
    [Api("Response to the RetrieveContext request.")]
    public class RetrieveContextResponse
    {
        [DataMember]
        [ApiMember(Name = "Context", Description = "Device context.", IsRequired = true)]
        public Context Context { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
