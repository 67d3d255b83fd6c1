/*
 * Maps each transmitter uuid to the receiver display outputs that show each of its four video
 * input port indexes, and uses that map to pick which monitor's EDID each transmitter input gets.
 * One constructor builds the map from a connection layout. The other maps input i to output i for
 * every uuid. CreateEdidsToFilter blanks outputs that no stream uses. The
 * CreateEdidsToApplyOnTransmitter overloads then walk the map per transmitter input, pick a
 * connected output and turn it into EdidSettings through ConvertOutputInformationToEdidSettings,
 * which falls back to the empty EDID when there is no video information.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

using Solnerel.Types;
using Utilities.Device;
using AppAndDevice;

namespace Solnerel.Rx
{
	internal class EdidMapping
	{

		private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

		/// <summary>
		/// Receiver output indexes that at least one valid stream is routed to, or all of 0..3 with
		/// the uuid-only constructor; CreateEdidsToFilter keeps EDIDs only for these.
		/// </summary>
		public HashSet<int> UsedVideoOutputPortIndexes { get; } = new HashSet<int>();

		/// <summary>
		/// Outer key is the transmitter uuid, inner key the transmitter input port index, and the
		/// value is the set of receiver output indexes fed by that input.
		/// </summary>
		private Dictionary<string, Dictionary<int, HashSet<int>>> mapping;

		public EdidMapping(HashSet<string> uuids, ConnectionMapping mapping)
		{
			var edidByRxOutByVideoInByUuid = new Dictionary<string, Dictionary<int, HashSet<int>>>(4);
			foreach (var uuid in uuids)
			{
				var edidByRxOutByVideoInByIndex = new Dictionary<int, HashSet<int>>(4);
				// Every input 0..3 of every uuid gets a set seeded with -1, so an input with no
				// route still has an entry and still receives an EdidSettings later.
				for (var i = 0; i < 4; i++)
					edidByRxOutByVideoInByIndex.Add(i, new HashSet<int> { -1 });

				edidByRxOutByVideoInByUuid.Add(uuid, edidByRxOutByVideoInByIndex);
			}

			foreach (var item in mapping.DisplayOutputLayoutById)
			{
				var videoInStreamIds = new List<StreamId>();

				if (item.Value?.Streams != null)
					videoInStreamIds.AddRange(item.Value.Streams);

				foreach (var videoInIdx in videoInStreamIds)
				{
					if (videoInIdx.IsValid())
					{
						// Stream uuids must be among the given uuids and port indexes within 0..3,
						// or the indexer throws KeyNotFoundException. Example: a layout for output
						// 2 that streams input 1 of uuid A adds 2 to mapping[A][1].
						edidByRxOutByVideoInByUuid[videoInIdx.Uuid][videoInIdx.PortIndex].Add(item.Key.ToIndex());
						UsedVideoOutputPortIndexes.Add(item.Key.ToIndex());
					}
				}
			}

			this.mapping = edidByRxOutByVideoInByUuid;
		}

		public EdidMapping(HashSet<string> uuids)
		{
			Dictionary<int, HashSet<int>> rxDisplayOutpuyByTxInputPortIndex = new Dictionary<int, HashSet<int>>(4);
			for (int i = 0; i < 4; i++)
			{
				rxDisplayOutpuyByTxInputPortIndex[i] = new HashSet<int> { i };
				UsedVideoOutputPortIndexes.Add(i);
			}

			var dict = new Dictionary<string, Dictionary<int, HashSet<int>>>();
			// Every uuid is given the same inner dictionary instance, so a change made through one
			// uuid's map shows under all of them.
			uuids.ToList().ForEach(x => dict.Add(x, rxDisplayOutpuyByTxInputPortIndex));

			mapping = dict;
		}

		public Dictionary<int, HashSet<int>> GetRxOuputsByTxInputIndex(string transmitterUuid)
		{
			if (mapping == null || string.IsNullOrWhiteSpace(transmitterUuid))
			{
				return null;
			}

			// TryGetValue leaves the result null for an unknown uuid; a found map is the live
			// inner dictionary, not a copy.
			mapping.TryGetValue(transmitterUuid, out var rxOutPortIndexByTxInPortIndex);

			return rxOutPortIndexByTxInPortIndex;
		}

		public Dictionary<int, OutputInformation> CreateEdidsToFilter(IDictionary<int, OutputInformation> digitalOuputInformationByPortIndex)
		{
			// All on an empty dictionary is true, so an empty input also yields null.
			if (digitalOuputInformationByPortIndex == null || digitalOuputInformationByPortIndex.Values.All(o => !o.IsConnected))
			{
				return null;
			}

			Dictionary<int, OutputInformation> filteredEdids = new Dictionary<int, OutputInformation>(4);

			foreach (var item in digitalOuputInformationByPortIndex)
			{
				if (UsedVideoOutputPortIndexes.Contains(item.Key))
				{
					filteredEdids[item.Key] = item.Value;
				}
				else
				{
					// Unused ports keep their key with a null value, so the result has exactly the
					// input's keys.
					filteredEdids[item.Key] = null;
				}
			}

			return filteredEdids;
		}

		public Dictionary<int, EdidSettings> CreateEdidsToApplyOnTransmitter(string transmitterUuid, Dictionary<RxDisplayOutputId, Dictionary<int, OutputInformation>> filteredEdids)
		{
			if (mapping == null || filteredEdids == null)
			{
				return null;
			}

			Dictionary<int, EdidSettings> edidSetting = new Dictionary<int, EdidSettings>(5);

			if (mapping.TryGetValue(transmitterUuid, out var rxOutPortIndexByTxInPortIndex))
			{
				foreach (var item in rxOutPortIndexByTxInPortIndex)
				{
					OutputInformation selectedDigOut = null;

					foreach (var rxOutPortIdex in item.Value)
					{
						if (filteredEdids.TryGetValue(rxOutPortIdex.ToRxDisplayOutputId(), out var filtered))
						{
							if (0 < filtered.Count)
							{
								// Takes the first entry in the dictionary's enumeration order. If
								// it is connected it is removed, so the next transmitter input
								// mapped to the same receiver output gets the following entry;
								// this changes the caller's dictionaries.
								var keyValue = filtered.FirstOrDefault();

								if (keyValue.Value.IsConnected)
								{
									selectedDigOut = keyValue.Value;
									filtered.Remove(keyValue.Key);
									break;
								}
							}
						}
					}

					// If nothing connected was found, null is passed and the input gets the empty
					// EDID.
					edidSetting[item.Key] = ConvertOutputInformationToEdidSettings(selectedDigOut);
				}
			}

			return edidSetting;
		}

		public Dictionary<int, EdidSettings> CreateEdidsToApplyOnTransmitter(string transmitterUuid, Dictionary<int, OutputInformation> filteredEdids)
		{
			if (mapping == null || filteredEdids == null)
			{
				return null;
			}

			Dictionary<int, EdidSettings> edidSetting = new Dictionary<int, EdidSettings>(5);

			if (mapping.TryGetValue(transmitterUuid, out var rxOutPortIndexByTxInPortIndex))
			{
				foreach (var item in rxOutPortIndexByTxInPortIndex)
				{
					OutputInformation selectedDigOut = null;

					foreach (var rxOutPortIdex in item.Value)
					{
                        // TryGetValue writes selectedDigOut on every try, so with no connected
                        // match it ends as the last lookup left it: null on a miss, or a found but
                        // disconnected output.
                        if (filteredEdids.TryGetValue(rxOutPortIdex, out selectedDigOut) && selectedDigOut.IsConnected)
                        {
                            break;
                        }
					}

					edidSetting[item.Key] = ConvertOutputInformationToEdidSettings(selectedDigOut);
				}
			}

			return edidSetting;
		}

		public static EdidSettings ConvertOutputInformationToEdidSettings(OutputInformation digitalOutputInfo)
		{
			EdidSettings edidSettings = new EdidSettings();

			if (digitalOutputInfo?.Video != null)
			{
				edidSettings.Information = new EdidInformation(digitalOutputInfo.Video.Edid)
				{
					Manufacturer = digitalOutputInfo.Video.MonitorManufacturer,
					Model = digitalOutputInfo.Video.MonitorModel,
					SerialNumber = digitalOutputInfo.Video.MonitorSerialNumber
				};

				VideoMode recomendedMode = digitalOutputInfo.Video.MonitorRecommendedMode;

				// A mode is kept only when frame rate numerator, denominator, width and height are
				// all nonzero; it is deep cloned so the settings do not share the caller's
				// VideoMode.
				if (recomendedMode != null && recomendedMode.FrameRate.Numerator != 0 && recomendedMode.FrameRate.Denominator != 0 && recomendedMode.FrameSize.Height != 0 && recomendedMode.FrameSize.Width != 0)
				{
					edidSettings.Information.RecommendedMode = recomendedMode.DeepClone() as VideoMode;
				}

				edidSettings.Information.IsAudioPresent = (digitalOutputInfo.Audio != null);
			}
			else
			{
				edidSettings.Information = new EdidInformation(EdidInformation.EmptyEDID);
			}

			return edidSettings;
		}
	}
}
