/*
 * Request DTO for PUT /api/users/firstadmin, carrying the name and password of the first
 * non-default user. Unlike the other requests here, it returns a bare AggregateResult rather than
 * a response wrapper.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack.DataAnnotations;
using ServiceStack.Web;

namespace Solnerel.WebServiceModel
{
	[Serializable]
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
