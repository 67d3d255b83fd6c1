using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using ServiceStack;
using FrameworkHelper;


namespace Solnerel.Types
{
#region Connection mapping
/// <summary>
/// Defines the rules to connect any AV Transmitter output to a Receiver
/// AV input. At least one output layout must be defined in the list of
/// channel heads.
/// </summary>
[DataContract, Serializable]
[Api("Represents the connection of the audio and video streams between the transmitter and receiver.")]
public class ConnectionMapping : IEquatable<ConnectionMapping>, IDeepCloneable
{
    #region Properties
    /// <summary>
    /// A dictionary of Display output layouts. Each element is a collection of stream indices
    /// associated to a display output. The list is allowed to be incomplete or to include 
    /// invalid entries.
    /// </summary>
    [DataMember, ApiMember(Name="DisplayOutputLayoutById", Description="Dictionary of layouts to apply on the audio/video output indexed by the output identifier.", AllowMultiple=true, IsRequired=true), ApiAllowableValues("DisplayOutputLayout", typeof(RxDisplayOutputId))]
    public Dictionary<RxDisplayOutputId, DisplayOutputLayout> DisplayOutputLayoutById { get; private set; } = 
        new Dictionary<RxDisplayOutputId, DisplayOutputLayout>(5);

    /// <summary>
    /// Source to use for the audio back channel.
    /// </summary>
    [DataMember, ApiMember(Name="AudioBackChannelSource", Description="Source of the audio back channel.", IsRequired=true), ApiAllowableValues("AudioBackChannelSource", typeof(RxBackChannelAudioSource))]
    public RxBackChannelAudioSource AudioBackChannelSource { get; set; } = RxBackChannelAudioSource.AutoDetect;

    /// <summary>
    /// Transmitter audio back channel destination. This must be set.
    /// </summary>
    [DataMember, ApiMember(Name="AudioBackChannelDestination", Description="Receiver audio back channel destination.", IsRequired=true), ApiAllowableValues("AudioBackChannelDestination", typeof(RxBackChannelAudioDestination))]
    public RxBackChannelAudioDestination AudioBackChannelDestination { get; set; } = RxBackChannelAudioDestination.TxOnMonitor1;

    /// <summary>
    /// Audio source to send to the headphones.
    /// </summary>
    [DataMember, ApiMember(Name="HeadphoneAudioSource", Description="Audio source sent to the headphones.", IsRequired=true), ApiAllowableValues("HeadphoneAudioSource", typeof(AudioOutputSource))]
    public AudioOutputSource HeadphoneAudioSource { get; set; } = AudioOutputSource.TxLineIn;

    /// <summary>
    /// Audio source to send to the Line OUT output.
    /// </summary>
    [DataMember, ApiMember(Name="LineoutAudioSource", Description="Audio source sent to the Line OUT output.", IsRequired=true), ApiAllowableValues("LineoutAudioSource", typeof(AudioOutputSource))]
    public AudioOutputSource LineoutAudioSource { get; set; }

    /// <summary>
    /// Identifies the region on the receiver that will determine the transmitter where 
    /// to send the audio back channel.
    /// </summary>
    [DataMember(IsRequired=false), ApiMember(Name="AudioBackChannelDestinationRegion", Description="Region on the receiver identifying the transmitter where to send the audio back channel.", IsRequired=false)]
    public RxRegionSelection AudioBackChannelDestinationRegion { get; set; }

    /// <summary>
    /// Selection of the audio that will be sent to the local headphones.
    /// </summary>
    [DataMember(IsRequired=false), ApiMember(Name="HeadphoneSourceRegion", Description="Audio from stream sent to the headphones.", IsRequired=false)]
    public RxRegionAudioPlaybackSelection HeadphoneSourceRegion { get; set; }

    /// <summary>
    /// Audio selection that will be sent to Line out port.
    /// </summary>
    [DataMember(IsRequired=false), ApiMember(Name="LineoutSourceRegion", Description="Audio from stream sent to the Line out port.", IsRequired=false)]
    public RxRegionAudioPlaybackSelection LineoutSourceRegion { get; set; }

