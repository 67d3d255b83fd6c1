/*
 * GET request for the receiver's automatic login state, answered with only the auto-login user
 * name.
 */
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/rx/autologin", "GET", Summary = "Retrieves the state of automatic login on the receiver.")]
    public class RetrieveAutomaticLoginUserRequest : IReturn<RetrieveAutomaticLoginUserResponse>
    {
    }

    [DataContract]
    [Api("Response to the RetrieveAutomaticLoginUserRequest request.")]
    public class RetrieveAutomaticLoginUserResponse
    {
        /// <summary>
        /// The reply has no Result or ResponseStatus, so this string is its only content.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserName", Description = "Name of the user who is logged in automatically. When 'null', automatic login is disabled.", IsRequired = true)]
        public string UserName { get; set; }
    }
}
