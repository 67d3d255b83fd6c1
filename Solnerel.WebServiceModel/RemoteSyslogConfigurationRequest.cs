/*
 * PUT that writes one remote syslog configuration, the shape GetRemoteSyslogConfigurationRequest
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
    [Route("/api/command/syslog/remote", "PUT")]
    [ssDataAnnotations.Exclude(Feature.All)]

    [DataContract]
    public class RemoteSyslogConfigurationRequest : IReturn<ResultResponse>
    {
        [DataMember]
        public RemoteSyslogConfiguration Configuration { get; set; }
    }
}
