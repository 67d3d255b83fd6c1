/*
 * Base for receiver connection items. Subclasses supply transmitter connection parameters by UUID,
 * and the base derives connectability from them, builds a new connection mapping with audio and
 * RS-232 routing, and checks HDCP consistency. The connectability checks treat the item as
 * connectable when any one transmitter is, and gather the messages from every transmitter.
 * ConnectionChanged is an event object that carries the operational mode.
 */
using System.Collections.Generic;
using System.Linq;

using AppAndDevice;

using Solnerel.Types;

using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
    internal abstract class ConnectionItem
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        protected ConnectionItem(string uuid)
        {
            Uuid = uuid;
        }

        public string Uuid { get; protected set; }

        public string Name { get; protected set; }

        public CleanEvent<EventArgs<OperationalMode>> ConnectionChanged { get; private set; } = new CleanEvent<EventArgs<OperationalMode>>();

        /// <summary>
        /// Shorthands that discard the message list produced by the virtual overloads below.
        /// </summary>
        public bool IsConnectable() => this.IsConnectable(out _);

        public bool IsConnectableButStreamPresenceIgnored() => this.IsConnectableButStreamPresenceIgnored(out _);

        /// <summary>
        /// Iterates the parameters supplied by the subclass and skips null values. The result is an
        /// OR, so one connectable transmitter is enough, while messages from all non-null
        /// transmitters are appended in dictionary order. An empty dictionary yields false with an
        /// empty list.
        /// </summary>
        public virtual bool IsConnectable(out List<string> messages)
        {
            List<string> messageList = new List<string>();
            bool isConnectable = false;
            this.GetTransmitterConnectionParametersByUuids().Values.ForEach(tp =>
            {
                if (tp != null)
                {
                    isConnectable |= tp.ConnectableState.IsConnectable(out List<string> tm);
                    messageList.AddRange(tm);
                }
            });
            messages = messageList;
            return isConnectable;
        }

        /// <summary>
        /// Same OR-and-collect pattern as IsConnectable, but with the state check that ignores
        /// stream presence.
        /// </summary>
        public virtual bool IsConnectableButStreamPresenceIgnored(out List<string> messages)
        {
            List<string> messageList = new List<string>();
            bool isConnectable = false;
            this.GetTransmitterConnectionParametersByUuids().Values.ForEach(tp =>
            {
                if (tp != null)
                {
                    isConnectable |= tp.ConnectableState.IsConnectableButStreamPresenceIgnored(out List<string> tm);
                    messageList.AddRange(tm);
                }
            });
            messages = messageList;
            return isConnectable;
        }

        public abstract Dictionary<string, TransmitterConnectionParameters> GetTransmitterConnectionParametersByUuids();

        /// <summary>
        /// Only the display layouts are taken from connectionMapping, each deep-cloned so the new
        /// mapping shares no layout object with it; null layouts stay null. All audio and RS-232
        /// fields come from the arguments.
        /// </summary>
        protected ConnectionMapping CreateNewConnectionMappingWithAudio(ConnectionMapping connectionMapping,
            RxBackChannelAudioSource audioBackChannel, RxBackChannelAudioDestination audioBackChannelDestination,
            AudioOutputSource headphoneAudioSource, AudioOutputSource lineoutAudioSource,
            RxRegionSelection audioBackChannelDestinationStreamId, RxRegionAudioPlaybackSelection headphoneAudioSourceStreamId, RxRegionAudioPlaybackSelection lineoutAudioSourceStreamId,
            RxRegionSelection rs232DestinationRegion)
        {
            ConnectionMapping cm = new ConnectionMapping();
            foreach (KeyValuePair<RxDisplayOutputId, DisplayOutputLayout> kvp in connectionMapping.DisplayOutputLayoutById)
            {
                cm.DisplayOutputLayoutById[kvp.Key] = kvp.Value?.DeepClone() as DisplayOutputLayout;
            }

            cm.AudioBackChannelSource = audioBackChannel;
            cm.AudioBackChannelDestination = audioBackChannelDestination;
            cm.HeadphoneAudioSource = headphoneAudioSource;
            cm.LineoutAudioSource = lineoutAudioSource;

            // Each region is assigned only when its source or destination uses a stream. For
            // example, a headphone source other than AudioSourceInput or DigitalInput leaves
            // HeadphoneSourceRegion at the new mapping's default.
            if (audioBackChannelDestination == RxBackChannelAudioDestination.UpStream)
            {
                cm.AudioBackChannelDestinationRegion = audioBackChannelDestinationStreamId;
            }

            if (headphoneAudioSource == AudioOutputSource.AudioSourceInput || headphoneAudioSource == AudioOutputSource.DigitalInput)
            {
                cm.HeadphoneSourceRegion = headphoneAudioSourceStreamId;
            }

            if (lineoutAudioSource == AudioOutputSource.AudioSourceInput || lineoutAudioSource == AudioOutputSource.DigitalInput)
            {
                cm.LineoutSourceRegion = lineoutAudioSourceStreamId;
            }

            cm.Rs232DestinationRegion = rs232DestinationRegion;

            return cm;
        }

        /// <summary>
        /// Returns null when neither the receiver nor any transmitter uses HDCP, and false when
        /// only one side does. When both do, it checks each port marked usable in
        /// hdcpUsabilityByPortIndex and returns true if at least one such port has a display layout
        /// with a stream whose transmitter reports a detected video signal. With no transmitters,
        /// All yields true, so the plain-HDMI case applies.
        /// </summary>
        protected bool? IsHdcpSanityCorrect(Dictionary<string, TransmitterConnectionParameters> transmitterConnectionParameterByUuids,
            ReceiverConnectionSettings receiverSettings, SortedList<int, bool> hdcpUsabilityByPortIndex, ConnectionMapping mapping)
        {
            bool transmittersHavePlainHdmi = transmitterConnectionParameterByUuids.Values.All(cp => !cp.IsHdcpEnabled);
            if (!receiverSettings.IsHdcpEnabled && transmittersHavePlainHdmi)
            {
                return null;
            }

            if (receiverSettings.IsHdcpEnabled && !transmittersHavePlainHdmi)
            {
                var res = new List<bool>();
                foreach (var i in hdcpUsabilityByPortIndex.Where(p => p.Value))
                {
                    // Example: ports {0: true, 1: false} check only port 0. A stream counts only
                    // when its UUID has parameters and those parameters hold variable info for
                    // that exact stream id.
                    bool display = mapping.DisplayOutputLayoutById.TryGetValue(i.Key.FromPortIndex(), out var layout) &&
                        layout.Streams.Any(id =>
                            transmitterConnectionParameterByUuids.TryGetValue(id.Uuid, out var cp) &&
                            cp.VariableStreamInfoByStreamId.TryGetValue(id, out var vi) &&
                            vi.IsVideoSignalDetected);

                    res.Add(display);
                }

                return res.Any(i => i);
            }

            return false;
        }
    }
}
