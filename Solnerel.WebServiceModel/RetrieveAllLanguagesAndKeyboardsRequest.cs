/*
 * Defines GET /api/rx/languages_and_keyboards, which takes no parameters. The response lists the
 * languages available for the receiver's on-screen display and the available keyboard layouts.
 * Unlike most responses here, it has no Result or ResponseStatus member, only these two lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
	[Serializable]
	[Route("/api/rx/languages_and_keyboards", "GET", Summary = "Retrieves the list of languages available on a receiver for the OSD and the keyboards.")]
	[DataContract]
	public class RetrieveAllLanguagesAndKeyboardsRequest : IReturn<RetrieveAllLanguagesAndKeyboardsResponse>
	{
	}

	[Serializable]
	[Api(Description = "Response to the RetrieveAllLanguagesAndKeyboardsRequest")]
	[DataContract]
	public class RetrieveAllLanguagesAndKeyboardsResponse
	{
		[DataMember]
		[ApiMember(Name = "AvailableLanguages", Description = "List of available languages for the OSD.", IsRequired = true, AllowMultiple = true)]
		public List<LocaleDetails> AvailableLanguages { get; set; }

		[DataMember]
		[ApiMember(Name = "AvailableKeyboardLayouts", Description = "List of available keyboard layouts.", IsRequired = true, AllowMultiple = true)]
		public List<KeyboardLayoutDetails> AvailableKeyboardLayouts { get; set; }
	}
}
