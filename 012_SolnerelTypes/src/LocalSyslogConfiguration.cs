using System.Runtime.Serialization;

namespace Solnerel.Types
{
    /// <summary>
    /// Local syslog configuration.
    /// </summary>
    [DataContract]
    public class LocalSyslogConfiguration
    {
        /// <summary>
        /// Log level.
        /// </summary>
        [DataMember]
        public LogLevel Level
        {
            // No range check is applied, so any LogLevel value, including undefined ones, is
            // accepted and serialized.
            get;
            set;
        }

        /// <summary>
        /// Device process type.
        /// </summary>
        [DataMember]
        public DeviceProcess Process
        {
            get;
            set;
        }
    }
}
