using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Gets all the local syslog configurations.
    /// </summary>
    [Route("/api/command/syslog/local/processes", "GET")]
    [Exclude(Feature.All)]
    [DataContract]
    public class GetAllLocalSyslogConfigurationsRequest : IReturn<GetAllLocalSyslogConfigurationsResponse>
    {
    }
}
