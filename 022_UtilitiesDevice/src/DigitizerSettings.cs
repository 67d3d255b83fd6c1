/*
 * Holds a serializable map from each digitizer identifier to its linked display output, set once
 * through the constructor.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [DataContract]
    [System.Serializable]
    public class DigitizerSettings
    {
        public DigitizerSettings(Dictionary<string, LinkedDisplayOutput> linkedDisplayOutputByDigitizerIdentifier)
        {
            // Keeps the caller's dictionary itself, not a copy, so later changes to it show
            // through this property.
            LinkedDisplayOutputByDigitizerId = linkedDisplayOutputByDigitizerIdentifier;
        }

        [DataMember]
        public Dictionary<string, LinkedDisplayOutput> LinkedDisplayOutputByDigitizerId { get; private set; }
    }
}
