using System;

namespace Utilities.Device
{
    /// <summary>
    /// Info related to an device that was detected by the KeepAlive service
    /// </summary>
    public class KeepAliveInfo
    {
        /// <summary>
        /// The separator must match what IsPreConnectionKeepAlive and IsConnectionKeepAlive look
        /// for at the end of KeepAliveUuid.
        /// </summary>
        private const string CharacterUsedToFormat = "_";
        private string KeepAliveUsingFormatted { get; }

        /// <summary>
        /// Instantiate the object containing discovered device info.
        /// </summary>
        /// <param name="uuid">DeviceKeepAlive Uuid generated when configuring the device</param>
        /// <param name="ipAddress">The detected device IP Address</param>
        /// <param name="connectionType">The connection type device is add from PreConnection to Connection</param>
        public KeepAliveInfo(string uuid, string ipAddress, ConnectionType connectionType)
        {
            // Whitespace-only uuids are rejected too, because an empty uuid would give a
            // KeepAliveUuid made of only the suffix.
            if ( string.IsNullOrWhiteSpace( uuid ) )
            {
                throw new ArgumentNullException( nameof( uuid ), "The uuid can't be null." );
            }

            this.DeviceUuid = uuid;
            // The suffix is built once here so the instance CreateKeepAliveUuid always appends
            // this instance's connection type.
            this.KeepAliveUsingFormatted = CharacterUsedToFormat + connectionType.ToString();
            // The suffix must be set before this call, since CreateKeepAliveUuid(string) reads
            // KeepAliveUsingFormatted.
            this.KeepAliveUuid = CreateKeepAliveUuid( uuid );
            this.IpAddress = ipAddress;
            this.ConnectionType = connectionType;
        }

        /// <summary>
        /// Property to indicate of the device was discovered during PreConnection.
        /// </summary>
        /// <remarks>PreConnection is true when connectionType is PreConnection.</remarks>
        public bool IsPreConnectionKeepAlive
        {
            get
            {
                // The flag is derived from the uuid suffix rather than the ConnectionType
                // property, so it stays consistent with the string actually sent.
                return KeepAliveUuid.EndsWith( CharacterUsedToFormat + ConnectionType.PreConnection.ToString() );
            }
        }

        /// <summary>
        /// Property to indicate of the device was discovered during Connection.
        /// </summary>
        /// <remarks>Connection is true when connectionType is Connection.</remarks>
        public bool IsConnectionKeepAlive
        {
            get
            {
                return KeepAliveUuid.EndsWith( CharacterUsedToFormat + ConnectionType.Connection.ToString() );
            }
        }

        /// <summary>
        /// Used to identify the device during this current installation.  
        /// He value is obtained at the time of configuration through the Discoverer service. 
        /// </summary>
        public string DeviceUuid { get; }

        /// <summary>
        /// Uuid formatted as ServerUuid_connectionType use when sending a keepAlive.
        /// </summary>
        public string KeepAliveUuid { get; }

        /// <summary>
        /// Ip address detected when sending a keepAlive.
        /// </summary>
        public string IpAddress { get; }

        /// <summary>
        /// ConnectionType set when sending a keepAlive.
        /// </summary>
        public ConnectionType ConnectionType { get; }

        /// <summary>
        /// Format KeepAlive uuid with ConnectionType.
        /// </summary>
        /// <param name="uuid">Device uuid provide when configuring server</param>
        /// <param name="connectionType">Type of connection used to send keepAlive</param>
        /// <returns>uuid_connectionType</returns>
        /// <remarks>Used from Setup Service and C# DiscovererKeepAlive.</remarks>
        public static string CreateKeepAliveUuid(string uuid, ConnectionType connectionType)
        {
            // This gives the same result as the instance overload, e.g. "abc" with Connection
            // gives "abc_Connection", so both sides produce matching identifiers.
            return uuid + CharacterUsedToFormat + connectionType.ToString();
        }

        /// <summary>
        /// Format KeepAlive uuid with ConnectionType.
        /// </summary>
        /// <param name="uuid">Device uuid provide when configuring server</param>
        /// <returns>uuid_connectionType</returns>
        /// <remarks>Used by DiscovererKeepAliveC# when sending keepAlive.</remarks>
        public string CreateKeepAliveUuid(string uuid)
        {
            return uuid + this.KeepAliveUsingFormatted;
        }

        /// <summary>
        /// ToString override to debuginfo in a logfriendly style.
        /// </summary>
        /// <returns>The string that should be printed in logfile for this object</returns>
        public override string ToString()
        {
            return "KeepAliveInfo: " + 
                "DeviceUuid=" + DeviceUuid + ", " +
                "KeepAliveUuid=" + KeepAliveUuid + ", " +
                "IpAddress=" + IpAddress;
        }
    }
}
