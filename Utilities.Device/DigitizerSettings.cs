using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Utilities.Device
{
    /// <summary>
    /// Represents the set of Digitizer settings.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DigitizerSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DigitizerSettings" /> class.
        /// </summary>
        /// <param name="linkedDisplayOutputByDigitizerIdentifier">The settings by digitizer identifier.</param>
        public DigitizerSettings(Dictionary<string, LinkedDisplayOutput> linkedDisplayOutputByDigitizerIdentifier)
        {
            // The dictionary is stored as given, without copying.
            this.LinkedDisplayOutputByDigitizerId = linkedDisplayOutputByDigitizerIdentifier;
        }

        /// <summary>
        /// Gets the set of settings by digitizer identifier.
        /// </summary>
        [DataMember]
        public Dictionary<string, LinkedDisplayOutput> LinkedDisplayOutputByDigitizerId { get; private set; }

        /// <summary>
        /// Represents the linked display output.
        /// </summary>
        public enum LinkedDisplayOutput
        {
            /// <summary>
            /// Not configured.
            /// </summary>
            NotConfigured = -1,

            /// <summary>
            /// None
            /// </summary>
            None = 0,

            /// <summary>
            /// Display0
            /// </summary>
            Display0 = 1,

            /// <summary>
            /// Display1
            /// </summary>
            Display1 = 2,

            /// <summary>
            /// Display2
            /// </summary>
            Display2 = 3,

            /// <summary>
            /// Display3
            /// </summary>
            Display3 = 4,

            /// <summary>
            /// Auto detect
            /// </summary>
            AutoDetect = -2
        }
    }
}
