using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{
	/// <summary>
    /// Create a new user.
    /// </summary>
    [Route("/api/users/firstadmin", "PUT", Summary = "Creates the first non-default user. This user implicitly has administrative rights on the device.")]
	[DataContract]
	public class CreateFirstAdminUserRequest : IReturn<AggregateResult>
	{
		/// <summary>
		/// The name of the new user.
		/// </summary>
		[DataMember][ApiMember(Name="UserName", Description="Name of the new user.", IsRequired=true)]
        public string UserName { get; set; }

        /// <summary>
        /// The password of the new user.
        /// </summary>
		[DataMember][ApiMember(Name="Password", Description="Password of the new user.", IsRequired=true)]
		public string Password { get; set; }
	}
}
