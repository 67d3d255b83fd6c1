/*
 * ServiceStack request DTOs: each class binds a route and its allowed HTTP verbs to a body whose
 * DataMember properties are serialized, and IReturn<T> sets the response type a typed client gets
 * back. Most routes sit under /api/operation/tx. Several requests carry a peer's Address and
 * SerialNumber together with the change being reported, such as RS-232 enablement or USB devices
 * added and removed. The classes hold no state and no logic, apart from one ToString that renders
 * the USB update as text.
 */
using Solnerel.Types;
using NLog;
using ServiceStack;
using ServiceStack.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Utilities.Device;
using Solnerel.WebServiceModel;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    /// <summary>
    /// This route accepts both POST and DELETE, so the same Address and SerialNumber body serves
    /// either verb.
    /// </summary>
    [Route("/api/operation/tx/audiobackchannel", Verbs = "POST, DELETE")]
    [DataContract]
    [Exclude(Feature.All)]
    public class RxAudioBackChannelRequest : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }
    }

    [Route("/api/operation/tx/rs232_update", Verbs = "POST")]
    [DataContract]
    [Exclude(Feature.All)]
    public class RS232SettingsUpdateFromRXRequest : IReturn<ResultResponse>
    {
        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public bool IsRS232Enabled { get; set; }
    }

    [Route("/api/operation/tx/usb_update", Verbs = "POST")]
    [DataContract]
    [Exclude(Feature.All)]
    public class UpdateTransmitterUSBDeviceInfoRequest : IReturn<ResultResponse>
    {
        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public List<USBDeviceInfo> AddedDevicesInfo { get; set; }

        [DataMember]
        public List<USBDeviceInfo> RemovedDevicesInfo { get; set; }

        /// <summary>
        /// Builds a multi-line description. The header line is always written. Each device section
        /// is written only when its list is non-null, so a null list is left out entirely, while an
        /// empty list still prints its heading with no entries under it. Devices are appended
        /// through their own ToString, and no separator is added between them here.
        /// </summary>
        public override string ToString()
        {
            StringBuilder bld = new StringBuilder();
            bld.AppendLine($"UpdateTransmitterUSBDeviceInfoRequest " +
                $"Address={Address}, SerialNumber={SerialNumber}");

            if (AddedDevicesInfo != null)
            {
                bld.AppendLine($"Added USB devices:");
                foreach (var d in AddedDevicesInfo)
                    bld.Append(d);
            }

            if (RemovedDevicesInfo != null)
            {
                bld.AppendLine($"Removed USB devices:");
                foreach (var d in RemovedDevicesInfo)
                    bld.Append(d);
            }

            return bld.ToString();
        }
    }

    /// <summary>
    /// Carries only the flag, sent with PUT to a context/settings route, and has no address or
    /// serial number, unlike the decimation request below.
    /// </summary>
    [Route("/api/context/settings/tx/advanced_display_modes", Verbs = "PUT")]
    [DataContract]
    [Exclude(Feature.All)]
    public class UpdateAdvancedDisplayModesRequest : IReturn<AggregateResultResponse> 
    {
        [DataMember]
        public bool IsAdvancedDisplayModesEnabled { get; set; }
    }

    [Route("/api/operation/tx/decimation", Verbs = "POST")]
    [DataContract]
    [Exclude(Feature.All)]
    public class UpdateFrameRateDecimationRequest : IReturn<AggregateResultResponse> 
    { 
        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public bool IsFrameRateDecimationEnabled { get; set; }
    }

    /// <summary>
    /// Has no members, so the route and the PUT verb alone make up the request.
    /// </summary>
    [Route("/api/operation/tx/point_to_point", Verbs = "PUT")]
    [DataContract]
    [Exclude(Feature.All)]
    public class PointToPointModeRequest : IReturn<AggregateResultResponse> { }


    [Route("/api/operation/tx/mirror_setting_point_to_point", Verbs = "PUT")]
    [DataContract]
    [Exclude(Feature.All)]
    public class MirrorSettingsPointToPointRequest : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public Utilities.Device.MirrorSettingsInPointToPoint MirrorSettings { get; set; }
    }

    /// <summary>
    /// Served under /internal_api instead of /api, and answered with a bare bool instead of a
    /// result object.
    /// </summary>
    [Route("/internal_api/apphost/context/init", Verbs = "GET")]
    [DataContract]
    [Exclude(Feature.All)]
    public class RetrieveAppHostInitRequest : IReturn<bool> { }
}
