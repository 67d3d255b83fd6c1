/*
 * Request DTO for PUT and DELETE on /api/device/secret, naming which type of device secret to
 * change. Both verbs share this DTO and return a ResultResponse.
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
	[Route("/api/device/secret", "PUT, DELETE", Summary = "Modify the device secret.")]
	[DataContract]
	public class ModifyDeviceSecretRequest : IReturn<ResultResponse>
	{
		[DataMember]
		[ApiMember(Name = "DeviceSecretType", Description = "The device secret type to modify.", IsRequired = true)]
		public DeviceSecretType DeviceSecretType { get; set; }

		/// <summary>
		/// Optional in the metadata. DeviceSecretType alone identifies which secret is targeted.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Secret", Description = "The device secret.", IsRequired = false)]
		public string Secret { get; set; }
	}
}
