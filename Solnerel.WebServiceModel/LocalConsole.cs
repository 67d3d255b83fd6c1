using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Method to retrieve the input source of the local console.
    /// </summary>
    [Route("/api/context/settings/tx/local_console/input_source", "GET",
        Summary = "Get the local console input source.")]
    public class RetrieveLocalConsoleInputSelectionRequest : IReturn<WebServiceModel.LocalConsoleInputSelectionResponse>
    {
    }
    
    /// <summary>
    /// Method to set the input source of the local console.
    /// </summary>
    [Route("/api/context/settings/tx/local_console/input_source", "PUT",
        Summary = "Set or get the local console input source.")]
    public class UpdateLocalConsoleInputSelectionRequest : IReturn<WebServiceModel.LocalConsoleInputSelectionResponse>
    {
        /// <summary>
        /// The local console input source.
        /// </summary>
        /// <value>The source of the local console.</value>
        [DataMember]
        [ApiAllowableValues("LocalConsoleInputSource", typeof (LocalConsoleInputSourceId))]
        [ApiMember(Name = "LocalConsoleInputSource", Description = "Source of the local console input.",
            IsRequired = true)]
        public LocalConsoleInputSourceId LocalConsoleInputSource { get; set; }
    }    
}
