using Solnerel.Types;
using System;
using System.Runtime.Serialization;

namespace Utilities.Device
{
    /// <summary>
    /// Represents an Aggregation configuration saved in a file.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AggregationConfigurationSaved
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AggregationConfigurationSaved" /> class.
        /// </summary>
        /// <param name="name">The name of the aggregation configuration.</param>
        /// <param name="connectionMapping">The connection mapping.</param>
        /// <param name="uuid">The unique identifier of the aggregation configuration.</param>
        public AggregationConfigurationSaved(string name, ConnectionMapping connectionMapping, string uuid)
        {
            // The connection mapping is stored as given and is not copied.
            this.Name = name;
            this.ConnectionMapping = connectionMapping;
            this.Uuid = uuid;
        }

        /// <summary>
        /// Gets the name of the Aggregation configuration.
        /// </summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// Gets the <see cref="Types.ConnectionMapping"/> that represent the Aggregation configuration.
        /// </summary>
        [DataMember]
        public ConnectionMapping ConnectionMapping { get; private set; }

        /// <summary>
        /// Gets the unique identifier of the Aggregation configuration.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Uuid { get; private set; }
    }
}
