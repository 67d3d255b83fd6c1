/*
 * Bulk read of local syslog configurations: the GET returns a collection plus a ResponseStatus,
 * the same collection shape that LocalSyslogConfigurationsRequest sends by PUT on this route.
 */
using System;
using Solnerel.Types;
using ServiceStack;
using ssDataAnnotations = ServiceStack.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// No request fields; Exclude(Feature.All) hides it from ServiceStack metadata.
    /// </summary>
    [Serializable]
    [Route("/api/command/syslog/local/processes", "GET")]
    [ssDataAnnotations.Exclude(Feature.All)]

    [DataContract]
    public class GetAllLocalSyslogConfigurationsRequest : IReturn<GetAllLocalSyslogConfigurationsResponse>
    {
    }

    [Serializable]
    [DataContract]
    public class GetAllLocalSyslogConfigurationsResponse
    {
        [DataMember]
        public IEnumerable<LocalSyslogConfiguration> Configurations { get; set; }
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
