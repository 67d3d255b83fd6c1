using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Gets all the remote syslog configurations.
    /// </summary>
    [Route("/api/command/syslog/remote/processes", "GET")]
    [Exclude(Feature.All)]
    [DataContract]
    public class GetAllRemoteSyslogConfigurationsRequest : IReturn<GetAllRemoteSyslogConfigurationsResponse>
    {
    }
}
