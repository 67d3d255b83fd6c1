/*
 * Defines the request and response messages for the transmitter's connection endpoint. A receiver
 * sends its address, serial number, EDID settings per output, decode budget and option flags. The
 * endpoint answers with an aggregate result, guest and USB permissions, and a network base port.
 * Feature.All is excluded, so ServiceStack's metadata pages and generated clients omit this
 * request.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AppAndDevice;
using ServiceStack.DataAnnotations;
using ServiceStack;
using Solnerel.Types;

namespace Solnerel.ServiceInterface.WebServiceModel

{
    [DataContract]
    [Route("/api/operation/tx/connection", "PUT, DELETE, GET")]
    [Exclude(Feature.All)]
    public class ConnectionFromReceiverRequest : IReturn<ConnectionFromRxResponse>
    {

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Keyed by output index, with one EdidSettings entry per receiver output.
        /// </summary>
        [DataMember]
        public Dictionary<int, EdidSettings> EdidSettingsByOutputIndex { get; set; }

        [DataMember]
        public int DecodeBudget { get; set; }

        [DataMember]
        public bool IsRs232Enabled { get; set; }

        [DataMember]
        public int BasePortLowerBound { get; set; }

        [DataMember]
        public string FriendlyName { get; set; }

        [DataMember]
        public bool IsFrameRateDecimationEnabled { get; set; }

    }

    [DataContract]
    public class ConnectionFromRxResponse
    {
        [DataMember]
        public AggregateResult Result {get; set;}

        [DataMember]
        public bool IsConnectedAsGuest { get; set; }

        [DataMember]
        public bool CanConnectUsbDevices { get; set; }

        [DataMember]
        public int NetChannelBasePort { get; set; }

		/// <summary>
		/// ServiceStack fills this property when a handler throws, so callers can read the error
		/// from a typed response.
		/// </summary>
		[DataMember]
		public ResponseStatus ResponseStatus { get; set; } //Where Exceptions get auto-serialized
    }
}
