/*
 * Builds, for each transmitter UUID, a table from its four input port indexes to the receiver
 * video output indexes fed by that port, and uses it to choose which output's monitor EDID each
 * transmitter input gets. The constructor fills the table and two output index sets from a
 * ConnectionMapping. The CreateEdidsToApplyOnTransmitter overloads read the table and pass their
 * pick to ConvertOutputInformationToEdidSettings, which gives an empty EDID when nothing was
 * found.
 */
namespace Solnerel.Rx {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using AppAndDevice;
	using Solnerel.Device;
	using Solnerel.Types;

	public class EdidMapping {
		private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
		public HashSet<int> UsedVideoOutputPortIndexes { get; } = new HashSet<int>();
		/// <summary>
		/// Used outputs laid out as TILED_4; for these the replicated overload looks up the entry
		/// keyed by transmitter port instead of taking any entry.
		/// </summary>
		public HashSet<int> VideoOutputPortIndexesWithMultiStreams { get; } = new HashSet<int>();

		private Dictionary<string, Dictionary<int, HashSet<int>>> mapping;

		public EdidMapping(HashSet<string> uuids, ConnectionMapping mapping) {
			// Every UUID gets ports 0 to 3 up front, so every port shows up in the results even
			// with no outputs; a valid stream with an unknown UUID or a port index outside 0 to 3
			// makes the indexer below throw KeyNotFoundException.
			var mapping1 = new Dictionary<string, Dictionary<int, HashSet<int>>>(4);

			foreach (var uuid in uuids) {
				var innerMapping = new Dictionary<int, HashSet<int>>(4);

				for (var i = 0; i < 4; i++) {
					innerMapping[i] = new HashSet<int>();
				}

				mapping1[uuid] = innerMapping;
			}

			foreach (var keyValuePair in mapping.DisplayOutputLayoutById) {
				var streams = new List<StreamId>();
				if (keyValuePair.Value?.Streams != null) {
					streams.AddRange(keyValuePair.Value.Streams);
				}

				var outputIndex = keyValuePair.Key.ToIndex();
				var usedOutput = false;

				foreach (var stream in streams) {
					if (stream.IsValid()) {
						mapping1[stream.Uuid][stream.PortIndex].Add(outputIndex);
						usedOutput = true;
					}
				}

				if (usedOutput) {
					UsedVideoOutputPortIndexes.Add(outputIndex);

					// Value is non-null here because usedOutput needs at least one stream taken
					// from it.
					if (keyValuePair.Value.Layout == DisplayOutputLayoutType.TILED_4) {
						VideoOutputPortIndexesWithMultiStreams.Add(outputIndex);
					}
				}
			}

			this.mapping = mapping1;
		}

		public static EdidSettings ConvertOutputInformationToEdidSettings(OutputInformation digitalOutputInfo) {
			var edidSettings = new EdidSettings();

			if (digitalOutputInfo?.Video != null) {
				edidSettings.Information = new EdidInformation(digitalOutputInfo.Video.Edid) {
					Manufacturer = digitalOutputInfo.Video.MonitorManufacturer,
					Model = digitalOutputInfo.Video.MonitorModel,
					SerialNumber = digitalOutputInfo.Video.MonitorSerialNumber
				};

				var monitorRecommendedMode = digitalOutputInfo.Video.MonitorRecommendedMode;
				// A recommended mode is kept only when frame rate numerator, denominator, height
				// and width are all non-zero.
				if (monitorRecommendedMode != null
					&& monitorRecommendedMode.FrameRate.Numerator != 0
					&& monitorRecommendedMode.FrameRate.Denominator != 0
					&& monitorRecommendedMode.FrameSize.Height != 0
					&& monitorRecommendedMode.FrameSize.Width != 0) {

					var recommendedMode = monitorRecommendedMode.DeepClone() as VideoMode;
					edidSettings.Information.RecommendedMode = recommendedMode;
				}

				edidSettings.Information.IsAudioPresent = digitalOutputInfo.Audio != null;
			} else {
				// With no output or no video information the settings carry EmptyEDID, and neither
				// the recommended mode nor the audio flag is set here.
				edidSettings.Information = new EdidInformation(EdidInformation.EmptyEDID);
			}

			return edidSettings;
		}

