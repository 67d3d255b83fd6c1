using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    /// <summary>
    /// Retrieve network server information
    /// </summary>
    [Route("/api/operation/information/netservers", "GET")]
    [DataContract]
    public class RetrieveNetServersInformation : IReturn<RetrieveNetServersInformationResponse>
    {
        // No properties, a simple get request.
    }
}
