/*
 * Serializable data contract that pairs a LogLevel value with a DeviceProcess value.
 */
namespace Solnerel.Types
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class LocalSyslogConfiguration
    {
        [DataMember]
        public LogLevel Level { get; set; }

        [DataMember]
        public DeviceProcess Process { get; set; }
    }
}
