using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Response to the RetrieveAllLanguagesAndKeyboardsRequest
    /// </summary>
    [DataContract][Api(Description="Response to the RetrieveAllLanguagesAndKeyboardsRequest")]
    public class RetrieveAllLanguagesAndKeyboardsResponse
    {
        /// <summary>
        /// List of available languages for the OSD.
        /// </summary>
        [DataMember][ApiMember(Name="AvailableLanguages", Description="List of available languages for the OSD.", AllowMultiple = true, IsRequired=true)]
        public List<LocaleDetails> AvailableLanguages { get; set; }

        /// <summary>
        /// List of available keyboard layouts.
        /// </summary>
        [DataMember][ApiMember(Name="AvailableKeyboardLayouts", Description="List of available keyboard layouts.", AllowMultiple = true, IsRequired=true)]
        public List<KeyboardLayoutDetails> AvailableKeyboardLayouts { get; set; }
    }
}
