/*
 * Bundles what is known about a transmitter when connecting to it. This covers its identity and
 * address, connectable and HDCP state, boot and EDID marks, and guest and routing details. It also
 * holds per-stream fixed and variable information keyed by stream id. The constructor sets each
 * value once and the properties expose them read-only, while ToString renders them as a multi-line
 * dump.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using Solnerel.Types;

namespace Solnerel.Rx
{
    public class TransmitterConnectionParameters
    {
        /// <summary>
        /// Both stream lists are stored by reference, so although the properties are read-only,
        /// changes made to the lists by any other holder show through here.
        /// </summary>
        public TransmitterConnectionParameters(string uuid, bool isAppliance, string address, ConnectableState connectableState, bool isHdcpEnabled, long bootMark, SortedList<StreamId, FixedStreamInfo> fixedStreamInfoByStreamId, SortedList<StreamId, VariableStreamInfo> variableStreamInfoByStreamId, GuestInformation guestInfo, RoutingScheme routingScheme, long edidMark)
        {
            Uuid = uuid;
            BootMark = bootMark;
            ConnectableState = connectableState;
            IsHdcpEnabled = isHdcpEnabled;
            IsAppliance = isAppliance;
            Address = address;
            FixedStreamInfoByStreamId = fixedStreamInfoByStreamId;
            VariableStreamInfoByStreamId = variableStreamInfoByStreamId;
            GuestInfo = guestInfo;
            RoutingScheme = routingScheme;
            EdidMark = edidMark;
        }

        public string Uuid { get; }
        public ConnectableState ConnectableState { get; }
        public bool IsHdcpEnabled { get; }
        public long BootMark { get; }
        public long EdidMark { get; }
        public bool IsAppliance { get; }
        public string Address { get; }
        /// <summary>
        /// SortedList keeps entries ordered by StreamId, so ToString prints the streams in key
        /// order.
        /// </summary>
        public SortedList<StreamId, FixedStreamInfo> FixedStreamInfoByStreamId { get; }
        public SortedList<StreamId, VariableStreamInfo> VariableStreamInfoByStreamId { get; }
        public GuestInformation GuestInfo { get; }
        public RoutingScheme RoutingScheme { get; }

        /// <summary>
        /// Writes one line per scalar value, then for each stream list a blank line, a heading and
        /// one "key =&gt; value" line per entry.
        /// </summary>
        public override string ToString()
        {
            var rAsString = new StringBuilder();

            rAsString.AppendLine($"{nameof(TransmitterConnectionParameters)} for {Uuid}");
            rAsString.AppendLine($"{nameof(BootMark)}: {BootMark}");
            rAsString.AppendLine($"{nameof(ConnectableState)}: {ConnectableState}");
            rAsString.AppendLine($"{nameof(IsHdcpEnabled)}: {IsHdcpEnabled}");
            rAsString.AppendLine($"{nameof(IsAppliance)}: {IsAppliance}");
            rAsString.AppendLine($"{nameof(Address)}: {Address}");
            rAsString.AppendLine($"{nameof(RoutingScheme)}: {RoutingScheme}");
            rAsString.AppendLine($"{nameof(EdidMark)}: {EdidMark}");
            rAsString.AppendLine($"{nameof(GuestInfo)}: {GuestInfo}");
            rAsString.AppendLine();
            rAsString.AppendLine($"{nameof(FixedStreamInfoByStreamId)}:");
            foreach (var streamIdToFixedStreamInfoPair in FixedStreamInfoByStreamId)
            {
                rAsString.AppendLine($"{streamIdToFixedStreamInfoPair.Key} => {streamIdToFixedStreamInfoPair.Value}");
            }
            rAsString.AppendLine();
            rAsString.AppendLine($"{nameof(VariableStreamInfoByStreamId)}:");
            foreach (var streamIdToVariableStreamInfoPair in VariableStreamInfoByStreamId)
            {
                rAsString.AppendLine($"{streamIdToVariableStreamInfoPair.Key} => {streamIdToVariableStreamInfoPair.Value}");
            }

            return rAsString.ToString();
        }
    }
}
