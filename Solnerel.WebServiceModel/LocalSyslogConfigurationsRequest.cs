/*
 * PUT that writes several local syslog configurations at once, the collection
 * GetAllLocalSyslogConfigurationsRequest reads; unlike the single PUT it answers with an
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
    [Route("/api/command/syslog/local/processes", "PUT")]
    [ssDataAnnotations.Exclude(Feature.All)]

    [DataContract]
    public class LocalSyslogConfigurationsRequest : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public IEnumerable<LocalSyslogConfiguration> Configurations { get; set; }
    }
}
