using System.Runtime.Serialization;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Rx
{
    /// <summary>
    /// Saved settings of one video output, kept in LocalSettings.MonitorsSettings in port order.
    /// </summary>
    [DataContract]
    public class MonitorSettings
    {
        [DataMember]
        public int PortIndex { get; set; }

        [DataMember]
        public MonitorOrientation Orientation { get; set; }
    }
}
