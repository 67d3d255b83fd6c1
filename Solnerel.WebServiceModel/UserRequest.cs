/*
 * Describes the body of a PUT to /api/users/{Name} that adds a user on the device and answers with
 * a Result. ServiceStack fills Name from the route segment and fills Password and IsAdmin from the
 * message.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
    [Route("/api/users/{Name}", Verbs = "PUT", Summary = "Adds a new user to the user list on the device.")]
    [Serializable]
    [DataContract]
    public class UserRequest : IReturn<Result>
    {
        public UserRequest()
        {
            // Name starts as an empty string rather than null, while Password keeps its null
            // default when it is not sent.
            Name = string.Empty;
        }

        [ApiMember(Name = "Name", Description = "Name of the new user.", IsRequired = true)]
        [DataMember]
        public string Name { get; set; }

        [ApiMember(Name = "Password", Description = "Password of the new user", IsRequired = true)]
        [DataMember]
        public string Password { get; set; }

        [ApiMember(Name = "IsAdmin", Description = "Indicates whether the user to be created has the 'Admin' role.", IsRequired = true)]
        [DataMember]
        public bool IsAdmin { get; set; }
    }
}
