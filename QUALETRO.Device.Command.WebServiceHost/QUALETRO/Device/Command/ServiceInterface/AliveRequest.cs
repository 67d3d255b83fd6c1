/*
 * Declares the field-less request for GET /api/command/alive, which is answered with a
 * ResultResponse.
 */
namespace QUALETRO.Device.Command.ServiceInterface
{
    using System.Runtime.Serialization;
    using Solnerel.WebServiceModel;
    using ServiceStack;
    using ServiceStack.DataAnnotations;
    using ServiceStack.Web;


    /// <summary>
    /// Exclude(Feature.All) keeps this DTO out of ServiceStack's metadata and other features.
    /// </summary>
    [Route("/api/command/alive", HttpMethods.Get,
        Summary = "Simple command to test whether the web server is up and running.")]
    [Exclude(Feature.All)]
    [DataContract]
    public class AliveRequest : IReturn<ResultResponse>
    {
        // Nothing.
    }
}