    /// <summary>
    /// Identifies the region on the receiver that will determine the transmitter it will connect RS232 client.
    /// </summary>
    [DataMember(IsRequired=false), ApiMember(Name="Rs232DestinationRegion", Description="Region on the receiver identifying the transmitter where to connect the Rs232 client.", IsRequired=false)]
    public RxRegionSelection Rs232DestinationRegion { get; set; }
    #endregion // Properties

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the ConnectionMapping class.
    /// </summary>
    public ConnectionMapping()
    {
    }
    #endregion // Constructors

    #region Operators
    /// <summary>
    /// Overrides the equality operator.
    /// </summary>
    /// <param name="left">Left hand operand.</param>
    /// <param name="right">Right hand operand.</param>
    /// <returns>True if objects are well identical.</returns>
    public static bool operator == (ConnectionMapping left, ConnectionMapping right)
    {
      if (ReferenceEquals(left, right)) return true;

      if ((object) left == null || (object) right == null) return false;

      return left.Equals(right);
    }

    /// <summary>
    /// Overrides the different operator.
    /// </summary>
    /// <param name="left">Left hand operand.</param>
    /// <param name="right">Right hand operand.</param>
    /// <returns>True if objects are not identical.</returns>
    public static bool operator != (ConnectionMapping left, ConnectionMapping right)
    {
      return !(left == right);
    }
    #endregion // Operators

    #region Methods
    /// <summary>
    /// Checks to see if object is equal to this instance.
    /// </summary>
    /// <param name="obj">Object being compared to this instance.</param>
    /// <returns>True if object is equal to this instance, false otherwise.</returns>
    public override bool Equals (object obj)
    {
        return Equals(obj as ConnectionMapping);
    }

    /// <summary>
    /// Checks to see if ConnectionMapping object is equal to this instance
    /// </summary>
    /// <param name="other">ConnectionMapping object being compared to this instance</param>
    /// <returns>True if ConnectionMapping object is equal to this instance, false otherwise.</returns>
    public bool Equals (ConnectionMapping other)
    {
      // Unlike the other types here, there is no GetType check, so a derived mapping can equal a
      // base one.
      if ((object) other == null) return false;

      if (ReferenceEquals(this, other)) return true;

      // first we compare the simpler components
      var result = 
          AudioBackChannelSource == other.AudioBackChannelSource &&
          AudioBackChannelDestination == other.AudioBackChannelDestination &&
          HeadphoneAudioSource == other.HeadphoneAudioSource &&
          LineoutAudioSource == other.LineoutAudioSource;

      // Compare the dictionaries of Display outputs
      if (result)
      {
        result = DictionaryHelper.CompareDictionaries(DisplayOutputLayoutById, other.DisplayOutputLayoutById);
      }

      // Each region only counts when its selector asks for region selection. With any other
      // destination, differing regions still compare equal.
      if (result && (AudioBackChannelDestination == RxBackChannelAudioDestination.RegionSelection))
      {
        // The selector was already found equal above, so checking this side alone is enough.
        result = (AudioBackChannelDestinationRegion == other.AudioBackChannelDestinationRegion);
      }

      if (result && ((HeadphoneAudioSource == AudioOutputSource.RegionSelectionDigital) ||
          (HeadphoneAudioSource == AudioOutputSource.RegionSelectionAnalog)))
      {
        result = (HeadphoneSourceRegion == other.HeadphoneSourceRegion);
      }

      if (result && ((LineoutAudioSource == AudioOutputSource.RegionSelectionDigital) ||
          (LineoutAudioSource == AudioOutputSource.RegionSelectionAnalog)))
      {
        result = (LineoutSourceRegion == other.LineoutSourceRegion);
      }

      // The RS232 region has no selector and is always compared.
      if (result)
      {
        result = (Rs232DestinationRegion == other.Rs232DestinationRegion);
      }

      return result;
    }

