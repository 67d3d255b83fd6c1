/*
 * GET request for the information shared by receivers and transmitters, returned as
 * CommonInformation together with a ResponseStatus.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/context/info/common", "GET", Summary = "Obtains the information common to receivers and transmitters.")]
    public class RetrieveCommonInfo : IReturn<RetrieveCommonInfoResponse>
    {
    }

    [DataContract]
    [Api("Response to the RetrieveCommonInfo request.")]
    public class RetrieveCommonInfoResponse
    {
        /// <summary>
        /// RetrieveContext describes Context.CommonInformation as this same common information.
        /// This route returns only that section, not a whole Context.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CommonInformation", Description = "Information common to a receiver and transmitter.", IsRequired = true)]
        public CommonInformation CommonInformation { get; set; }

        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
