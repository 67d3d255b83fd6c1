/*
 * Defines the body of the connect request on the /api/operation/tx/connect route, which accepts
 * PUT, POST and DELETE. It carries an address and serial number, video output details keyed by
 * output index, a decode budget, USB devices, a guest constraint and several flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using Solnerel.WebServiceModel;
using Solnerel.Types;
using Solnerel.Types.Shared;

namespace Solnerel.ServiceInterface.WebServiceModel
{
	/// <summary>
	/// DataContract means only members marked DataMember are serialized.
	/// </summary>
	[DataContract]
    [Exclude(Feature.All)]
	[Route("/api/operation/tx/connect", "PUT, POST, DELETE")]
	public class ConnectionFromRxRequest : IReturn<ConnectionFromRxResponse>
	{
        [DataMember]
        public String Address { get; set; }

        [DataMember]
        public String SerialNumber { get; set; }

        [DataMember]
        public Dictionary<Int32, VideoOutputInformation> VideoOutputInfoByOutputIndex { get; set; }

        [DataMember]
        public Int32 DecodeBudget { get; set; }

        [DataMember]
        public List<USBDeviceInfo> USBDevices { get; set; }

        [DataMember]
        public GuestConnectionConstraint GuestConstraint { get; set; }

        [DataMember]
        public Boolean IsRs232Enabled { get; set; }

        [DataMember]
        public Boolean UpdateGuest { get; set; }

        /// <summary>
        /// The last three members have IsRequired = false, so a body without them still
        /// deserializes, leaving false, 0 and the enum's zero value.
        /// </summary>
        [DataMember(IsRequired = false)]
        public Boolean OnlyMarkUsbAsDisconnected { get; set; }

        [DataMember(IsRequired = false)]
        public Int32 BasePortLowerBound { get; set; }

        [DataMember(IsRequired = false)]
        public OperationalMode OperationalMode { get; set; }
	}
}
