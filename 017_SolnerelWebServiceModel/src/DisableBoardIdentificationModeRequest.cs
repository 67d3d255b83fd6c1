/*
 * Body-less DELETE request that turns off identification mode; a PUT on the same path turns it on.
 */
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/tx/identify_mode", "DELETE", Summary = "Deactivates identification mode on a transmitter board (card).")]
    public class DisableBoardIdentificationModeRequest : IReturn<ResultResponse>
    {
    }
}
