using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Solnerel.Types;
using Solnerel.WebServiceModel;

using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    /// <summary>
    /// The request indicating that Rx is establishing connection to the receiver.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/connection", "PUT, DELETE, GET")]
    public class ConnectionFromReceiverRequest : IReturn<ConnectionFromRxResponse>
    {
        /// <summary>
        /// IP address of the receiver.
        /// </summary>
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// serial number of Rx
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Key = physical index of an output port on the transmitter.
        /// </summary>
        [DataMember]
        public Dictionary<int, EdidSettings> EdidSettingsByOutputIndex { get; set; }

        /// <summary>
        /// decoder will skip frames to keep possible video to audio lag within this budget.
        /// </summary>
        [DataMember]
        public int DecodeBudget { get; set; }

        /// <summary>
        /// indicates whether RS-232 is enabled at Rx side
        /// </summary>
        [DataMember]
        public bool IsRs232Enabled { get; set; }

        /// <summary>
        /// Tx get the base port from Rx
        /// </summary>
        [DataMember]
        public int BasePortLowerBound { get; set; }

        /// <summary>
        /// Rx friendly name, provided during Tx/Rx commissioning
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        /// <summary>
        /// indicates whether decoder will instruct encoder to decimate frame based on decoder performance
        /// </summary>
        [DataMember]
        public bool IsFrameRateDecimationEnabled { get; set; }

        /// <summary>
        /// the mode of operation
        /// </summary>
        [DataMember(IsRequired = false)]
        public OperationalMode OperationalMode { get; set; }

        /// <summary>
        /// the congestion control level
        /// </summary>
        [DataMember(IsRequired = false)]
        public NetworkCongestionControlLevel NetworkCongestionControl { get; set; }

        /// <summary>
        /// indicates whether this Rx connection should set Tx to behave different when network is congested
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool ReduceOverInternetOptimizations { get; set; }
    }

    /// <summary>
    /// Same fields as ConnectionFromReceiverRequest on a separate route, without operational mode,
    /// congestion control or internet optimisation settings; both return ConnectionFromRxResponse.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/connect", "PUT, DELETE, GET")]
    public class ConnectionFromRxRequest : IReturn<ConnectionFromRxResponse>
    {
        /// <summary>
        /// IP address of the receiver.
        /// </summary>
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// serial number of Rx
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Key = physical index of an output port on the transmitter.
        /// </summary>
        [DataMember]
        public Dictionary<int, EdidSettings> EdidSettingsByOutputIndex { get; set; }

        /// <summary>
        /// decoder will skip frames to keep possible video to audio lag within this budget.
        /// </summary>
        [DataMember]
        public int DecodeBudget { get; set; }

        /// <summary>
        /// indicates whether RS-232 is enabled at Rx side
        /// </summary>
        [DataMember]
        public bool IsRs232Enabled { get; set; }

        /// <summary>
        /// Tx get the base port from Rx
        /// </summary>
        [DataMember]
        public int BasePortLowerBound { get; set; }

        /// <summary>
        /// Rx friendly name, provided during Tx/Rx commissioning
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        /// <summary>
        /// indicates whether decoder will instruct encoder to decimate frame based on decoder performance
        /// </summary>
        [DataMember]
        public bool IsFrameRateDecimationEnabled { get; set; }
    }

    /// <summary>
    /// Shared answer to both connection requests; NetChannelBasePort is zero when reset, otherwise
    /// the agreed base port.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ConnectionFromRxResponse
    {
        /// <summary>
        /// the connection result
        /// </summary>
        [DataMember]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// is the Rx connected as guest
        /// </summary>
        [DataMember]
        public bool IsConnectedAsGuest { get; set; }

        /// <summary>
        /// indicates that Rx can connect USB devices, for both kbm and USB redir
        /// </summary>
        [DataMember]
        public bool CanConnectUsbDevices { get; set; }

        /// <summary>
        /// Indicates the agreed upon base port number. Valid range when not reset to zero is TCP.MinPort to TCP.MaxPort.
        /// </summary>
        [DataMember]
        public int NetChannelBasePort { get; set; }

        /// <summary>
        /// service response status
        /// </summary>
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
