using AppAndDevice;
using Solnerel.Types;
using NLog;
using System.Linq;

namespace Utilities.Device
{
    /// <summary>
    /// Extension methods for connection mappings that link sources to receivers.
    /// </summary>
    public static class ConnectionMappingExtension
    {
        /// <summary>
        /// Placeholder identity that marks a stream as not yet bound to a device.
        /// </summary>
        private const string DefaultUuid = "auto";
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Convert the specified <see cref="ConnectionMapping"/> to an automatic identity connection mapping.
        /// </summary>
        /// <param name="connectionMapping">The <see cref="ConnectionMapping"/> instance.</param>
        /// <returns>A new <see cref="ConnectionMapping"/> or null if some error occurs.</returns>
        public static ConnectionMapping ConvertToAutoUuid(this ConnectionMapping connectionMapping)
        {
            if (connectionMapping == null)
            {
                return null;
            }

            var autoConnectionMapping = connectionMapping.DeepClone() as ConnectionMapping;

            foreach (var rxDisplayId in connectionMapping.DisplayOutputLayoutById)
            {
                // Displays whose clone has a null layout are skipped.
                var streams = autoConnectionMapping.DisplayOutputLayoutById[rxDisplayId.Key]?.Streams;
                if (streams != null)
                {
                    streams.Clear();

                    foreach (var streamId in rxDisplayId.Value.Streams)
                    {
                        streams.Add(new StreamId(DefaultUuid, streamId.PortIndex));
                    }
                }
            }

            return autoConnectionMapping;
        }

        /// <summary>
        /// Convert the specified <see cref="ConnectionMapping"/> back from an automatic identity connection mapping to an identity based connection mapping.
        /// </summary>
        /// <param name="connectionMapping">The <see cref="ConnectionMapping"/> instance.</param>
        /// <param name="uuid">The uuid used as the device identity</param>
        /// <returns>A new <see cref="ConnectionMapping"/>.</returns>
        public static ConnectionMapping ConvertBackFromAutoUuid(this ConnectionMapping connectionMapping, string uuid)
        {
            var convertedMapping = connectionMapping.DeepClone() as ConnectionMapping;

            foreach (var rxDisplayId in connectionMapping.DisplayOutputLayoutById)
            {
                var streams = convertedMapping.DisplayOutputLayoutById[rxDisplayId.Key].Streams;
                streams.Clear();

                foreach (var streamId in rxDisplayId.Value.Streams)
                {
                    streams.Add(new StreamId(uuid, streamId.PortIndex));
                }
            }

            return convertedMapping;
        }

        /// <summary>
        /// Returns true if the connection mapping contains at least one stream with Uuid = "auto".
        /// </summary>
        /// <param name="connectionMapping">The <see cref="ConnectionMapping"/> instance.</param>
        /// <returns>True if it contains, otherwise false.</returns>
        public static bool ContainDefaultAutoUuid(this ConnectionMapping connectionMapping)
        {
            // A null layout or null stream list throws here.
            return connectionMapping.DisplayOutputLayoutById.Values.Any(v => v.Streams.Any(s => s.Uuid == ConnectionMappingExtension.DefaultUuid));
        }
    }
}
