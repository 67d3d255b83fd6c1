using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Creates a new debug configuration.
    /// </summary>
    [Route("/api/command/DebugControlString", "POST", Summary = "Creates a new debug configuration.")]
    [DataContract]
    public class ConfigureDebugControlRequest : IReturn<ConfigureDebugControlResponse>
    {
        /// <summary>
        /// The debug control string.
        /// </summary>
        [DataMember][ApiMember(Name = "ControlString", Description = "Debug control string.", IsRequired = true)]
        public string ControlString { get; set; }
    }
}
