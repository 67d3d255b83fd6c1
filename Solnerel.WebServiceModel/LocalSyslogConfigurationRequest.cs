/*
 * PUT that writes one local syslog configuration, the shape GetLocalSyslogConfigurationRequest
 * reads by GET on this route; the outcome comes back as a single Result.
 */
using System;
using ServiceStack;
using Solnerel.Types;
using ssDataAnnotations = ServiceStack.DataAnnotations;
using System.Runtime.Serialization;

namespace Solnerel.WebServiceModel
{
    [Serializable]
    [Route("/api/command/syslog/local", "PUT")]
    [ssDataAnnotations.Exclude(Feature.All)]

    [DataContract]
    public class LocalSyslogConfigurationRequest : IReturn<ResultResponse>
    {
        [DataMember]
        public LocalSyslogConfiguration Configuration { get; set; }
    }
}
