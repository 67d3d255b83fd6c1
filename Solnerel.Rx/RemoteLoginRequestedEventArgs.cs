namespace Solnerel.Rx
{
    using System;

    /// <summary>
    /// Encapsulates the data needed to request user account for remote access.
    /// </summary>
    public class RemoteLoginRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteLoginRequestedEventArgs"/> class.
        /// </summary>
        /// <param name="userName">Specifies the remote user account name.</param>
        /// <param name="password">Specifies the remote user account password.</param>
        public RemoteLoginRequestedEventArgs(String userName, String password)
        {
            // Values are stored as given, with no null or empty checks.
            this.UserName = userName;
            this.Password = password;
        }

        /// <summary>
        /// Gets the remote user account password.
        /// </summary>
        public String Password { get; }

        /// <summary>
        /// Gets the remote user account name.
        /// </summary>
        public String UserName { get; }
    }
}
