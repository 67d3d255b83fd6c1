using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Retrieves the list of languages that are available on a receiver for the OSD and keyboards.
    /// </summary>
    [Route("/api/rx/languages_and_keyboards", "GET",  Summary = "Retrieves the list of languages available on a receiver for the OSD and the keyboards.")]
	[DataContract]
	public class RetrieveAllLanguagesAndKeyboardsRequest : IReturn<RetrieveAllLanguagesAndKeyboardsResponse>
	{
	}
}
