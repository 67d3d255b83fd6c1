using System;
using System.Collections.Generic;
using FrameworkHelper;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ServiceStack;

namespace Solnerel.Types
{
	/// <summary>
	/// Represents the connection of the audio and video streams between the transmitter and receiver.
	/// </summary>
	[DataContract]
	[Api("Represents the connection of the audio and video streams between the transmitter and receiver.")]
	public class ConnectionMapping : IEquatable<ConnectionMapping>, IDeepCloneable
	{

		#region Properties 

		/// <summary>
		/// Gets the destination output and the layout to apply on the given output.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "DisplayOutputLayoutById", Description = "Dictionary of layouts to apply on the audio/video output indexed by the output identifier.", AllowMultiple = true, IsRequired = true)]
		[ApiAllowableValues("DisplayOutputLayout", typeof(RxDisplayOutputId))]
		public Dictionary<RxDisplayOutputId, DisplayOutputLayout> DisplayOutputLayoutById { get; private set; } = new Dictionary<RxDisplayOutputId, DisplayOutputLayout>(5);

		/// <summary>
		/// Gets or sets the source of the audio back channel.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "AudioBackChannelSource", Description = "Source of the audio back channel.", IsRequired = true)]
		[ApiAllowableValues("AudioBackChannelSource", typeof(RxBackChannelAudioSource))]
		public RxBackChannelAudioSource AudioBackChannelSource { get; set; } = RxBackChannelAudioSource.AutoDetect;

		/// <summary>
		/// Gets or sets the receiver audio back channel destination.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "AudioBackChannelDestination", Description = "Receiver audio back channel destination.", IsRequired = true)]
		[ApiAllowableValues("AudioBackChannelDestination", typeof(RxBackChannelAudioDestination))]
		public RxBackChannelAudioDestination AudioBackChannelDestination { get; set; } = RxBackChannelAudioDestination.TxOnMonitor1;

		/// <summary>
		/// Gets or sets the region on the receiver identifying the transmitter where to send the audio back channel.
		/// </summary>
		/// <remarks>This information is only used when the <see cref="AudioBackChannelDestination"/> property is set to <see cref="RxBackChannelAudioDestination.RegionSelection"/>.</remarks>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = "AudioBackChannelDestinationRegion", Description = "Region on the receiver identifying the transmitter where to send the audio back channel.", IsRequired = false)]
		public RxRegionSelection AudioBackChannelDestinationRegion { get; set; }

		/// <summary>
		/// Gets or sets the audio source sent to the headphones.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "HeadphoneAudioSource", Description = "Audio source sent to the headphones.", IsRequired = true)]
		[ApiAllowableValues("HeadphoneAudioSource", typeof(AudioOutputSource))]
		public AudioOutputSource HeadphoneAudioSource { get; set; } = AudioOutputSource.TxLineIn;

		/// <summary>
		/// Gets or sets the audio from stream sent to the headphones.
		/// </summary>
		/// <remarks>This information is only used when the <see cref="HeadphoneAudioSource"/> property is set to <see cref="AudioOutputSource.RegionSelectionDigital"/> or <see cref="AudioOutputSource.RegionSelectionAnalog" />.</remarks>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = "HeadphoneSourceRegion", Description = "Audio from stream sent to the headphones.", IsRequired = false)]
		public RxRegionAudioPlaybackSelection HeadphoneSourceRegion { get; set; }

		/// <summary>
		/// Gets or sets the audio source sent to the Line OUT output.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "LineoutAudioSource", Description = "Audio source sent to the Line OUT output.", IsRequired = true)]
		[ApiAllowableValues("LineoutAudioSource", typeof(AudioOutputSource))]
		public AudioOutputSource LineoutAudioSource { get; set; }

		/// <summary>
		/// Gets or sets the audio from stream sent to the Line out port.
		/// </summary>
		/// <remarks>This information is only used when the <see cref="LineoutAudioSource"/> property is set to <see cref="AudioOutputSource.RegionSelectionDigital"/> or <see cref="AudioOutputSource.RegionSelectionAnalog" />.</remarks>
		[DataMember(IsRequired =false)]
		[ApiMember(Name = "LineoutSourceRegion", Description = "Audio from stream sent to the Line out port.", IsRequired = false)]
		public RxRegionAudioPlaybackSelection LineoutSourceRegion { get; set; }

