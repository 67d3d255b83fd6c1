using System;

namespace Solnerel.Device {

    /// <summary>
    /// The keep alive information that contains the device UUID, the IP address and the type of the keep alive.
    /// </summary>
    public class KeepAliveInfo {
        private const string CharacterUsedToFormat = "_";

        /// <summary>
        /// Constructor of the <see cref="KeepAliveInfo" />.
        /// </summary>
        /// <param name="uuid">The device UUID associated with the keep alive.</param>
        /// <param name="ipAddress">The ip address of the connection keep alive.</param>
        /// <param name="keepAliveUsing">The keep alive type.</param>
        public KeepAliveInfo(string uuid, string ipAddress, KeepAliveUsing keepAliveUsing) {
            // Whitespace-only ids are rejected too, even though the exception type names only
            // null.
            if (string.IsNullOrWhiteSpace(uuid)) {
                throw new ArgumentNullException(nameof(uuid), "The uuid can't be null.");
            }

            DeviceUuid = uuid;
            // Holds "_" plus the enum name, so an id of "abc" with PreConnection yields
            // "abc_PreConnection".
            KeepAliveUsingFormatted = CharacterUsedToFormat + keepAliveUsing;
            // Built with the cached suffix, so the result matches the static overload for the same
            // id and kind.
            KeepAliveUuid = CreateKeepAliveUuid(uuid);
            // The address is not validated and may be null or empty.
            IpAddress = ipAddress;
        }

        /// <summary>
        /// Gets a value indicating whether the keep alive is a pre connection keep alive.
        /// </summary>
        public bool IsPreConnectionKeepAlive => KeepAliveUuid.EndsWith(CharacterUsedToFormat + KeepAliveUsing.PreConnection);

        /// <summary>
        /// Gets a value indicating whether a connection keep alive.
        /// </summary>
        public bool IsConnectionKeepAlive => KeepAliveUuid.EndsWith(CharacterUsedToFormat + KeepAliveUsing.Connection);

        /// <summary>
        /// Gets the UUID of the device associated with the keep alive.
        /// </summary>
        public string DeviceUuid { get; }

        /// <summary>
        /// Gets the keep alive UUID corresponding to the keep alive.
        /// </summary>
        public string KeepAliveUuid { get; }

        /// <summary>
        /// Gets the IP address of the keep alive.
        /// </summary>
        public string IpAddress { get; }

        /// <summary>
        /// Gets the formatted string of the KeepAliveUsing type.
        /// </summary>
        private string KeepAliveUsingFormatted { get; }

        /// <summary>
        /// Creates the formatted keep alive UUID.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <param name="keepAliveUsing">The keep alive type.</param>
        /// <returns>The formatted keep alive UUID.</returns>
        public static string CreateKeepAliveUuid(string uuid, KeepAliveUsing keepAliveUsing) {
            // Static form builds the same key as the constructor without needing an instance, e.g.
            // to look one up by device id and kind.
            return uuid + CharacterUsedToFormat + keepAliveUsing;
        }

        /// <summary>
        /// Creates the formatted keep alive UUID.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <returns>The formatted keep alive UUID.</returns>
        public string CreateKeepAliveUuid(string uuid) {
            // The suffix always comes from this instance's kind, even when a different id is
            // passed.
            return uuid + KeepAliveUsingFormatted;
        }

        /// <inheritdoc />
        public override string ToString() => nameof(KeepAliveInfo) + $": {nameof(DeviceUuid)}={DeviceUuid}, {nameof(KeepAliveUuid)}={KeepAliveUuid}, {nameof(IpAddress)}={IpAddress}";
    }
}
