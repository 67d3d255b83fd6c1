/*
 * Response for GetAllLocalSyslogConfigurationsRequest, listing each local syslog configuration.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    public class GetAllLocalSyslogConfigurationsResponse
    {
        [DataMember]
        public IEnumerable<LocalSyslogConfiguration> Configurations { get; set; }
        /// <summary>
        /// ServiceStack fills this with error details when the request fails.
        /// </summary>
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
