namespace Solnerel.Types
{
    /// <summary>
    /// Indicates the device process.
    /// </summary>
    public enum DeviceProcess
    {
        /// <summary>
        /// Indicates unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// Indicates device.
        /// </summary>
        Device,

        /// <summary>
        /// Indicates device webservice.
        /// </summary>
        DeviceWebService,

        /// <summary>
        /// Indicates command webservice.
        /// </summary>
        CommandWebService,

        /// <summary>
        /// Indicates UPnP.
        /// </summary>
        Upnp,

        /// <summary>
        /// Indicates watchdog.
        /// </summary>
        Watchdog,

        /// <summary>
        /// Indicates TCP server.
        /// </summary>
        TcpServer,

        /// <summary>
        /// Indicates updater server.
        /// </summary>
        UpdaterWebService,
        Streamer,
        Servicer,
        Monitor,
        Broker,
        Queuer,
        SMTP,
    }
}
