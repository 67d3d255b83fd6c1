/*
 * Bulk read of remote syslog configurations: the GET returns a collection plus a ResponseStatus,
 * the same collection shape that RemoteSyslogConfigurationsRequest sends by PUT on this route.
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
    [Route("/api/command/syslog/remote/processes", "GET")]
    [ssDataAnnotations.Exclude(Feature.All)]

    [DataContract]
    public class GetAllRemoteSyslogConfigurationsRequest : IReturn<GetAllRemoteSyslogConfigurationsResponse>
    {
    }

    [Serializable]
    [DataContract]
    public class GetAllRemoteSyslogConfigurationsResponse
    {
        [DataMember]
        public IEnumerable<RemoteSyslogConfiguration> Configurations { get; set; }
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
