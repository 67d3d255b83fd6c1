using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;
namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Data transfer object for method RetrieveLocalConsoleModeRequest.
    /// Remote retrieval of local console mode settings.
    /// This request has been made obsolete with ServerVersion 3.2 because the actual input is representative
    /// of the same piece of information while being more accurate.
    /// </summary>
    [Route("/api/context/settings/tx/local_console/mode", "GET",
        Summary = "Remote retrieval of local console mode settings.")]
    [DataContract]
    public class RetrieveLocalConsoleModeRequest : IReturn<LocalConsoleModeResponse>
    {
    }

    /// <summary>
    /// Data transfer object for method UpdateLocalConsoleModeRequest.
    /// Remote set or get local console mode.
    /// </summary>
    [Route("/api/context/settings/tx/local_console/mode", "PUT",
        Summary = "Set or get local console mode.")]
    [DataContract]
    public class UpdateLocalConsoleModeRequest : IReturn<LocalConsoleModeResponse>
    {
        /// <summary>
        /// Mode of the local console. Null to get mode without changing it.
        /// </summary>
        /// <value>The mode.</value>
        [ApiAllowableValues("mode", typeof (LocalConsoleModeId))]
        [ApiMember(Name = "Mode", Description = "Mode of the local console.", IsRequired = true)]
        [DataMember]
        public LocalConsoleModeId? Mode { get; set; }
    }


}
