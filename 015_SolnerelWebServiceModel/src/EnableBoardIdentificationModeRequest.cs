using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Requests the activation of the card identification mode (by flashing all leds on a transmitter board)
    /// </summary>
    [Route("/api/tx/identify_mode", "PUT", Summary="Activates identification mode on a transmitter board (card).")]
    [DataContract]
    public class EnableBoardIdentificationModeRequest : IReturn<ResultResponse>
    {
    }
}
