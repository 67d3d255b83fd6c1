/*
 * Body-less PUT that turns on identification mode, answered with a ResultResponse; a DELETE on the
 * same path undoes it.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/tx/identify_mode", "PUT", Summary = "Activates identification mode on a transmitter board (card).")]
    public class EnableBoardIdentificationModeRequest : IReturn<ResultResponse>
    {
    }
}
