/*
 * Holds one connection's name, id, mapping, transmitter parameters keyed by uuid, EDID mapping,
 * digital outputs and audio inputs keyed by port index, and RS-232 settings, all set once in the
 * constructor. IsAggregatedConnection and LightweightEquals only read these values.
 * LightweightEquals compares most members by reference, so two connections built from separate but
 * equal collections count as different.
 */
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;

namespace Solnerel.Rx
{
	internal class Connection
	{
		public Connection(string connectionName, string connectionId, ConnectionMapping connectionMapping, Dictionary<string, TransmitterConnectionParameters> transmittersByUuid, EdidMapping edidMapping, SortedList<int, OutputInformation> digitalOutputsByPortIndex, SortedList<int, AudioInputInformation> audioInputsByPortIndex, Rs232Settings rs232Settings)
		{
			ConnectionName = connectionName;
			ConnectionId = connectionId;
			Mapping = connectionMapping;
			TransmittersByUuid = transmittersByUuid;
			EdidsMapping = edidMapping;
			DigitalOutputsByPortIndex = digitalOutputsByPortIndex;
			AudioInputsByPortIndex = audioInputsByPortIndex;
			Rs232Settings = rs232Settings;
		}

		public string ConnectionName { get; private set; }
		public string ConnectionId { get; private set; }
		public ConnectionMapping Mapping { get; private set; }
		public Dictionary<string,TransmitterConnectionParameters> TransmittersByUuid { get; private set; }
		public EdidMapping EdidsMapping { get; private set; }
		public SortedList<int, OutputInformation> DigitalOutputsByPortIndex { get; private set; }
		public SortedList<int, AudioInputInformation> AudioInputsByPortIndex { get; private set; }
		public Rs232Settings Rs232Settings { get; private set; }

		/// <summary>
		/// True when there are two or more transmitters, or when any transmitter key differs from
		/// ConnectionId. A single entry keyed by the connection's own id gives false, and so does a
		/// null dictionary, because the lifted null comparisons evaluate to false.
		/// </summary>
		public bool IsAggregatedConnection => 
			TransmittersByUuid?.Count > 1 || TransmittersByUuid?.Any(i => i.Key != ConnectionId) == true;

		/// <summary>
		/// A null other returns false; the remaining checks run in order, and each one runs only
		/// while the previous ones have passed.
		/// </summary>
		public bool LightweightEquals(Connection other)
		{
			if (other == null)
			{
				return false;
			}

			var result = ConnectionName == other.ConnectionName && ConnectionId == other.ConnectionId;
			if (result)
			{
				result = ReferenceEquals(DigitalOutputsByPortIndex, other.DigitalOutputsByPortIndex);
			}
			if (result)
			{
				result = ReferenceEquals(AudioInputsByPortIndex, other.AudioInputsByPortIndex);
			}
			if (result)
			{
				result = Mapping == other.Mapping;
			}
			// Two distinct dictionaries still match when they hold the same keys and each key maps
			// to the same parameter instance. The keys are sorted before comparing, so insertion
			// order does not matter.
			if (result && !ReferenceEquals(TransmittersByUuid, other.TransmittersByUuid))
			{
				if (TransmittersByUuid == null || other.TransmittersByUuid == null)
				{
					result = false;
				}
				else if (TransmittersByUuid.Count != other.TransmittersByUuid.Count)
				{
					result = false;
				}
				else if (!TransmittersByUuid.Keys.OrderBy(t => t).SequenceEqual(other.TransmittersByUuid.Keys.OrderBy(t=>t)))
				{
					result = false;
				}
				else
				{
					foreach (var uuid in TransmittersByUuid.Keys)
					{
						if (!ReferenceEquals(TransmittersByUuid[uuid], other.TransmittersByUuid[uuid]))
						{
							result = false;
							break;
						}
					}
				}
			}

			if (result)
			{
                result = ReferenceEquals(EdidsMapping, other.EdidsMapping);
			}

		    return result;
		}
	}
}
