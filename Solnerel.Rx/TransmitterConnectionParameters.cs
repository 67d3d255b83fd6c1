/*
 * Bundles one transmitter's connection state: uuid and address, appliance flag, presence,
 * whitelist mismatch and responsiveness, boot and EDID marks, fixed and variable information per
 * stream, guest information and routing scheme. The constructor only stores its arguments, and
 * every property is get-only.
 */
using System.Collections.Generic;

using Solnerel.Types;
using KVMClient;

namespace Solnerel.Rx
{
    internal class TransmitterConnectionParameters
    {
        public TransmitterConnectionParameters(
            string uuid,
            bool isAppliance,
            string address,
            bool isWhiteListMismatched,
            bool isPresent,
            UnitResponsiveness responsiveness,
            long bootMark,
            SortedList<StreamId, FixedStreamInfo> fixedStreamInfoByStreamId,
            SortedList<StreamId, VariableStreamInfo> variableStreamInfoByStreamId,
            GuestInformation guestInfo,
            RoutingScheme routingScheme,
            long edidMark)
        {
            Uuid = uuid;
            BootMark = bootMark;
            IsPresent = isPresent;
            IsWhiteListMismatched = isWhiteListMismatched;
            Responsiveness = responsiveness;
            IsAppliance = isAppliance;
            Address = address;
            // Reference-type arguments such as the sorted lists and GuestInfo are stored as given,
            // not copied, so later changes made by whoever holds them show through these
            // properties.
            FixedStreamInfoByStreamId = fixedStreamInfoByStreamId;
            VariableStreamInfoByStreamId = variableStreamInfoByStreamId;
            GuestInfo = guestInfo;
            RoutingScheme = routingScheme;
            EdidMark = edidMark;
        }

        public string Uuid { get; }
        public bool IsPresent { get; }
        public bool IsWhiteListMismatched { get; }
        public UnitResponsiveness Responsiveness { get; }
        public long BootMark { get; }
        public long EdidMark { get; }
        public bool IsAppliance { get; }
        public string Address { get; }

        public SortedList<StreamId, FixedStreamInfo> FixedStreamInfoByStreamId { get; }
        public SortedList<StreamId, VariableStreamInfo> VariableStreamInfoByStreamId { get; }

        public GuestInformation GuestInfo { get; }
        public RoutingScheme RoutingScheme { get; }
    }
}