    /// <summary>
    /// Returns the hashcode for this instance.
    /// </summary>
    /// <returns>The hashcode for this instance</returns>
    public override Int32 GetHashCode ()
    {  
      var returnValue = AudioBackChannelSource.GetHashCode();
      unchecked
      {
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + AudioBackChannelDestination.GetHashCode();
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + HeadphoneAudioSource.GetHashCode();
        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + LineoutAudioSource.GetHashCode();

        // Layout hashes are summed first, so equal dictionaries filled in a different order
        // still hash alike.
        if (DisplayOutputLayoutById != null)
        {
          var layoutsHash = 0;
          foreach (var dol in DisplayOutputLayoutById.Values)
          {
            layoutsHash += (dol != null ? dol.GetHashCode() : 0);
          }
          returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + layoutsHash;
        }

        // Regions are hashed under the same conditions that Equals compares them, so equal
        // mappings keep equal hashes.
        if (AudioBackChannelDestination == RxBackChannelAudioDestination.RegionSelection)
        {
          returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + (AudioBackChannelDestinationRegion?.GetHashCode() ?? 0);
        }

        if (HeadphoneAudioSource == AudioOutputSource.RegionSelectionDigital)
        {
          returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + (HeadphoneSourceRegion?.GetHashCode() ?? 0);
        }

        if (HeadphoneAudioSource == AudioOutputSource.RegionSelectionAnalog)
        {
          returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + (HeadphoneSourceRegion?.GetHashCode() ?? 0);
        }

        if (LineoutAudioSource == AudioOutputSource.RegionSelectionDigital)
        {
          returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + (LineoutSourceRegion?.GetHashCode() ?? 0);
        }

        if (LineoutAudioSource == AudioOutputSource.RegionSelectionAnalog)
        {
          returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + (LineoutSourceRegion?.GetHashCode() ?? 0);
        }

        returnValue = (returnValue << 2 | returnValue >> (32 - 2)) + (Rs232DestinationRegion?.GetHashCode() ?? 0);
      }
      return returnValue;
    }

    /// <summary>
    /// Performs a deep copy of a ConnectionMapping. This method is added to clone API context not retaining reference
    /// through internal references. Any child added to this type shall be cloned.
    /// </summary>
    /// <returns>A new object exactly identical to the reference one.</returns>
    public virtual object DeepClone()
    {
      // Passes a new instance to the overload below, which fills it in.
      return DeepClone(new ConnectionMapping());
    }

    /// <summary>
    /// Performs a deep copy of a ConnectionMapping. This method is added to clone API context not retaining reference
    /// through internal references. Any child added to this type shall be cloned.
    /// </summary>
    /// <returns>A new object exactly identical to the reference one.</returns>
    public ConnectionMapping DeepClone(ConnectionMapping obj)
    {
      // The target is filled in place and returned. A null target gives null, and nothing is
      // copied.
      if (obj == null)
        return null;

      obj.AudioBackChannelSource = AudioBackChannelSource;
      obj.AudioBackChannelDestination = AudioBackChannelDestination;
      obj.HeadphoneAudioSource = HeadphoneAudioSource;
      obj.LineoutAudioSource = LineoutAudioSource;

      // The target receives a new dictionary, so the clone never shares layouts with this
      // instance. Values are cloned and null values are kept.
      obj.DisplayOutputLayoutById = new Dictionary<RxDisplayOutputId, DisplayOutputLayout>(DisplayOutputLayoutById.Count);
      foreach (var kvp in DisplayOutputLayoutById)
      {
        obj.DisplayOutputLayoutById[kvp.Key] = kvp.Value?.DeepClone() as DisplayOutputLayout;
      }

      obj.AudioBackChannelDestinationRegion = AudioBackChannelDestinationRegion?.DeepClone() as RxRegionSelection;
      obj.HeadphoneSourceRegion = HeadphoneSourceRegion?.DeepClone() as RxRegionAudioPlaybackSelection;
      obj.LineoutSourceRegion = LineoutSourceRegion?.DeepClone() as RxRegionAudioPlaybackSelection;
      obj.Rs232DestinationRegion = Rs232DestinationRegion?.DeepClone() as RxRegionSelection;

      return obj;
    }

