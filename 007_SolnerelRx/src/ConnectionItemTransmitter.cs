/*
 * Tracks one transmitter's connection state as seen by a receiver. The full Update takes a device
 * snapshot, builds per-input stream information, boot and EDID marks and guest information, then
 * publishes a new TransmitterConnectionParameters and raises ConnectionChanged and the static
 * ConnectionParametersChanged event. The lighter Update reapplies only the connection method,
 * receiver address and routing scheme to the stream entries already built. Streams are keyed by
 * StreamId, made from the transmitter Uuid and an input port index. CreateConnection turns the
 * current parameters into a Connection with a direct output-to-stream mapping, and returns null
 * until a snapshot has initialized the streams.
 */
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Rx.WebService.Model;
using Solnerel.Types;
using KVMClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.Device;
using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
	using StreamInfoBySreamIdSortedList = SortedList<StreamId, VariableStreamInfo>;

	internal class ConnectionItemTransmitter : ConnectionItem
	{
		/// <summary>
		/// Shared by every transmitter item; raised only when transmitter state changed, so an
		/// EDID-only change does not raise it.
		/// </summary>
		public static event EventHandler<EventArgs<(TransmitterConnectionParameters, OperationalMode)>> ConnectionParametersChanged;

		public TransmitterConnectionParameters ConnectionParameters { get; private set; }

		private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

		/// <summary>
		/// Filled once during initialization, one entry per video input plus the appliance audio
		/// stream; later updates never change it.
		/// </summary>
		private readonly SortedList<StreamId, FixedStreamInfo> fixedStreamInfoByStreamId = new SortedList<StreamId, FixedStreamInfo>(5);

		/// <summary>
		/// Not readonly because both Update methods build a changed copy and assign it here only
		/// when some entry differs.
		/// </summary>
		private StreamInfoBySreamIdSortedList variableStreamInfoByStreamId = new StreamInfoBySreamIdSortedList(5);

		private DetailedDeviceType detailedDeviceType;

		private string address;

		private bool isInitialized;

		/// <summary>
		/// Starts at -1 so that the first positive boot mark counts as a change; values of zero or
		/// below are never adopted.
		/// </summary>
		private long bootMark = -1;

		private long edidMark = -1;

		/// <summary>
		/// Stays null unless the device is an appliance; code below uses null to mean there is no
		/// separate audio stream.
		/// </summary>
		private StreamId audioStreamId;

		/// <summary>
		/// Refreshed on each full Update from the IPv4 or IPv6 list, chosen by the primary host;
		/// the lighter Update reads it by port index.
		/// </summary>
		private List<string> multicastAddresses;
		private ConnectableState connectableState;

		private GuestInformation guestInformation = new GuestInformation();

		public ConnectionItemTransmitter(SecureUnitSnapshot transmitterSnapshot) : base(transmitterSnapshot.Uuid)
		{
			Name = transmitterSnapshot.LastKnownFriendlyName;
			detailedDeviceType = transmitterSnapshot.DetailedDeviceType;
		}

		/// <summary>
		/// Callers pass flags in snapshotUpdateType naming what changed; stream info is rebuilt
		/// only for the flags checked further down.
		/// </summary>
		public void Update(SecureUnitSnapshot transmitterSnapshot, ItemUpdateType snapshotUpdateType, ConnectableState connectableState, ConnectionMethod connectionMethod, OperationalMode operationalMode, string receiverAddress)
		{
			// A unit that is present but unresponsive counts as absent and cannot trigger
			// initialization.
			var isPresent = transmitterSnapshot.IsPresent && transmitterSnapshot.Responsiveness == UnitResponsiveness.Responsive;
			var context = transmitterSnapshot.Context;
			var inputsInformation = context?.CommonInformation?.InputsInformation;
			// Video inputs are those whose support includes video; analog audio inputs must be
			// audio-only with an analog signal type.
			var avInputs = inputsInformation?.Where(c => c.AVSupport.HasFlag(AVCombination.Video)).ToArray();
			var analogAudioInputs = inputsInformation?.Where(c => c.AVSupport == AVCombination.Audio && c.Audio.AudioSignalType == Types.AudioSignalType.Analog).ToArray();
			var isHdcpEnabled = context?.CommonSettings?.EnableHdcp ?? false;
			var friendlyName = context?.CommonSettings?.FriendlyName;
			// Brackets are stripped so an IPv6 host such as "[fe80::1]" is stored as "fe80::1" and
			// compares equal across updates.
			var newAddress = transmitterSnapshot?.Uri?.Primary?.Host?.TrimStart('[').TrimEnd(']');
			var hasDeviceResetOccurred = false;
			var isEdidUpdateNeeded = false;
			var isTransmitterStateUpdated = false;
			var isChanged = false;

			// Changes go into this copy so the live map stays untouched until the comparison loops
			// finish.
			var variableStreamInfoByStreamIdCopy = new StreamInfoBySreamIdSortedList(variableStreamInfoByStreamId);

			if (friendlyName != null && Name != friendlyName)
			{
				Name = friendlyName;
			}

			if (snapshotUpdateType.HasFlag(ItemUpdateType.EdidAndDeviceResetMarks))
			{
				var newEdidMark = context?.General?.EdidSettingsMark ?? -1;
				var newBootMark = context?.General?.BootMark ?? -1;

				// A new boot mark means the device restarted; this also forces the EDID mark below
				// to be taken again even if unchanged.
				if (newBootMark > 0 && bootMark != newBootMark)
				{
					hasDeviceResetOccurred = true;
					isTransmitterStateUpdated = true;
					bootMark = newBootMark;
				}

				if (newEdidMark > 0)
				{
					// When a device reset occurs, they are corrupted and should be discarded.
					// The next update will provide new correct data.
					if (hasDeviceResetOccurred || edidMark != newEdidMark)
					{
						edidMark = newEdidMark;
						isEdidUpdateNeeded = true;
					}
				}
			}

			if (address != newAddress)
			{
				address = newAddress;
				isTransmitterStateUpdated = true;
			}

			// One-time setup; it waits for a present unit that reports its inputs, so the stream
			// maps stay empty until then.
			if (!isInitialized & isPresent && avInputs != null)
			{
				if (detailedDeviceType == DetailedDeviceType.Unknown)
				{
					detailedDeviceType = transmitterSnapshot.DetailedDeviceType;
				}

				foreach (var inputInformation in avInputs)
				{
					var streamId = new StreamId(transmitterSnapshot.Uuid, inputInformation.PortIndex);

					// FixedStreamInfo
					fixedStreamInfoByStreamId[streamId] = CreateFixedStreamInfo(inputInformation.AVSupport);

					// VariableStreamInfo
					variableStreamInfoByStreamId[streamId] = new VariableStreamInfo();
				}

				// Appliances get one extra audio stream whose index equals the video input count,
				// so with two video inputs it gets index 2.
				if (detailedDeviceType.IsAppliance())
				{
					var count = avInputs.Length;
					audioStreamId = new StreamId(transmitterSnapshot.Uuid, count);
					fixedStreamInfoByStreamId[audioStreamId] = CreateFixedStreamInfo(AVCombination.Audio);
					variableStreamInfoByStreamId[audioStreamId] = new VariableStreamInfo();
				}

				isInitialized = true;
			}

			// The -1 value matches neither Multicast nor Unicast, so stream URLs stay null when
			// TxSettings is missing.
			var streamRoutingScheme = (RoutingScheme)(-1);
			var willForceStreamRoutingScheme = false;

			if (transmitterSnapshot?.Context?.TxSettings != null)
			{
				if (IPV4Address.TryParse(transmitterSnapshot.Uri.Primary.Host, out _))
				{
					multicastAddresses = transmitterSnapshot.Context.TxSettings.MulticastAddresses;
				}
				else
				{
					multicastAddresses = transmitterSnapshot.Context.TxSettings.MulticastAddressesIPv6;
				}

				streamRoutingScheme = transmitterSnapshot.Context.TxSettings.RoutingScheme;

				// In over-internet mode the WAN routing scheme replaces the device setting, and
				// the congestion-control flag is set only when that scheme is Unicast.
				if (operationalMode.IsOverInternetMode())
				{
					streamRoutingScheme = TxSettingsForcedForWanConnection.Settings.RoutingScheme;
					willForceStreamRoutingScheme = streamRoutingScheme == RoutingScheme.Unicast;
				}
			}

			// Only these update kinds cause per-stream information to be recomputed; other updates
			// reuse the existing entries.
			var hasSomeStateUpdated = (snapshotUpdateType & (ItemUpdateType.TxSettings |
							ItemUpdateType.TxEdid |
							ItemUpdateType.IO |
							ItemUpdateType.TxInformation |
							ItemUpdateType.NetworkDetails)) != 0;

			if (avInputs != null)
			{
				if (hasSomeStateUpdated)
				{
					foreach (var inputInformation in avInputs)
					{
						var streamId = new StreamId(transmitterSnapshot.Uuid, inputInformation.PortIndex);
						var newVariableStreamInfo = CreateVariableStreamInfo(transmitterSnapshot, inputInformation, Name, connectionMethod, receiverAddress, connectableState, streamRoutingScheme, willForceStreamRoutingScheme);
						variableStreamInfoByStreamId.TryGetValue(streamId, out var oldVariableStreamInfo);

						// Once a change is found, every later stream is also written into the
						// copy, even if its value is equal.
						if (isChanged || newVariableStreamInfo != oldVariableStreamInfo)
						{
							variableStreamInfoByStreamIdCopy[streamId] = newVariableStreamInfo;
							isChanged = true;
						}
					}
				}
			}
			else
			{
				// Without reported video inputs, every stream except the audio stream gets info
				// built from a null input, so it reports no signal or stream.
				var videoStreamIdsToRemove = variableStreamInfoByStreamId.Keys.ToList();

				if (audioStreamId != null)
				{
					videoStreamIdsToRemove.Remove(audioStreamId);
				}

				var newVariableStreamInfo = CreateVariableStreamInfo(transmitterSnapshot, null, Name, connectionMethod, receiverAddress, connectableState, streamRoutingScheme, willForceStreamRoutingScheme);
				foreach (var videoStreamId in videoStreamIdsToRemove)
				{
					variableStreamInfoByStreamId.TryGetValue(videoStreamId, out var oldVariableStreamInfo);

					if (isChanged || newVariableStreamInfo != oldVariableStreamInfo)
					{
						isChanged = true;
						variableStreamInfoByStreamIdCopy[videoStreamId] = newVariableStreamInfo;
					}
				}
			}

			// The audio stream takes its state from the first analog audio-only input, or from no
			// input when there is none.
			if (audioStreamId != null & hasSomeStateUpdated)
			{
				InputInformation inputInformation = analogAudioInputs != null ? analogAudioInputs.FirstOrDefault() : null;
				var newVariableStreamInfo = CreateVariableStreamInfo(transmitterSnapshot, inputInformation, Name, connectionMethod, receiverAddress, connectableState, streamRoutingScheme, willForceStreamRoutingScheme);

				variableStreamInfoByStreamId.TryGetValue(audioStreamId, out var oldVariableStreamInfo);

				if (isChanged || newVariableStreamInfo != oldVariableStreamInfo)
				{
					variableStreamInfoByStreamIdCopy[audioStreamId] = newVariableStreamInfo;
					isChanged = true;
				}
			}

			if (isChanged)
			{
				variableStreamInfoByStreamId = variableStreamInfoByStreamIdCopy;
				isTransmitterStateUpdated = true;
			}

			// A first update, a change in connectable state or a change in the HDCP setting all
			// count as a state update.
			if (ConnectionParameters == null || this.connectableState != connectableState || isHdcpEnabled != ConnectionParameters.IsHdcpEnabled)
			{
				this.connectableState = connectableState;
				isTransmitterStateUpdated = true;
			}

			var transmitterSettings = context?.TxSettings;
			var transmitterInformation = context?.TxInformation;

			if ((snapshotUpdateType.HasFlag(ItemUpdateType.TxInformation)) ||
				(snapshotUpdateType.HasFlag(ItemUpdateType.NetworkDetails)))
			{
				if (transmitterInformation != null && transmitterSettings != null)
				{
					// Falls back from the friendly name to the receiver UUID, then to an empty
					// string when both are missing.
					var connectedReceiverFriendlyName = string.IsNullOrWhiteSpace(transmitterInformation.ConnectedReceiverFriendlyName) ? (transmitterInformation.ConnectedReceiverUuid ?? string.Empty) : transmitterInformation.ConnectedReceiverFriendlyName;
					var connectedGuestReceiverFriendlyNames = transmitterInformation.ConnectedGuestReceiverFriendlyNamesByUuid.IsNullOrEmpty() ?
											transmitterInformation.ConnectedGuestReceiverUuids :
											new HashSet<string>(transmitterInformation.ConnectedGuestReceiverFriendlyNamesByUuid.Values);

					var newGuestInformation = new GuestInformation(
						transmitterSettings.GuestConstraint,
						connectedReceiverFriendlyName,
						connectedGuestReceiverFriendlyNames);
					// The previous guest information is handed to the new object before the two
					// are compared.
					newGuestInformation.InitializeNewlyConnectedDisconnected(guestInformation);

					if (guestInformation != newGuestInformation)
					{
						guestInformation = newGuestInformation;
						isTransmitterStateUpdated = true;
					}
				}
			}

			// An EDID-only change rebuilds the parameters and signals ConnectionChanged without
			// raising ConnectionParametersChanged.
			if (isTransmitterStateUpdated || isEdidUpdateNeeded)
			{
				ConnectionParameters = new TransmitterConnectionParameters(
					Uuid,
					detailedDeviceType.IsAppliance(),
					address,
					connectableState,
					isHdcpEnabled,
					bootMark,
					fixedStreamInfoByStreamId,
					variableStreamInfoByStreamId,
					guestInformation,
					streamRoutingScheme,
					edidMark);
				ConnectionChanged?.Signal(this, new EventArgs<OperationalMode>(operationalMode));

				if (isTransmitterStateUpdated)
				{
					ConnectionParametersChanged?.Invoke(this, new EventArgs<(TransmitterConnectionParameters, OperationalMode)>((ConnectionParameters, operationalMode)));
				}
			}
		}

		/// <summary>
		/// Recomputes only the routing-dependent fields of existing streams, for example after the
		/// receiver address or operational mode changes, without a new snapshot.
		/// </summary>
		public void Update(ConnectionMethod connectionMethod, OperationalMode operationalMode, string receiverAddress)
		{
			var isChanged = false;
			var variableStreamInfoByStreamIdCopy = new StreamInfoBySreamIdSortedList(variableStreamInfoByStreamId);

			var streamRoutingScheme = (RoutingScheme)(-1);
			var willForceStreamRoutingScheme = false;

			// Before the first full Update builds parameters the scheme stays at the -1 value, so
			// rebuilt URLs are null.
			if (ConnectionParameters != null)
			{
				streamRoutingScheme = ConnectionParameters.RoutingScheme;

				if (operationalMode.IsOverInternetMode())
				{
					streamRoutingScheme = TxSettingsForcedForWanConnection.Settings.RoutingScheme;
					willForceStreamRoutingScheme = streamRoutingScheme == RoutingScheme.Unicast;
				}
			}

			foreach (var variableStreamInfoByStreamIdEntry in variableStreamInfoByStreamId)
			{
				// ElementAtOrDefault yields null when the port index is past the list, as for an
				// audio stream whose index exceeds the address count.
				var multicastAddress = multicastAddresses?.ElementAtOrDefault(variableStreamInfoByStreamIdEntry.Key.PortIndex);

				var newVariableStreamInfo = CreateVariableStreamInfo(multicastAddress, variableStreamInfoByStreamIdEntry.Value, streamRoutingScheme, connectionMethod, receiverAddress, willForceStreamRoutingScheme);
				{
					if (isChanged || newVariableStreamInfo != variableStreamInfoByStreamIdEntry.Value)
					{
						variableStreamInfoByStreamIdCopy[variableStreamInfoByStreamIdEntry.Key] = newVariableStreamInfo;
						isChanged = true;
					}
				}
			}

			if (isChanged)
			{
				variableStreamInfoByStreamId = variableStreamInfoByStreamIdCopy;
			}

			// Parameters are only replaced once the full Update has created them; connectable
			// state and HDCP are carried over from the previous parameters.
			if (isChanged && ConnectionParameters != null)
			{
				ConnectionParameters = new TransmitterConnectionParameters(
					Uuid,
					detailedDeviceType.IsAppliance(),
					address,
					ConnectionParameters.ConnectableState,
					ConnectionParameters.IsHdcpEnabled,
					bootMark,
					fixedStreamInfoByStreamId,
					variableStreamInfoByStreamId,
					guestInformation,
					streamRoutingScheme,
					edidMark);
				ConnectionChanged?.Signal(this, new EventArgs<OperationalMode>(operationalMode));
				ConnectionParametersChanged?.Invoke(this, new EventArgs<(TransmitterConnectionParameters, OperationalMode)>((ConnectionParameters, operationalMode)));
			}
		}

		public Connection CreateConnection(SortedList<int, OutputInformation> digitalOutputsByPortIndex,
			SortedList<int, AudioInputInformation> audioInputsByPortIndex,
			ReceiverConnectionSettings receiverSettings,
			SortedList<int, bool> hdcpUsabilityByPortIndex,
			HashSet<int> allowedOutputPortIndexes)
		{
			// Returns null when the item is not connectable or not yet initialized, logging each
			// reason on its own indented line.
			if (!IsConnectableButStreamPresenceIgnored(out var reasons) || !isInitialized)
			{
				Log.Debug(Name + ":" + Environment.NewLine + string.Join(Environment.NewLine + "\t", reasons));

				return null;
			}

			var transmitterConnectionParametersByUuids = GetTransmitterConnectionParametersByUuids();

			var initialMapping = CreateDirectRxTxMapping(digitalOutputsByPortIndex, allowedOutputPortIndexes);
			var connectionMapping = CreateNewConnectionMappingWithAudio(initialMapping, receiverSettings.AudioBackChannel, receiverSettings.AudioBackChannelDestination, receiverSettings.HeadphoneAudioSource, receiverSettings.LineoutAudioSource);
			// The result is three-valued; null is treated below like a correct HDCP state.
			var isHdcpSanityCorrect = IsHdcpSanityCorrect(transmitterConnectionParametersByUuids, receiverSettings, hdcpUsabilityByPortIndex, connectionMapping);

			// In the case of a direct stream, stop sourcing the HDCP stream if the sanity is not correct
			if (!(isHdcpSanityCorrect ?? true))
			{
				// Replaces the audio-aware mapping with a plain direct mapping that allows every
				// output from 0 to Count-1.
				connectionMapping = CreateDirectRxTxMapping(digitalOutputsByPortIndex, new HashSet<int>(Enumerable.Range(0, digitalOutputsByPortIndex.Count)));
			}

			var edidMapping = new EdidMapping(new HashSet<string> { this.Uuid }, connectionMapping);

			var connection = new Connection(
				Name,
				this.Uuid,
				connectionMapping,
				transmitterConnectionParametersByUuids,
				edidMapping,
				digitalOutputsByPortIndex,
				audioInputsByPortIndex,
				receiverSettings.Rs232Settings,
				isHdcpSanityCorrect);

			return connection;
		}

		/// <summary>
		/// Always a single entry mapping this transmitter's Uuid to its current parameters, which
		/// may still be null.
		/// </summary>
		public override Dictionary<string, TransmitterConnectionParameters> GetTransmitterConnectionParametersByUuids()
		{
			return new Dictionary<string, TransmitterConnectionParameters>
			{
				[Uuid] = ConnectionParameters
			};
		}

		private static FixedStreamInfo CreateFixedStreamInfo(AVCombination type)
		{
			return new FixedStreamInfo(type);
		}

		/// <summary>
		/// Builds stream state from the snapshot; a null inputInformation yields a stream with no
		/// signal, no stream presence and no EDID.
		/// </summary>
		private static VariableStreamInfo CreateVariableStreamInfo(SecureUnitSnapshot transmitter,
			InputInformation inputInformation,
			string transmitterFriendlyName,
			ConnectionMethod connectionMethod,
			string receiverAddress,
			ConnectableState connectableState,
			RoutingScheme routingScheme,
			bool isNetworkCongestionControlSupported)
		{
			var transmitterIPAddress = transmitter?.IPAddressToUse;
			var isUnitPresent = transmitter?.IsPresent ?? false;
			var newUrl = transmitterIPAddress;
			string multicastAddress = null;

			var isStreamPresent = false;
			StreamInformation streamInformation;

			// For Multicast the address list matches the family of IPAddressToUse and is indexed
			// by port; a null input uses index -1, which gives null.
			if (routingScheme == RoutingScheme.Multicast)
			{
				if (IPV4Address.TryParse(transmitterIPAddress, out var _))
				{
					multicastAddress = transmitter?.Context.TxSettings.MulticastAddresses?.ElementAtOrDefault(inputInformation?.PortIndex ?? -1);
				}
				else if (IPV6Address.TryParse(transmitterIPAddress, out var _))
				{
					multicastAddress = transmitter?.Context.TxSettings.MulticastAddressesIPv6?.ElementAtOrDefault(inputInformation?.PortIndex ?? -1);
				}
			}
			else if (routingScheme == RoutingScheme.Unicast)
			{
				// For Unicast the stream URL is the receiver's own address.
				multicastAddress = receiverAddress;
			}

			TxEdidInformation txEdidInformation = null;

			if (transmitter?.Context?.TxInformation != null)
			{
				var hasInputUsability = inputInformation?.PortIndex != null;

				if (hasInputUsability)
				{
					if (routingScheme == RoutingScheme.Multicast)
					{
						// Multicast presence comes from the transmitter's report for that port,
						// and is false when no report matches.
						streamInformation = transmitter.Context.TxInformation.StreamsInformation?.FirstOrDefault(s => s.PortIndex == inputInformation.PortIndex);
						isStreamPresent = streamInformation?.IsPresent ?? false;
					}
					else if (routingScheme == RoutingScheme.Unicast)
					{
						// Unicast streams are taken as present whenever the input is known.
						isStreamPresent = true;
					}

					transmitter.Context.TxInformation.FixedEdidsByInput.TryGetValue(inputInformation.PortIndex, out txEdidInformation);
				}
			}

			var isUnitKnown = transmitter != null;

			// Stream presence needs the unit present, its secure link ready, a signal on the input
			// and the stream itself present.
			var isIoPresent = isUnitPresent && transmitter.IsSecureLinkReady && (inputInformation?.Video?.IsVideoSignalPresent ?? false);
			var isVideoStreamPresent = isIoPresent && isStreamPresent;

			var isIoPresentForAudio = isUnitPresent && transmitter.IsSecureLinkReady && (inputInformation?.Audio?.IsAudioSignalPresent ?? false);
			var isAudioStreamPresent = isIoPresentForAudio && isStreamPresent;

			var isWhiteListMismatched = connectableState.HasFlag(ConnectableState.WhitelistMismatch);

			var url = multicastAddress;
			var friendlyName = transmitterFriendlyName;
			var tid = newUrl;
			var videoParameters = inputInformation?.Video?.VideoParameters;

			var connectedMethod = connectionMethod;
			var receiverIPAddress = receiverAddress;
			var isEdidFixed2 = txEdidInformation?.IsFixed ?? false;
			// Same conditions as isIoPresent, so this reports the signal without requiring the
			// network stream.
			var isVideoSignalDetected = isUnitPresent && transmitter.IsSecureLinkReady && (inputInformation?.Video?.IsVideoSignalPresent ?? false);

			return new VariableStreamInfo(isUnitKnown, isUnitPresent, isVideoStreamPresent, isAudioStreamPresent, isWhiteListMismatched, url, friendlyName, tid, videoParameters, connectedMethod, receiverIPAddress, isEdidFixed2, isVideoSignalDetected, isNetworkCongestionControlSupported);
		}

		/// <summary>
		/// Copies every field of the current info except URL, connection method, receiver address
		/// and the congestion-control flag, which are recomputed here.
		/// </summary>
		private static VariableStreamInfo CreateVariableStreamInfo(string multicastAddress, VariableStreamInfo currentVariableStreamInfo, RoutingScheme routingScheme, ConnectionMethod connectionMethod, string receiverAddress, bool isNetworkCongestionControlSupported)
		{
			string url = null;
			if (routingScheme == RoutingScheme.Multicast)
			{
				url = multicastAddress;
			}
			else if (routingScheme == RoutingScheme.Unicast)
			{
				url = receiverAddress;
			}

			return new VariableStreamInfo(currentVariableStreamInfo.IsUnitKnown,
						currentVariableStreamInfo.IsUnitPresent,
						currentVariableStreamInfo.IsVideoStreamPresent,
						currentVariableStreamInfo.IsAudioStreamPresent,
						currentVariableStreamInfo.IsWhiteListMismatched,
						url,
						currentVariableStreamInfo.FriendlyName,
						currentVariableStreamInfo.Url,
						currentVariableStreamInfo.VideoParameters,
						connectionMethod,
						receiverAddress,
						currentVariableStreamInfo.IsEdidFixed,
						currentVariableStreamInfo.IsVideoSignalDetected,
						isNetworkCongestionControlSupported);
		}

		/// <summary>
		/// For each allowed output below the output count: outputs below the device's video IO
		/// count show this transmitter's stream with the same index, the rest get a null layout.
		/// With three outputs, video IO count 2 and all allowed, outputs 0 and 1 show streams 0 and
		/// 1, and output 2 gets null.
		/// </summary>
		private ConnectionMapping CreateDirectRxTxMapping(SortedList<int, OutputInformation> digitalOutputsByPortIndex, HashSet<int> allowedOutputPortIndexes)
		{
			var videoIoCount = detailedDeviceType.VideoIOCount();
			var outputCount = digitalOutputsByPortIndex.Count;

			// Handling all the `allowedOutputPortIndexes` allows to restore the default mapping
			var connectionMapping = new ConnectionMapping();
			for (var i = 0; i < outputCount; i++)
			{
				if (allowedOutputPortIndexes.Contains(i))
				{
					var rxDisplayOutputId = i.FromPortIndex();
					// An index that converts to the default identifier is logged and left out of
					// the mapping.
					if (rxDisplayOutputId == default)
					{
						Log.Error($"Failed to convert the output index {i} to an RxDisplayId.");

						continue;
					}

					DisplayOutputLayout displayOutputLayout = null;
					if (i < videoIoCount)
					{
						displayOutputLayout = new DisplayOutputLayout() { Layout = DisplayOutputLayoutType.One1x1 };

						var streamId = new StreamId(Uuid, i);
						displayOutputLayout.Streams.Add(streamId);
					}

					connectionMapping.DisplayOutputLayoutById.Add(rxDisplayOutputId, displayOutputLayout);
				}
			}

			return connectionMapping;
		}
	}
}
