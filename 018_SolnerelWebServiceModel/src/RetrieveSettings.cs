using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves the settings from a receiver or transmitter.
    /// </summary>
    [Serializable]
    [Route("/api/context/settings", "GET", Summary = "Retrieves the settings from a receiver or a transmitter.")]
    [DataContract]
    public class RetrieveSettings : IReturn<RetrieveSettingsResponse> { }
}
