/*
 * PUT request that creates the first user. Unlike most requests here, it names AggregateResult
 * itself as the reply instead of a wrapper that has a ResponseStatus.
 */
using System.Runtime.Serialization;
using System.Security.Principal;
using Solnerel.Types;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Web;

namespace Solnerel.WebServiceModel
{
    [DataContract]
    [Route("/api/users/firstadmin", "PUT", Summary = "Creates the first non-default user. This user implicitly has administrative rights on the device.")]
    public class CreateFirstAdminUserRequest : IReturn<AggregateResult>
    {
        [DataMember]
        [ApiMember(Name = "UserName", Description = "Name of the new user.", IsRequired = true)]
        public string UserName { get; set; }

        [DataMember]
        [ApiMember(Name = "Password", Description = "Password of the new user.", IsRequired = true)]
        public string Password { get; set; }
    }
}
