/*
 * Body-less POST that reboots the device, answered with a ResultResponse.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/command/reboot", "POST", Summary = "Reboots the device.")]
    public class RebootRequest : IReturn<ResultResponse>
    {
    }
}
