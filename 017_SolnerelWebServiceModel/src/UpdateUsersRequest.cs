using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

using Solnerel.Types;
using Solnerel.WebServiceModel;

namespace Solnerel.WebServiceModel
{
    /// <summary>
    /// Updates the list of users allowed to log into the device (for a receiver) or connect to it (for a transmitter).
    /// </summary>
    [DataContract]
    [Route("/api/users", "PUT", Summary = @"Updates the list of users allowed to log into the device (for a receiver) or connect to it (for a transmitter).")]
    public class UpdateUsersRequest : IReturn<UpdateUsersResponse>
    {
        /// <summary>
        /// List of user changes.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Users", Description = "List of user changes.", IsRequired = true, AllowMultiple = true)]
        public List<UserEdition> Users { get; set; }
    }

    /// <summary>
    /// Response to the UpdateUsersRequest request.
    /// </summary>
    [DataContract]
    [Api(Description = "Response to the UpdateUsersRequest request.")]
    public class UpdateUsersResponse
    {
        /// <summary>
        /// Constructs a new instance of the UpdateUsersResponse class.
        /// </summary>
        public UpdateUsersResponse()
        {
            // The list starts empty so that code building a response can add users straight away,
            // without checking for null first. A response that never has any users added still
            // carries an empty Users list, never a null one. Result gets no default, so it stays
            // null until it is assigned. Anything filling in a response must set it separately.
            this.Users = new List<User>();
        }

        /// <summary>
        /// Users authorized on the device.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Users", Description = "Users authorized on the device.", IsRequired = true, AllowMultiple = true)]
        public List<User> Users { get; set; }

        /// <summary>
        /// Aggregated results of the operation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Result", Description = "Aggregated results of the operation.", IsRequired = true)]
        public AggregateResult Result { get; set; }
    }
}
