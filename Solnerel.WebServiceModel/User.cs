/*
 * Models the device's user and access endpoints. They cover a read of the authenticated caller's
 * roles, a read of the user list and a batch of user edits. They also cover remote login switched
 * by POST or DELETE, the automatic-login user, a local user's password and the device clock. Each
 * request names its reply through IReturn, so a typed ServiceStack client knows what to
 * deserialize. The password request returns a bare Result and the time request a ResultResponse.
 * Both user-list replies create their list in the constructor, so a freshly built reply never
 * holds null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    #region RetrieveUserAccess
    /// <summary>
    /// Describes the caller rather than a chosen user: the matching request has no user field, so
    /// the answer depends on who authenticated.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the RetrieveUserAccessRequest request.")]
    public class RetrieveUserAccessResponse
    {
        [DataMember]
        [ApiMember(Name = "IsAdmin",
                   Description = "Indicates whether the user has the 'Admin' role.",
                   IsRequired = true)]
        public bool IsAdmin { get; set; }

        /// <summary>
        /// A separate flag from IsAdmin. Nothing in this class ties the two together, so read each
        /// one on its own.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsDefaultAdmin",
                   Description = "Indicates whether the user has the 'Default Admin' role.",
                   IsRequired = true)]
        public bool IsDefaultAdmin { get; set; }

        /// <summary>
        /// Being a bool, an omitted value deserializes as false, so a reply without this member
        /// cannot be told apart from an explicit false.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "IsAuthorized",
                   Description = "Indicates whether the user is authorized on the device.",
                   IsRequired = false)]
        public bool IsAuthorized { get; set; }

        /// <summary>
        /// Optional and so possibly null. When present, prefer it over the name the user typed
        /// wherever the stored casing or spelling matters.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "ExactUserName",
                   Description = "Indicates the username exactly as stored on the device's user database.",
                   IsRequired = false)]
        public string ExactUserName { get; set; }
    }

    /// <summary>
    /// Retrieval of the user access information.
    /// </summary>
    [Route("/api/users/user/access", "GET",
    Summary = "Retrieves the permissions and role of the authenticated user on the device.")]
    [Serializable]
    [DataContract]
    public class RetrieveUserAccessRequest : IReturn<RetrieveUserAccessResponse>
    {      
    }
    #endregion

    #region RetrieveUsers
    /// <summary>
    /// Unlike most responses in this model, it has no ResponseStatus member.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the RetrieveUsers request.")]
    public class RetrieveUsersResponse
    {
        /// <summary>
        /// Building the list here means a response that nothing fills, for instance when the device
        /// has no users, serializes as an empty list rather than null.
        /// </summary>
        public RetrieveUsersResponse()
        {
            Users = new List<User>();
        }

        [DataMember]
        [ApiMember(Name = "Users", 
                   Description = "List of users authorized on the device.",
                   AllowMultiple = true,
                   IsRequired = true)]        
        public List<User> Users { get; set; }
    }

    /// <summary>
    /// Retrieval of the list of users.
    /// </summary>
    [Route("/api/users", "GET",
    Summary = "Retrieves all users registered on the device.")]
    [Serializable]
    [DataContract]
    public class RetrieveUsers : IReturn<RetrieveUsersResponse>
    {
    }
    #endregion

    #region UpdateUsers
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the UpdateUsersRequest request.")]
    public class UpdateUsersResponse
    {
        /// <summary>
        /// As in RetrieveUsersResponse, the constructor makes sure Users is not null on a freshly
        /// built response.
        /// </summary>
        public UpdateUsersResponse()
        {
            Users = new List<User>();
        }

        /// <summary>
        /// The user list as it stands after the edits, so the caller can refresh its view without a
        /// separate RetrieveUsers GET.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Users", 
                   Description = "Users authorized on the device.",
                   AllowMultiple = true,
                   IsRequired = true)]        
        public List<User> Users { get; set; }

        [DataMember]
        [ApiMember(Name = "Result",
                   Description = "Aggregated results of the operation.",
                   IsRequired = true)]
        public AggregateResult Result { get; set; }
    }

    /// <summary>
    /// Update of the list of users.
    /// </summary>
    [Route("/api/users", "PUT",
    Summary = "Updates the list of users allowed to log into the device (for a receiver) or connect to it (for a transmitter).")]
    [Serializable]
    [DataContract]
    public class UpdateUsersRequest : IReturn<UpdateUsersResponse>
    {
        /// <summary>
        /// The request carries UserEdition entries, which are changes, while the reply carries full
        /// User entries. This list can be null if the client omits it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Users", 
                   Description = "List of user changes.",
                   AllowMultiple = true,
                   IsRequired = true)]        
        public List<UserEdition> Users { get; set; }
    }
    #endregion

    #region Enable Disable automatic login

    /// <summary>
    /// Answers both the POST and the DELETE of RemoteLoginRequest. That request carries no body, so
    /// the verb alone distinguishes the two calls.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the RemoteLoginRequest request.")]
    public class RemoteLoginResponse
    {
        [DataMember]
        [ApiMember(Name = "Result",
                   Description = "Result of the operation.",
                   IsRequired = true)]
        public Result Result { get; set; }

        /// <summary>
        /// Set by ServiceStack on failure, and Result is then left unset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
        
    }

    /// <summary>
    /// Method to enable/disable automatic login
    /// </summary>
    [Route("/api/rx/remotelogin", "POST, DELETE",
    Summary = "Remote log in a user")]
    [Serializable]
    [DataContract]
    public class RemoteLoginRequest : IReturn<RemoteLoginResponse>
    {
    }
    #endregion


    #region Update Automatic Login User

    [Serializable]
    [DataContract]
    [Api(Description = "Response to the UpdateAutomaticLoginUserRequest request.")]
    public class UpdateAutomaticLoginUserResponse
    {
        /// <summary>
        /// Both null and an empty string mean automatic login is off, so test with
        /// string.IsNullOrEmpty rather than with a null check alone.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserName", 
                   Description = "Name of the user to be logged in automatically at startup. Set to 'null' or empty string when automatic login is disabled.",
                   IsRequired = true)]
        public string UserName { get; set; }

        [DataMember]
        [ApiMember(Name = "Result",
                   Description = "Result of the operation.",
                   IsRequired = true)]
        public Result Result { get; set; }

        /// <summary>
        /// ServiceStack fills this on failure, in which case UserName and Result are left unset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
        
    }

    /// <summary>
    /// Method to enable or disable automatic login for a specific local user.
    /// </summary>
    [Route("/api/rx/autologin", "PUT",
    Summary = "Enables or disables automatic login")]
    [Serializable]
    [DataContract]
    public class UpdateAutomaticLoginUserRequest : IReturn<UpdateAutomaticLoginUserResponse>
    {
        /// <summary>
        /// Name of the user to automatically login
        /// </summary>
        /// <value>The name of the user.</value>
        [DataMember]
        [ApiMember(Name = "UserName", 
                   Description = "The name of the user to login automatically. Use 'null' or an empty string to disable automatic login.",
                   IsRequired = true)]
        public string UserName { get; set; }
        
        /// <summary>
        /// Password of the user to automatically login
        /// </summary>
        /// <value>The password of the user.</value>
        [DataMember]
        [ApiMember(Name = "Password", 
                   Description = "The password of the user to login automatically.",
                   IsRequired = true)]
        public string     Password { get; set; }
    }
    
    #endregion
    
    #region Update User Password
    /// <summary>
    /// Method to update a local user password.
    /// </summary>
    [Route("/api/users/{UserName}/password", "POST",
    Summary = "Updates the password of a local user (i.e. not a domain user) on the device.")]
    [Serializable]
    [DataContract]
    public class UpdateUserPasswordRequest : IReturn<Result>
    {
        /// <summary>
        /// Name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [DataMember]
        [ApiMember(Name = "UserName", 
                   Description = "Name of the user.",
                   IsRequired = true)]
        public string UserName { get; set; }
        
        /// <summary>
        /// The password of the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Password", 
                   Description = "Password of the user.",
                   IsRequired = true)]
        public string     Password { get; set; }
    }
    #endregion
    
    
    #region Time Request
    /// <summary>
    /// Method to change the device time.
    /// </summary>
    [Route("/api/time", "PUT",
        Summary = "Changes the device time.")]
    [DataContract]
    public class TimeRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Creates an instance of TimeRequest
        /// </summary>
        public TimeRequest()
        {
            
        }

        /// <summary>
        /// Creates an instance of TimeRequest with the specified system time
        /// </summary>
        public TimeRequest(SystemTime time)
        {
            // Stores the given SystemTime as passed. The parameterless constructor above leaves
            // Time at its default so that deserializers can fill it.
            this.Time = time;
        }

        /// <summary>
        /// The time to set
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Time", 
                   Description = "Device time",
                   IsRequired = true)]
        public SystemTime Time { get; set; }
    }
    #endregion
}
