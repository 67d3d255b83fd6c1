/*
 * Parameterless GET for the transmitter's fixed EDID settings, typed to return
 * RetrieveFixedEdidSettingsResponse.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/fixed_edid_settings", "GET", Summary = "Retrieves the fixed EDID settings of the transmitter.")]
    public class RetrieveFixedEdidSettingsRequest : IReturn<RetrieveFixedEdidSettingsResponse>
    {
    }
}
