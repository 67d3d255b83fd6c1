using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    #region RetrieveLocalConsoleModeResponse
    /// <summary>
    /// DTO for local console mode
    /// </summary>
    /// <remarks>This response is deprecated since it s equivalent to the input source of the local console.</remarks>
    [DataContract]
    [Api(Description = "Response of the RetrieveLocalConsoleModeRequest or LocalConsoleModeRequest request." +
        "This response is deprecated since it s equivalent to the input source of the local console.")]
    public class LocalConsoleModeResponse
    {
        /// <summary>
        /// The Mode of the local console
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Mode", Description = "Local console mode.", IsRequired = true)]
        public LocalConsoleModeId? Mode { get; set; }
    }
    #endregion
    
#if SOLNEREL_WSM_LOCALCONSOLE_RESPONSE
    #region Local input source of the local console
    /// <summary>
    /// Response of the RetrieveLocalConsoleInputSelectionRequest or LocalConsoleInputSelectionRequest request.
    /// </summary>
    [DataContract]
    [Api(Description = "Response of the RetrieveLocalConsoleInputSelectionRequest or LocalConsoleInputSelectionRequest request.")]
    public class LocalConsoleInputSelectionResponse
    {
        /// <summary>
        /// Local console input source.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "LocalConsoleInputSource", Description = "Source of the local console input.",
            IsRequired = true)]
        public LocalConsoleInputSourceId? LocalConsoleInputSource { get; set; }
    }
    #endregion
#endif
}
