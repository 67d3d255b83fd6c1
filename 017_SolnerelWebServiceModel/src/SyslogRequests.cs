/*
 * Internal syslog configuration endpoints, each hidden from ServiceStack's metadata and feature
 * listings by Exclude(Feature.All). Local and remote configurations have parallel request sets: a
 * bulk PUT and a bulk GET on a path ending in /processes, a single GET keyed by DeviceProcess, and
 * a single PUT. Bulk PUTs reply with AggregateResultResponse and single PUTs with ResultResponse.
 * Single GETs return the configuration object itself, with no ResponseStatus wrapper. Requests
 * that share a path are told apart by HTTP verb.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/command/syslog/local/processes", "PUT")]
    public class LocalSyslogConfigurationsRequest : IReturn<AggregateResultResponse>
    {
        /// <summary>
        /// Declared as IEnumerable with no initialiser, so a request that omits this member is
        /// bound with null rather than an empty sequence.
        /// </summary>
        [DataMember]
        public IEnumerable<LocalSyslogConfiguration> Configurations { get; set; }
    }

    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/command/syslog/remote/processes", "PUT")]
    public class RemoteSyslogConfigurationsRequest : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public IEnumerable<RemoteSyslogConfiguration> Configurations { get; set; }
    }

    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/command/syslog/local/processes", "GET")]
    public class GetAllLocalSyslogConfigurationsRequest : IReturn<GetAllLocalSyslogConfigurationsResponse>
    {
    }

    [DataContract]
    public class GetAllLocalSyslogConfigurationsResponse
    {
        /// <summary>
        /// Lists every local configuration; no constructor sets it, so an unassigned reply
        /// serializes it as null.
        /// </summary>
        [DataMember]
        public IEnumerable<LocalSyslogConfiguration> Configurations { get; set; }

        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/command/syslog/remote/processes", "GET")]
    public class GetAllRemoteSyslogConfigurationsRequest : IReturn<GetAllRemoteSyslogConfigurationsResponse>
    {
    }

    [DataContract]
    public class GetAllRemoteSyslogConfigurationsResponse
    {
        [DataMember]
        public IEnumerable<RemoteSyslogConfiguration> Configurations { get; set; }

        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/command/syslog/local", "GET")]
    public class GetLocalSyslogConfigurationRequest : IReturn<LocalSyslogConfiguration>
    {
        /// <summary>
        /// The route has no placeholder, so on this GET the DeviceProcess value is bound from the
        /// query string and selects which process's configuration comes back.
        /// </summary>
        [DataMember]
        public DeviceProcess Process { get; set; }
    }

    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/command/syslog/remote", "GET")]
    public class GetRemoteSyslogConfigurationRequest : IReturn<RemoteSyslogConfiguration>
    {
        /// <summary>
        /// Same binding as the local lookup: DeviceProcess comes from the query string and selects
        /// a single remote configuration.
        /// </summary>
        [DataMember]
        public DeviceProcess Process { get; set; }
    }

    /// <summary>
    /// PUT on the same path as the single local GET. The verb selects this class, and the body
    /// carries one complete configuration.
    /// </summary>
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/command/syslog/local", "PUT")]
    public class LocalSyslogConfigurationRequest : IReturn<ResultResponse>
    {
        [DataMember]
        public LocalSyslogConfiguration Configuration { get; set; }
    }

    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/command/syslog/remote", "PUT")]
    public class RemoteSyslogConfigurationRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Carries one complete remote configuration; the bulk counterpart on /processes replies
        /// with an AggregateResultResponse instead.
        /// </summary>
        [DataMember]
        public RemoteSyslogConfiguration Configuration { get; set; }
    }
}