    /// <summary>
    /// Checks to see if displayport output elements of connection mapping are equal to this instance
    /// </summary>
    /// <param name="other">ConnectionMapping object being compared to this instance</param>
    /// <returns>True if displayport output elements of connection mapping are equal to this instance,
    /// false otherwise.</returns>
    public bool DisplayPortOutputEquals(ConnectionMapping other)
    {
      if ((object) other == null) return false;

      if (ReferenceEquals(this, other)) return true;

      // Only the display layouts are compared. Audio and RS232 settings are ignored.
      return DictionaryHelper.CompareDictionaries(DisplayOutputLayoutById, other.DisplayOutputLayoutById);
    }

    /// <summary>
    /// Returns a human readable representation of this instance.
    /// </summary>
    /// <returns>A human readable representation of this instance.</returns>
    public override string ToString()
    {
      var builder = new StringBuilder($"ConnectionMapping:{Environment.NewLine}", 128);
      builder.AppendLine($"{nameof(AudioBackChannelSource)}: {AudioBackChannelSource}");
      builder.AppendLine($"{nameof(AudioBackChannelDestination)}: {AudioBackChannelDestination}");
      builder.AppendLine($"{nameof(AudioBackChannelDestinationRegion)}: {AudioBackChannelDestinationRegion}");

      builder.AppendLine($"{nameof(HeadphoneAudioSource)}: {HeadphoneAudioSource}");
      builder.AppendLine($"{nameof(HeadphoneSourceRegion)}: {HeadphoneSourceRegion}");

      builder.AppendLine($"{nameof(LineoutAudioSource)}: {LineoutAudioSource}");
      builder.AppendLine($"{nameof(LineoutSourceRegion)}: {LineoutSourceRegion}");

      builder.AppendLine($"{nameof(Rs232DestinationRegion)}: {Rs232DestinationRegion}");

      builder.AppendLine("DisplayOutputLayoutById:");
      foreach (var outputLayout in DisplayOutputLayoutById)
      {
         builder.AppendLine($"{outputLayout.Key} => {outputLayout.Value}");
      }

      return builder.ToString();
    }

    /// <summary>
    /// Verifies whether transmitter with identifier given as a parameter is a source listed in any display output layout.
    /// </summary>
    /// <param name="txUuid">The uuid to found in any display layouts.</param>
    /// <returns>True if the transmitter is in use as a video source in any display layout.</returns>
    public bool IsUsingTransmitterAsVideoSource(string txUuid)
    {
      // Null layouts are skipped, but invalid stream ids still take part here, unlike in the two
      // methods below.
      return DisplayOutputLayoutById.Values
                                     .Where(layout => layout != null)
                                     .SelectMany(dol => dol.Streams)
                                     .Any(streamId => streamId.Uuid == txUuid);
    }

    /// <summary>
    /// Returns the list of all stream identifiers configured in all display layouts.
    /// </summary>
    /// <returns>List of stream identifiers in all display layouts, in any order.</returns>
    public IEnumerable<StreamId> RetrieveAllStreamsIdsInDisplayOutputLayouts()
    {
      // The set drops duplicate stream ids, by StreamId's own equality, across all outputs.
      // Invalid ids are left out.
      var allStreams = new HashSet<StreamId>();
      foreach (var displayLayout in DisplayOutputLayoutById.Values)
      {
        if (displayLayout == null)
          continue;
        foreach(var streamId in displayLayout.Streams.Where(streamId => streamId.IsValid()))
        {
          allStreams.Add(streamId);
        }
      }
      return allStreams;
    }

    /// <summary>
    /// Returns the list of all transmitters identifiers configured as video sources in display output layouts.
    /// </summary>
    /// <returns>List of transmitters identifiers in display layouts, in any order and with duplicates removed.</returns>
    public IEnumerable<string> RetrieveTransmittersInDisplayLayouts()
    {
      // One transmitter feeding several outputs or streams is listed once.
      var allTransmitters = new HashSet<string>();
      foreach (var displayLayout in DisplayOutputLayoutById.Values)
      {
        if (displayLayout == null)
          continue;
        foreach(var streamId in displayLayout.Streams.Where(streamId => streamId.IsValid()))
        {
          allTransmitters.Add(streamId.Uuid);
        }
      }
      return allTransmitters;
    }
    #endregion // Methods
}
#endregion // Connection mapping
}
