namespace DBus
{
    /// <summary>
    /// Bus names and interface names used to reach each service; these strings must match exactly
    /// what the services publish on the bus.
    /// </summary>
    public static class DBusObjects
    {
        /// <summary>
		/// ConnMan models
		/// </summary>
		public const string ConnMan = "net.connman";
        /// <summary>
        /// Interface names share the ConnMan prefix; the attributes on the proxy interfaces repeat
        /// the same text.
        /// </summary>
        public const string ConnManManager = "net.connman.Manager";
		public const string ConnManService = "net.connman.Service";
		public const string ConnManTechnology = "net.connman.Technology";


		/// <summary>
		/// The System D
		/// </summary>
		public const string SystemD = "org.freedesktop.systemd1";

		/// <summary>
		/// The SystemD manager
		/// </summary>
		public const string SystemD1Manager = "org.freedesktop.systemd1.Manager";

        /// <summary>
        /// The SystemD unit
        /// </summary>
        public const string SystemD1Unit = "org.freedesktop.systemd1.Unit";

        /// <summary>
        /// The timedate service
        /// </summary>
        public const string TimeDateService = "org.freedesktop.timedate1";

    }
}
