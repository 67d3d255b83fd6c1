/*
 * Adds a host URI and an integer port to the level and process inherited from
 * LocalSyslogConfiguration, all four serialized as data members.
 */
namespace Solnerel.Types
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class RemoteSyslogConfiguration : LocalSyslogConfiguration
    {
        [DataMember]
        public Uri Host { get; set; }

        [DataMember]
        public int Port { get; set; }
    }
}
