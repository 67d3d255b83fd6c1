using System;
using System.Runtime.Serialization;

using Solnerel.WebServiceModel;

using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    /// <summary>
    /// Update RS232 service request.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/rs232_update", "POST")]
    public class RS232SettingsUpdateFromRXRequest : IReturn<ResultResponse>
    {
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// Serial number of Rx
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Indicates whether the RS232 sharing with the Rx is to be enabled.
        /// </summary>
        [DataMember]
        public bool IsRS232Enabled { get; set; }
    }
}
