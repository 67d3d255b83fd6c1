using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response to the ConfigureDebugControlRequest request.
    /// </summary>
    [DataContract][Api(Description="Response to the ConfigureDebugControlRequest request.")]
    public class ConfigureDebugControlResponse
    {
        /// <summary>
        /// Result of the operation.
        /// </summary>
        [DataMember][ApiMember(Name="Result", Description="Result of the operation.", IsRequired=true)]
        public Result Result { get; set; }
    }
}
