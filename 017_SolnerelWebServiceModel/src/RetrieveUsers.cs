using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.WebServiceModel
{

    /// <summary>
    /// Empty GET request; the device returns every user registered on it.
    /// </summary>
    [DataContract]
    [Route("/api/users", "GET", Summary = "Retrieves all users registered on the device.")]
    public class RetrieveUsers : IReturn<RetrieveUsersResponse>
    {
    }

    /// <summary>
    /// This class encapsulates the servers response to a request for a User in a RetrieveUsers Request.
    /// <seealso cref="RetrieveUsers"/>
    /// </summary>
    [DataContract]
    [Api("Response to the RetrieveUsers request.")]
    public class RetrieveUsersResponse
    {
        /// <summary>
        /// Users starts as an empty list, so a response with no users serializes as an empty
        /// collection rather than null.
        /// </summary>
        public RetrieveUsersResponse()
        {
            // Callers can iterate Users without a null check unless something later assigns null.
            Users = new List<User>();
        }

        /// <summary>
        /// No ResponseStatus member is declared here, unlike the other responses.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Users", Description = "List of users authorized on the device.", AllowMultiple = true, IsRequired = true)]
        public List<User> Users { get; set; }
    }
}
