/*
 * Defines a POST endpoint that hands the device a debug control string, and a reply that carries a
 * single Result.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/command/DebugControlString", "POST", Summary = "Creates a new debug configuration.")]
    public class ConfigureDebugControlRequest : IReturn<ConfigureDebugControlResponse>
    {
        /// <summary>
        /// This is a plain string at this layer and nothing here checks its format, so an empty or
        /// null value reaches the service exactly as sent.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ControlString", Description = "Debug control string.", IsRequired = true)]
        public string ControlString { get; set; }
    }

    [DataContract]
    [Api("Response to the ConfigureDebugControlRequest request.")]
    public class ConfigureDebugControlResponse
    {
        [DataMember]
        [ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
        public Result Result { get; set; }
    }
}
