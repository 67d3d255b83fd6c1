/*
 * Response for GetAllRemoteSyslogConfigurationsRequest, listing each remote syslog configuration.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    public class GetAllRemoteSyslogConfigurationsResponse
    {
        [DataMember]
        public IEnumerable<RemoteSyslogConfiguration> Configurations { get; set; }
        /// <summary>
        /// ServiceStack fills this with error details when the request fails.
        /// </summary>
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
