using System;
using ServiceStack;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Retrieves the state of the automatic login on the receiver.
    /// </summary>
    [Serializable]
    [Route("/api/rx/autologin", "GET", Summary = "Retrieves the state of automatic login on the receiver.")]
    [DataContract]
    public class RetrieveAutomaticLoginUserRequest : IReturn<RetrieveAutomaticLoginUserResponse> { }

    /// <summary>
    /// Response to the RetrieveAutomaticLoginUserRequest request.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the RetrieveAutomaticLoginUserRequest request.")]
    [DataContract]
    public class RetrieveAutomaticLoginUserResponse
    {
        /// <summary>
        /// Name of the user who is automatically logged in.
        /// </summary>
        [ApiMember(Name = "UserName", Description = "Name of the user who is logged in automatically. When 'null', automatic login is disabled.", IsRequired = true)]
        [DataMember]
        public string UserName { get; set; }
    }
}
