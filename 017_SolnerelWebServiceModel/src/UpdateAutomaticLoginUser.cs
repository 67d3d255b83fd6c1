/*
 * Defines PUT /api/rx/autologin, which sets or clears the user who is logged in automatically. The
 * response echoes the resulting user name, together with a single Result and the response status,
 * so a client can confirm what the device stored.
 */
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/rx/autologin", "PUT",Summary = "Enables or disables automatic login")]
    public class UpdateAutomaticLoginUserRequest : IReturn<UpdateAutomaticLoginUserResponse>
    {
        /// <summary>
        /// A null or empty name disables automatic login; a non-empty name enables it for that
        /// user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserName", Description = "The name of the user to login automatically. Use 'null' or an empty string to disable automatic login.", IsRequired = true)]
        public string UserName { get; set; }

        /// <summary>
        /// This is marked required even though disabling is driven by UserName alone.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Password", Description = "The password of the user to login automatically.", IsRequired = true)]
        public string Password { get; set; }
    }

    /// <summary>
    /// Response to the UpdateAutomaticLoginUserRequest request.
    /// </summary>
    [DataContract]
    [Api("Response to the UpdateAutomaticLoginUserRequest request.")]
    public class UpdateAutomaticLoginUserResponse
    {
        /// <summary>
        /// Information about the update performed.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserName", Description = "Name of the user to be logged in automatically at startup. Set to 'null' or empty string when automatic login is disabled.", IsRequired = true)]
        public string UserName { get; set; }

        /// <summary>
        /// Uses the single Result type, unlike the AggregateResult that the settings update
        /// responses return.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
        public Result Result { get; set; }

        /// <summary>
        /// Carries error details when the request fails.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }

}
