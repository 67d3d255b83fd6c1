/*
 * Carries an aggregation's name, ID and connection mapping as a serializable data contract.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    [DataContract]
    [Api(Description = "Name, ID and connection mapping of an aggregation.")]
    [Serializable]
    public class AggregationConfigDetails
    {
        public AggregationConfigDetails()
        {
        }

        /// <summary>
        /// Stores the three references as given, so the mapping object is shared with the caller,
        /// not copied. The parameterless constructor leaves all three null.
        /// </summary>
        public AggregationConfigDetails(string name, string id, ConnectionMapping connectionMapping)
        {
            Name = name;
            Id = id;
            ConnectionMapping = connectionMapping;
        }

        [DataMember]
        [ApiMember(Name = "Name", Description = "Name of the aggregation.", IsRequired = true)]
        public string Name { get; set; }

        [DataMember]
        [ApiMember(Name = "Id", Description = "ID of the aggregation.", IsRequired = true)]
        public string Id { get; set; }

        [DataMember]
        [ApiMember(Name = "ConnectionMapping", Description = "Connection mapping of the aggregation.", IsRequired = true)]
        public ConnectionMapping ConnectionMapping { get; set; }
    }
}
