/*
 * Declares ServiceStack request objects for transmitter operations. Each class binds a route and
 * verbs, marks with DataMember the fields serialized over the wire, and names through IReturn the
 * reply type a typed client deserializes. Exclude(Feature.All) keeps them out of ServiceStack's
 * generated features such as metadata.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Solnerel.WebServiceModel;

using ServiceStack;
using ServiceStack.DataAnnotations;

using Utilities.Device;

namespace Solnerel.ServiceInterface.WebServiceModel
{
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/mirror_setting_point_to_point", "PUT")]
    public class MirrorSettingsPointToPointRequest : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public MirrorSettingsInPointToPoint MirrorSettings { get; set; }
    }

    /// <summary>
    /// Its single field is optional: a client may omit it, and it then deserializes as null.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/point_to_point", "PUT")]
    public class PointToPointModeRequest : IReturn<AggregateResultResponse>
    {
        /// <summary>
        /// Firmware revision of receiver.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "RxFirmwareRevision", Description = "Firmware revision of receiver.", IsRequired = false)]
        public string RxFirmwareRevision { get; set; }
    }

    /// <summary>
    /// One body shape serves both PUT and DELETE on the preconnect route, so the HTTP verb is what
    /// tells the two calls apart.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/operation/tx/preconnect", "PUT, DELETE")]
    public class PreConnectionFromRxRequest : IReturn<AggregateResultResponse>
    {
        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public List<Solnerel.Types.USBDeviceInfo> USBDevices { get; set; }

        [DataMember]
        public long CurrentReceiverBootMark { get; set; }
    }

    /// <summary>
    /// Has no fields, lives under /internal_api rather than /api, and its typed reply is a bare
    /// bool.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/internal_api/apphost/context/init", "GET")]
    public class RetrieveAppHostInitRequest : IReturn<bool>
    {
    }
}
