using System;
using System.Runtime.Serialization;

using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Solnerel.ServiceInterface.WebServiceModel
{


    /// <summary>
    /// Asks whether a compatible firmware package exists; ProductIdentifier may be left empty when
    /// the product is not known.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/updater/canupdate", "GET")]
    public class RetrieveFirmwareCanUpdateRequest : IReturn<RetrieveFirmwareCanUpdateResponse>
    {
        /// <summary>
        /// If known, the reference of the matching product for which we are looking for compatible firmware package.
        /// </summary>
        [DataMember]
        public string ProductIdentifier { get; set; }
    }

    /// <summary>
    /// Result of firmware update package availability check for a give Tx or Rx.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    public class RetrieveFirmwareCanUpdateResponse
    {
        /// <summary>
        /// The result of the firmware update package availability check for a give Tx or Rx.
        /// </summary>
        [DataMember]
        public bool HasPackage { get; set; }
    }

    /// <summary>
    /// Service request to retrieve device identification info related to the firmware updater current state.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/updater/info", "GET")]
    public class RetrieveFirmwareUpdaterInfoRequest : IReturn<RetrieveFirmwareUpdaterInfoResponse>
    {
    }

    /// <summary>
    /// Firmware updater reponse regarding current tx/rx identification informations.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    public class RetrieveFirmwareUpdaterInfoResponse
    {
        /// <summary>
        /// HARDWARE VERSION to display on updater with the firmware
        /// </summary>
        [DataMember]
        public string HARDWAREVERSION { get; set; }

        /// <summary>
        /// PCBNUMBER to display on updater with the firmware
        /// </summary>
        [DataMember]
        public string PCBNUMBER { get; set; }

        /// <summary>
        /// SUBSYSID to display on updater with the firmware
        /// </summary>
        [DataMember]
        public string SUBSYSID { get; set; }
    }

    /// <summary>
    /// Service request to retrieve last firmware update progress log, whether the update was successful or not.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/updater/log", "GET")]
    public class RetrieveFirmwareUpdaterLogRequest : IReturn<string>
    {
    }

    /// <summary>
    /// Service request to retrieve firmware updater running state including the firmware current update progression % when running.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/updater/running", "GET")]
    public class RetrieveFirmwareUpdaterRunningRequest : IReturn<RetrieveFirmwareUpdaterRunningResponse>
    {
    }

    /// <summary>
    /// Reponse whether the firmware updater is running, and if so its current progress in percent (0-100%).
    /// </summary>
    public class RetrieveFirmwareUpdaterRunningResponse
    {
        /// <summary>
        /// Indicates whether the firmware updater is currently running.
        /// </summary>
        public bool Running { get; set; }

        /// <summary>
        /// The current progress of the firmware update. Only significant when the firmware updater is currently running.
        /// </summary>
        public int PercentComplete { get; set; } = 0;
    }

    /// <summary>
    /// Update firmware request.
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    [Route("/api/updater/sync", "POST")]
    public class UpdateFirmwareRequest : IReturn<UpdateFirmwareResponse>
    {

        /// <summary>
        /// use credentials during point to point QE for server-to-server update scenario\n
        /// when <b>true</b>, the transfer of the downloaded package will fail due to authentication requirements
        /// </summary>
        [DataMember]
        public bool UsePointToPointCredentials { get; set; }
    }

    /// <summary>
    /// Update firmware result
    /// </summary>
    [Serializable]
    [DataContract]
    [Exclude(Feature.All)]
    public class UpdateFirmwareResponse
    {
        /// <summary>
        /// Succeed or error message with failure reason.
        /// </summary>
        [DataMember]
        public CommandResult Result { get; set; }
    }
}
