using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Deactivates identification mode on the board (transmitter card).
    /// </summary>
    [Serializable]
    [Route("/api/tx/identify_mode", "DELETE", Summary = "Deactivates identification mode on a transmitter board (card).")]
    [DataContract]
    public class DisableBoardIdentificationModeRequest : IReturn<ResultResponse> { }
}
