/*
 * Parameterless GET for the OSD languages and keyboard layouts that a receiver offers, with a
 * reply that holds both lists.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/rx/languages_and_keyboards", "GET", Summary = "Retrieves the list of languages available on a receiver for the OSD and the keyboards.")]
    public class RetrieveAllLanguagesAndKeyboardsRequest : IReturn<RetrieveAllLanguagesAndKeyboardsResponse>
    {
    }

    [DataContract]
    [Api("Response to the RetrieveAllLanguagesAndKeyboardsRequest")]
    public class RetrieveAllLanguagesAndKeyboardsResponse
    {
        /// <summary>
        /// No constructor initialises either list, so each stays null until the service assigns it;
        /// CreateLogPackageResponse, by contrast, starts its list empty.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "AvailableLanguages", Description = "List of available languages for the OSD.", AllowMultiple = true, IsRequired = true)]
        public System.Collections.Generic.List<LocaleDetails> AvailableLanguages { get; set; }

        [DataMember]
        [ApiMember(Name = "AvailableKeyboardLayouts", Description = "List of available keyboard layouts.", AllowMultiple = true, IsRequired = true)]
        public System.Collections.Generic.List<KeyboardLayoutDetails> AvailableKeyboardLayouts { get; set; }
    }
}
