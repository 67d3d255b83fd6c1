using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    [DataContract]
    [Api(Description = "Temperature read on one thermometer of the unit.")]
    [Serializable]
    public class Thermometer : IDeepCloneable
    {
        [DataMember]
        [ApiMember(Name = "Id", Description = "Thermometer ID.", IsRequired = true)]
        public int Id { get; set; }

        [DataMember]
        [ApiMember(Name = "Name", Description = "Thermometer name.", IsRequired = true)]
        public string Name { get; set; }

        [DataMember]
        [ApiMember(Name = "Type", Description = "Sub-device the thermometer is on.", IsRequired = true)]
        [ApiAllowableValues("Type", typeof(SubDeviceType))]
        public SubDeviceType Type { get; set; }

        [DataMember]
        [ApiMember(Name = "Temperature", Description = "Temperature in degrees Celsius.", IsRequired = true)]
        public double Temperature { get; set; }

        public object DeepClone()
        {
            return new Thermometer { Id = Id, Name = Name, Type = Type, Temperature = Temperature };
        }
    }
}