		/// <summary>
		/// Returns null when the table or input is null, and an empty dictionary for an unknown
		/// UUID. For each port, outputs are probed in set order until a connected candidate is
		/// found; if none is, the last candidate found is kept. Example: port 1 feeds outputs {2,
		/// 5} and output 2 is TILED_4, so its entry keyed 1 is taken, and only if that one is
		/// disconnected does output 5 supply its first entry.
		/// </summary>
		public Dictionary<int, EdidSettings> CreateEdidsToApplyOnTransmitter(string transmitterUuid,
			Dictionary<int, Dictionary<int, OutputInformation>> filteredAndReplicatedEdidsByPortIndex) {
			if (mapping == null || filteredAndReplicatedEdidsByPortIndex == null) {
				return null;
			}

			var edidsToApplyByPortIndex = new Dictionary<int, EdidSettings>(5);

			if (mapping.TryGetValue(transmitterUuid, out var portMapping)) {
				foreach (var keyValuePair in portMapping) {
					OutputInformation modeToUse = null;

					foreach (var item in keyValuePair.Value) {
						if (filteredAndReplicatedEdidsByPortIndex.TryGetValue(item, out var innerEdids)
							&& innerEdids.Any()) {
							if (!VideoOutputPortIndexesWithMultiStreams.Contains(item)) {
								modeToUse = innerEdids.Values.FirstOrDefault();
							} else if (!innerEdids.TryGetValue(keyValuePair.Key, out modeToUse)) {
								Log.Warn($"Replicated output information not found for {keyValuePair.Key}, using first value.");
								modeToUse = innerEdids.Values.FirstOrDefault();
							}

							if (modeToUse.IsConnected) {
								break;
							}
						}
					}

					edidsToApplyByPortIndex[keyValuePair.Key] = ConvertOutputInformationToEdidSettings(modeToUse);
				}
			}

			return edidsToApplyByPortIndex;
		}

		/// <summary>
		/// Unlike the overload above, TryGetValue writes null on a miss, so when no output is
		/// connected the result is what the last probed output held, and a miss on that last probe
		/// gives an empty EDID.
		/// </summary>
		public Dictionary<int, EdidSettings> CreateEdidsToApplyOnTransmitter(string transmitterUuid,
					Dictionary<int, OutputInformation> filteredEdids) {

			if (mapping == null || filteredEdids == null) {
				return null;
			}

			var edidsToApplyByPortIndex = new Dictionary<int, EdidSettings>(5);

			if (mapping.TryGetValue(transmitterUuid, out var portMapping)) {
				foreach (var txInputPort in portMapping) {
					OutputInformation edidToUse = null;

					foreach (var rxOutputPort in txInputPort.Value) {
						if (filteredEdids.TryGetValue(rxOutputPort, out edidToUse)
							&& edidToUse.IsConnected) {

							break;
						}
					}

					edidsToApplyByPortIndex[txInputPort.Key] = ConvertOutputInformationToEdidSettings(edidToUse);
				}
			}

			return edidsToApplyByPortIndex;
		}

		/// <summary>
		/// Null for a blank UUID, a missing table or an unknown UUID; otherwise the live inner
		/// dictionary, so changes made by the caller alter this mapping.
		/// </summary>
		public Dictionary<int, HashSet<int>> GetRxOuputsByTxInputIndex(string transmitterUuid) {
			if (mapping == null || string.IsNullOrWhiteSpace(transmitterUuid)) {
				return null;
			}

			mapping.TryGetValue(transmitterUuid, out var portMapping);

			return portMapping;
		}
	}
}
