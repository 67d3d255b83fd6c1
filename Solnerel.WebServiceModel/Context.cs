/*
 * Reads the whole settings of a receiver or transmitter. The empty RetrieveSettings request is
 * sent as a GET to the settings route, and RetrieveSettingsResponse answers with the common,
 * receiver and transmitter parts side by side. UpdateSettings takes the same three parts as its
 * body, so a client can read them, change one part and send them back.
 */
using System;
using System.Runtime.Serialization;
using Solnerel.Types;
using ServiceStack;

namespace Solnerel.WebServiceModel
{
    [Serializable]
    [DataContract]
    [Api(Description = "Response to the RetrieveSettings request.")]
    public class RetrieveSettingsResponse
    {
        [DataMember]
        [ApiMember(Name = "CommonSettings",
                    Description = "Settings common to receivers and transmitters.", 
                    IsRequired = true)]
        public CommonSettings CommonSettings { get; set; }

        [DataMember]
        [ApiMember(Name = "RxSettings",
                    Description = "Settings specific to the receiver. Null for transmitters.", 
                    IsRequired = true)]
        public RxSettings RxSettings { get; set; }

        [DataMember]
        [ApiMember(Name = "TxSettings",
                    Description = "Settings specific to the transmitter. Null for receivers.", 
                    IsRequired = true)]
        public TxSettings TxSettings { get; set; }


        /// <summary>
        /// ServiceStack fills this with the error details when handling the request throws, so
        /// check it before reading the settings.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", 
                   Description = "Status of the response.",
                   IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
        
    }    

    /// <summary>
    /// Retrieves the settings of the device
    /// </summary>
    [Route("/api/context/settings", "GET",
    Summary = "Retrieves the current settings of the receiver or transmitter.")]
    [DataContract]
    public class RetrieveSettings : IReturn<RetrieveSettingsResponse>
    {
    }    

}
