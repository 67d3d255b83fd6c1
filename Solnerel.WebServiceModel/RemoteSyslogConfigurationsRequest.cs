/*
 * PUT that writes several remote syslog configurations at once, the collection
 * GetAllRemoteSyslogConfigurationsRequest reads; unlike the single PUT it answers with an
 * AggregateResultResponse rather than a ResultResponse.
 */
using System;
using ServiceStack;
using Solnerel.Types;
using ssDataAnnotations = ServiceStack.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Solnerel.WebServiceModel
{
    [Serializable]
    [Route("/api/command/syslog/remote/processes", "PUT")]
    [ssDataAnnotations.Exclude(Feature.All)]

    [DataContract]
    public class RemoteSyslogConfigurationsRequest : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public IEnumerable<RemoteSyslogConfiguration> Configurations { get; set; }
    }
}
