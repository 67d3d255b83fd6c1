using System;
using System.Text;
using System.Runtime.Serialization;
using System.Collections.Generic;

using Solnerel.Types;
using Solnerel.WebServiceModel;

using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    /// <summary>
    /// Turns advanced display modes on or off on the transmitter.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/context/settings/tx/advanced_display_modes", "PUT")]
    public class UpdateAdvancedDisplayModesRequest : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public bool IsAdvancedDisplayModesEnabled { get; set; }
    }

    /// <summary>
    /// Sets whether the local console on the transmitter is allowed.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/context/settings/tx/local_console/allow", "PUT")]
    public class UpdateAllowLocalConsoleRequest : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public bool AllowLocalConsole { get; set; }
    }

    /// <summary>
    /// Sends updated EDID settings from a receiver, identified by serial number, without
    /// reconnecting; keys are transmitter output port indexes.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/edidupdate", "PUT")]
    public class UpdateEdidFromRx : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Key = physical index of an output port on the transmitter.
        /// </summary>
        [DataMember]
        public Dictionary<int, EdidSettings> EdidSettingsByOutputIndex { get; set; }
    }

    /// <summary>
    /// Changes frame rate decimation for an already connected receiver, identified by serial
    /// number.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/decimation", "POST")]
    public class UpdateFrameRateDecimationRequest : IReturn<AggregateResultResponse>
    {
        /// <summary>
        /// serial number of Rx
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// indicates whether decoder will instruct encoder to decimate frame based on decoder performance
        /// </summary>
        [DataMember]
        public bool IsFrameRateDecimationEnabled { get; set; }
    }

    /// <summary>
    /// Updates the congestion control level for one receiver while it stays connected.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/network_congestion_control", "POST")]
    public class UpdateNetworkCongestionControlLevelFromRxRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// serial number of Rx
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// information extracted from decoder statistics used by Tx to maintain audio/video stream within accetable latency
        /// </summary>
        [DataMember]
        public NetworkCongestionControlLevel NetworkCongestionControl { get; set; }
    }

    /// <summary>
    /// Changes internet optimisations for one connected receiver after the connection request has
    /// set them.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/reduce_over_internet_optimizations", "POST")]
    public class UpdateReduceOverInternetOptimizationsRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// The serial number of the Rx.
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Whether the transmitter should modify its internal settings to optimize its behavior over the internet.
        /// When the transmitter is operating under this mode, it may perform worse for non-internet deployments.
        /// </summary>
        [DataMember]
        public bool ReduceOverInternetOptimizations { get; set; }
    }

    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/usb_update", "POST")]
    public class UpdateTransmitterUSBDeviceInfoRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// indicates the IP address of the receiver owned by the calling receiver.
        /// </summary>
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// serial number of the device for this update applies to
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// indicates which USB devices are currently connected in the area of responsability of the device specified by the given serial number
        /// </summary>
        [DataMember]
        public List<USBDeviceInfo> AddedDevicesInfo { get; set; }

        /// <summary>
        /// indicates which USB devices are being disconnected in the area of responsability of the device specified by the given serial number
        /// </summary>
        [DataMember]
        public List<USBDeviceInfo> RemovedDevicesInfo { get; set; }

        /// <summary>
        /// Log text only; each list is skipped when null, and an empty list still prints its
        /// heading. Devices are appended without separators, so line breaks depend on each device's
        /// own ToString.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($@"UpdateTransmitterUSBDeviceInfoRequest Address={this.Address}, SerialNumber={this.SerialNumber}");

            if (AddedDevicesInfo != null)
            {
                sb.AppendLine("Added USB devices:");

                foreach (var device in AddedDevicesInfo)
                {
                    sb.Append(device);
                }
            }

            if (RemovedDevicesInfo != null)
            {
                sb.AppendLine("Removed USB devices:");

                foreach (var device in RemovedDevicesInfo)
                {
                    sb.Append(device);
                }
            }

            return sb.ToString();
        }
    }
}
