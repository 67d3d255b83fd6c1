using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Requests the end of the active identification mode on a transmit card.
    /// </summary>
    [Route("/api/tx/identify_mode", "DELETE", Summary="Deactivates identification mode on a transmitter board (card).")]
    [DataContract]
    public class DisableBoardIdentificationModeRequest : IReturn<ResultResponse>
    {
    }
}
