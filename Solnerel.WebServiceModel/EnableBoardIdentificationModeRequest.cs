using System;
using Solnerel.Types;
using ServiceStack;
using System.Runtime.Serialization;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Makes the board (transmitter card) identify itself visually.
    /// </summary>
    [Serializable]
    [Route("/api/tx/identify_mode", "PUT", Summary = "Activates identification mode on a transmitter board (card).")]
    [DataContract]
    public class EnableBoardIdentificationModeRequest : IReturn<ResultResponse> { }
}
