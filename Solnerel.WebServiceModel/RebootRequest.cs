using System;
using ServiceStack;
using System.Runtime.Serialization;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Reboots the device.
    /// </summary>
    [Serializable]
    [Route("/api/command/reboot", "POST", Summary = "Reboots the device.")]
    [DataContract]
    public class RebootRequest : IReturn<ResultResponse> { }
}