		/// <summary>
		/// Gets or sets the region on the receiver identifying the transmitter where to connect the Rs232 client.
		/// </summary>
		/// <remarks>This information is only used when the stream selection is the region selection of the receiver and a transmitter is selected in this region.</remarks>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = "Rs232DestinationRegion", Description = "Region on the receiver identifying the transmitter where to connect the Rs232 client.", IsRequired = false)]
		public RxRegionSelection Rs232DestinationRegion { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Compare two objects
		/// </summary>
		/// <param name="left">The object to compare with <paramref name="right"/></param>
		/// <param name="right">The object to compare <paramref name="left"/> to</param>
		/// <returns>True if equals; false otherwise.</returns>
		public static bool operator ==(ConnectionMapping left, ConnectionMapping right)
		{
			// Same reference, including both null, is equal without calling Equals, so two null
			// mappings compare equal.
			if (ReferenceEquals(left, right))
			{
				return true;
			}
			if (left is null || right is null)
			{
				return false;
			}
			return left.Equals(right);

		}

		/// <summary>
		/// Compare two objects
		/// </summary>
		/// <param name="left">The object to compare with <paramref name="right"/></param>
		/// <param name="right">The object to compare <paramref name="left"/> to</param>
		/// <returns>True if different; false if equals.</returns>
		public static bool operator !=(ConnectionMapping left, ConnectionMapping right)
		{
			// Defined through == so the null rules stay identical for both operators.
			return !(left == right);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// A non-ConnectionMapping argument becomes null here and so compares unequal.
			return Equals(obj as ConnectionMapping);
		}

		/// <summary>
		/// Compare if two objects are the same.
		/// </summary>
		/// <param name="other">The object to be compared to.</param>
		/// <returns>True if equals; false otherwise</returns>
		public bool Equals(ConnectionMapping other)
		{
			if (other is null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// Plain enum fields are compared first because they are cheap; the dictionary and
			// region checks run only while the result is still true.
			bool result = AudioBackChannelSource == other.AudioBackChannelSource
				&& AudioBackChannelDestination == other.AudioBackChannelDestination
				&& HeadphoneAudioSource == other.HeadphoneAudioSource
				&& LineoutAudioSource == other.LineoutAudioSource;

			// don't compare classes if there's a different.
			if (result)
			{
				// Layouts are compared per output identifier through the helper, so the outputs
				// must match by key as well as by layout.
				result = DictionaryHelper.CompareDictionaries(DisplayOutputLayoutById, other.DisplayOutputLayoutById);
			}

			// if a stream ID identify the back channel destination, compare its identifier
			if (result && AudioBackChannelDestination == RxBackChannelAudioDestination.RegionSelection)
			{
				// The back channel region counts only when the destination is RegionSelection;
				// with any other destination two mappings with different regions are still equal.
				result = AudioBackChannelDestinationRegion == other.AudioBackChannelDestinationRegion;
			}
			// if a region is selected, the stream Id is not used, else the stream is used and the region not.
			if (result )
			{
				// The headphone region is compared only for the two region-selection sources, so a
				// leftover region under another source does not affect equality.
				if (HeadphoneAudioSource == AudioOutputSource.RegionSelectionDigital || HeadphoneAudioSource == AudioOutputSource.RegionSelectionAnalog)
				{
					result = HeadphoneSourceRegion == other.HeadphoneSourceRegion;
				}
			}

			// if a region is selected, the stream Id is not used, else the stream is used and the region not.
			if (result)
			{
				// Same rule as the headphone region: the line out region matters only for the two
				// region-selection sources.
				if (LineoutAudioSource == AudioOutputSource.RegionSelectionDigital || LineoutAudioSource == AudioOutputSource.RegionSelectionAnalog)
				{
					result = LineoutSourceRegion == other.LineoutSourceRegion;
				}
			}
			if (result)
			{
				// The RS-232 region is always compared, unlike the audio regions, because no
				// source property gates it.
				result = Rs232DestinationRegion == other.Rs232DestinationRegion;
			}

			return result;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Each step rotates the hash left by two bits and adds the next field; the fields and
			// conditions must mirror Equals so equal mappings hash equally.
			int hashCode = AudioBackChannelSource.GetHashCode();
			hashCode = (hashCode << 2 | hashCode >> 30) + AudioBackChannelDestination.GetHashCode();
			hashCode = (hashCode << 2 | hashCode >> 30) + HeadphoneAudioSource.GetHashCode();
			hashCode = (hashCode << 2 | hashCode >> 30) + LineoutAudioSource.GetHashCode();

			if(DisplayOutputLayoutById != null)
			{
				// Only the layout values are mixed in, not the output keys; equal mappings still
				// hash equally, and mappings that differ only by key collide.
				// The layout hashes are summed first so the insertion order does not matter.
				int layoutsHash = 0;
				foreach (var layout in DisplayOutputLayoutById.Values)
				{
					layoutsHash = unchecked(layoutsHash + (layout?.GetHashCode() ?? 0));
				}
				hashCode = (hashCode << 2 | hashCode >> 30) + layoutsHash;
			}

			// Hashed under the same condition Equals uses, so an ignored region cannot change the
			// hash of equal mappings.
			if (AudioBackChannelDestination == RxBackChannelAudioDestination.RegionSelection)
			{
				hashCode = (hashCode << 2 | hashCode >> 30) + (AudioBackChannelDestinationRegion?.GetHashCode() ?? 0);
			}

			// The digital and analog cases are separate branches but only one can hold, so at most
			// one region term is added, matching Equals.
			if (HeadphoneAudioSource == AudioOutputSource.RegionSelectionDigital)
			{
				hashCode = (hashCode << 2 | hashCode >> 30) + (HeadphoneSourceRegion?.GetHashCode() ?? 0);
			}

			if (HeadphoneAudioSource == AudioOutputSource.RegionSelectionAnalog)
			{
				hashCode = (hashCode << 2 | hashCode >> 30) + (HeadphoneSourceRegion?.GetHashCode() ?? 0);
			}

			if (LineoutAudioSource == AudioOutputSource.RegionSelectionDigital)
			{
				hashCode = (hashCode << 2 | hashCode >> 30) + (LineoutSourceRegion?.GetHashCode() ?? 0);
			}

			if (LineoutAudioSource == AudioOutputSource.RegionSelectionAnalog)
			{
				hashCode = (hashCode << 2 | hashCode >> 30) + (LineoutSourceRegion?.GetHashCode() ?? 0);
			}

			// Always hashed, matching the unconditional comparison in Equals.
			hashCode = (hashCode << 2 | hashCode >> 30) + (Rs232DestinationRegion?.GetHashCode() ?? 0);

			return hashCode;
		}

		/// <inheritdoc />
		public virtual object DeepClone()
		{
			return DeepClone(new ConnectionMapping());
		}

		/// <summary>
		/// Perform a deep copy from the current instance to the given one.
		/// </summary>
		/// <param name="obj">The object to populate.</param>
		/// <returns>The deep clone <paramref name="obj"/>.</returns>
		public ConnectionMapping DeepClone(ConnectionMapping obj)
		{
			// A null target yields null instead of throwing.
			if (obj == null)
			{
				return null;
			}

			// Enum values are copied directly; the dictionary and region objects are cloned below
			// so the copy shares no mutable state.
			obj.AudioBackChannelSource = AudioBackChannelSource;
			obj.AudioBackChannelDestination = AudioBackChannelDestination;
			obj.HeadphoneAudioSource = HeadphoneAudioSource;
			obj.LineoutAudioSource = LineoutAudioSource;

			// Clone the display layout on outputs
			obj.DisplayOutputLayoutById = new Dictionary<RxDisplayOutputId, DisplayOutputLayout>(DisplayOutputLayoutById.Count);
			// Null layouts are kept as null entries so the key set of the copy matches the source.
			foreach (KeyValuePair<RxDisplayOutputId, DisplayOutputLayout> item in DisplayOutputLayoutById)
			{
				obj.DisplayOutputLayoutById[item.Key] = item.Value?.DeepClone() as DisplayOutputLayout;
			}

			// Clone the stream used for audio back if any.
			obj.AudioBackChannelDestinationRegion = AudioBackChannelDestinationRegion?.DeepClone() as RxRegionSelection;
			
			// Clone the stream used for headphone source if any.
			obj.HeadphoneSourceRegion = HeadphoneSourceRegion?.DeepClone() as RxRegionAudioPlaybackSelection;

			// Clone the stream used for lineout source if any.
			obj.LineoutSourceRegion = LineoutSourceRegion?.DeepClone() as RxRegionAudioPlaybackSelection;

			// Clone the stream used for rs232 if any.
			obj.Rs232DestinationRegion = Rs232DestinationRegion?.DeepClone() as RxRegionSelection;

			return obj;
		}

		/// <summary>
		/// Compare if two objects are the same considering only video/audio in outputs.
		/// </summary>
		/// <param name="other">The object to be compared to.</param>
		/// <returns>True if equals; false otherwise</returns>
		public bool DisplayPortOutputEquals(ConnectionMapping other)
		{
			// Unlike Equals, this ignores every audio and RS-232 setting and looks only at the
			// output layouts.
			if (other is null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// only compare the display ports
			return DictionaryHelper.CompareDictionaries(DisplayOutputLayoutById, other.DisplayOutputLayoutById);
		}

		/// <inheritdoc />
		public override string ToString()
		{
			StringBuilder text = new StringBuilder("ConnectionMapping:" + Environment.NewLine, 128);
			text.AppendLine($"{nameof(AudioBackChannelSource)}: {AudioBackChannelSource}");
			text.AppendLine($"{nameof(AudioBackChannelDestination)}: {AudioBackChannelDestination}");
			text.AppendLine($"{nameof(AudioBackChannelDestinationRegion)}: {AudioBackChannelDestinationRegion}");
			text.AppendLine($"{nameof(HeadphoneAudioSource)}: {HeadphoneAudioSource}");
			text.AppendLine($"{nameof(HeadphoneSourceRegion)}: {HeadphoneSourceRegion}");
			text.AppendLine($"{nameof(LineoutAudioSource)}: {LineoutAudioSource}");
			text.AppendLine($"{nameof(LineoutSourceRegion)}: {LineoutSourceRegion}");
			text.AppendLine($"{nameof(Rs232DestinationRegion)}: {Rs232DestinationRegion}");

			text.AppendLine("DisplayOutputLayoutById:");
			// Outputs are listed after the scalar fields, one line per key.
			foreach (KeyValuePair<RxDisplayOutputId, DisplayOutputLayout> item in DisplayOutputLayoutById)
			{
				text.AppendLine($"{item.Key} => {item.Value}");
			}

			return text.ToString();
		}

		#endregion 

		#region Stream lookup methods

		/// <summary>
		/// Determine if a transmitter identifier is used in this connection mapping.
		/// </summary>
		/// <param name="txUuid">The identifier of the transmitter to be looked for</param>
		/// <remarks>This method parse all the display output are try to find the transmitter in at least one display layout.
		/// It doesn't take into account the other context elements.</remarks>
		/// <returns>True if a transmitter for the display layout; false otherwise.</returns>
		public bool IsUsingTransmitterAsVideoSource(string txUuid)
		{
			// Browse all outputs layout sources.
			foreach (DisplayOutputLayout layout in DisplayOutputLayoutById.Values)
			{
				// For each layout, look at the streams.
				if (layout != null)
				{
					// Every stream is matched, valid or not, so an unused entry carrying the same
					// identifier would also count.
					foreach (StreamId layoutStreamId in layout.Streams)
					{
						if (layoutStreamId.Uuid == txUuid)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Retrieve all valid streams from all the layouts.
		/// </summary>
		/// <returns>The list of valid stream identifiers; empty if no stream are in display layout.</returns>
		public IEnumerable<StreamId> RetrieveAllStreamsIdsInDisplayOutputLayouts()
		{
			// The set removes streams repeated across several outputs, relying on StreamId
			// equality.
			HashSet<StreamId> collected = new HashSet<StreamId>();

			// For each display, add all the valid streams
			foreach (DisplayOutputLayout layout in DisplayOutputLayoutById.Values)
			{
				if (layout != null)
				{
					foreach (StreamId streamId in layout.Streams)
					{
						// Invalid streams, such as unused slots, are left out of the result.
						if (streamId.IsValid())
						{
							collected.Add(streamId);
						}
					}
				}
			}

			return collected;
		}

		/// <summary>
		/// Retrieve all valid transmitters from all the layouts.
		/// </summary>
		/// <returns>The list of valid transmitter identifiers; empty if no transmitter is in display layout.</returns>
		public IEnumerable<string> RetrieveTransmittersInDisplayLayouts()
		{
			// A transmitter feeding several outputs or regions appears only once.
			HashSet<string> collected = new HashSet<string>();

			// For each display, add all the valid transmitters
			foreach (DisplayOutputLayout layout in DisplayOutputLayoutById.Values)
			{
				if (layout != null)
				{
					foreach (StreamId streamId in layout.Streams)
					{
						if (streamId.IsValid())
						{
							collected.Add(streamId.Uuid);
						}
					}
				}
			}

			return collected;
		}
		#endregion
	}
}
