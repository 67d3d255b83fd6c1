/*
 * Holds a receiver's output configuration: the audio back-channel source and destination, the
 * headphone and line-out sources, and a dictionary that maps each display output id to the
 * DisplayOutputLayout listing the streams shown there. Value equality compares the four audio
 * settings first and only then the layout dictionaries through DictionaryHelper. GetHashCode folds
 * in the same audio fields plus a sum of the layout hashes that does not depend on order.
 * DeepClone fills a fresh instance with its own dictionary and cloned layouts. The query methods
 * walk every non-null layout's Streams list to find the transmitters and stream ids in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using ServiceStack;
using FrameworkHelper;

namespace Solnerel.Types
{
    /// <summary>
    /// ConnectionMapping class represents the configuration applied on the audio/video sinks. It represent 
    /// an audio/videowall link.
    /// </summary>
    [Api(Description = "Represents the connection of the audio and video streams between the transmitter and receiver.")]
    [DataContract]
    public class ConnectionMapping : IEquatable<ConnectionMapping>, IDeepCloneable
    {
        #region Data members
        
        /// <summary>
        /// Dictionary of layouts (video walls)
        /// </summary>
        [ApiMember(Description = "Dictionary of layouts to apply on the audio/video output indexed by the output identifier.", AllowMultiple = true, IsRequired = true, Name = "DisplayOutputLayoutById")]
        [ApiAllowableValues("DisplayOutputLayout", typeof(RxDisplayOutputId))]
        [DataMember]
        public Dictionary<RxDisplayOutputId, DisplayOutputLayout> DisplayOutputLayoutById { get; private set; } = new Dictionary<RxDisplayOutputId, DisplayOutputLayout>(5);

        /// <summary>
        /// RX backchannel audio source.
        /// </summary>
        [ApiMember(Description = "Source of the audio back channel.", IsRequired = true, Name = "AudioBackChannelSource")]
        [ApiAllowableValues("AudioBackChannelSource", typeof(RxBackChannelAudioSource))]
        [DataMember]
        public RxBackChannelAudioSource AudioBackChannelSource { get; set; } = RxBackChannelAudioSource.AutoDetect;

        /// <summary>
        ///  RX backchannel audio destination.
        /// </summary>
        [ApiMember(Description = "Receiver audio back channel destination.", IsRequired = true, Name = "AudioBackChannelDestination")]
        [ApiAllowableValues("AudioBackChannelDestination", typeof(RxBackChannelAudioDestination))]
        [DataMember]
        public RxBackChannelAudioDestination AudioBackChannelDestination { get; set; } = RxBackChannelAudioDestination.TxOnMonitor1;

        /// <summary>
        /// Selection of the headphone source.
        /// </summary>
        [ApiMember(Description = "Audio source sent to the headphones.", IsRequired = true, Name = "HeadphoneAudioSource")]
        [ApiAllowableValues("HeadphoneAudioSource", typeof(AudioOutputSource))]
        [DataMember]
        public AudioOutputSource HeadphoneAudioSource { get; set; } = AudioOutputSource.TxLineIn;

        /// <summary>
        /// Selection of the audio source sent to the "Line OUT output.
        /// </summary>
        [ApiMember(Description = "Audio source sent to the Line OUT output.", IsRequired = true, Name = "LineoutAudioSource")]
        [ApiAllowableValues("LineoutAudioSource", typeof(AudioOutputSource))]
        [DataMember]
        public AudioOutputSource LineoutAudioSource { get; set; }

        #endregion

        #region Operator overloads

        /// <summary>
        /// Overload for == operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(ConnectionMapping left, ConnectionMapping right)
        {
            // The same reference, including two nulls, is equal. This test must come before the
            // null test, or two nulls would reach it and be reported unequal.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Exactly one side is null here. ReferenceEquals is used rather than ==, because ==
            // would call this operator again and recurse.
            if ((ReferenceEquals(left, null)) || ReferenceEquals(right, null))
            {
                return false;
            }

            // Both sides are non-null, so the typed Equals decides, and the operator and the
            // method can never disagree.
            return left.Equals(right);
        }

        /// <summary>
        /// overload of != operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(ConnectionMapping left, ConnectionMapping right)
        {
            // Defined as the negation of ==, so the null handling above applies to both operators.
            return !(left == right);
        }

        #endregion

        #region IEquatable implementation

        /// <summary>
        /// Comparison with another object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // as yields null for a null argument or one of another type, and the typed Equals
            // returns false for null.
            return Equals(obj as ConnectionMapping);
        }

        /// <summary>
        /// Comparison with another ConnectionMapping object
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(ConnectionMapping other)
        {
            // A null other is never equal here, even though operator == treats two nulls as equal.
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The cheap enum comparisons run first, so the dictionary comparison is skipped as
            // soon as any audio setting differs.
            bool areEqual = ((this.AudioBackChannelSource == other.AudioBackChannelSource) && (this.AudioBackChannelDestination == other.AudioBackChannelDestination) && 
                             (this.HeadphoneAudioSource == other.HeadphoneAudioSource) && (this.LineoutAudioSource == other.LineoutAudioSource));

            if (areEqual)
            {
                // check the display output layouts
                areEqual = DictionaryHelper.CompareDictionaries(this.DisplayOutputLayoutById, other.DisplayOutputLayoutById);
            }

            return areEqual;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Seeds the hash with the back-channel source. Each later step shifts the running
            // value left by two, ORs in its top bits and adds the next field, so field order
            // affects the result. Example with small positive values: h = 3 becomes (3 << 2) | (3
            // >> 30) = 12 | 0 = 12, then the destination's hash is added.
            int h = this.AudioBackChannelSource.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.AudioBackChannelDestination.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.HeadphoneAudioSource.GetHashCode();
            h = ((h << 2) | (h >> 30)) + this.LineoutAudioSource.GetHashCode();

            // A null dictionary contributes nothing instead of throwing.
            if (this.DisplayOutputLayoutById != null)
            {
                int layoutsHash = 0;
                // Layout hashes are summed, so the result does not depend on the dictionary's
                // enumeration order. Keys are not hashed, so two mappings that hold the same
                // layouts under different output ids get the same hash.
                foreach (DisplayOutputLayout dol in this.DisplayOutputLayoutById.Values)
                {
                    // A null layout value adds 0. A layout's own hash is its Layout hash plus the
                    // sum of its stream hashes.
                    layoutsHash += ((dol != null) ? dol.GetHashCode() : 0);
                }
                h = ((h << 2) | (h >> 30)) + layoutsHash;
            }

            return h;
        }

        #endregion

        #region IDeepCloneable implementation

        /// <summary>
        ///  Returns a deep copy of this object
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            // Delegates to the overload below with a fresh instance, so this path never returns
            // null.
            return this.DeepClone(new ConnectionMapping());
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor to initialize object
        /// </summary>
        public ConnectionMapping()
        {
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Instanciate a deep clone of the object
        /// </summary>
        public ConnectionMapping DeepClone(ConnectionMapping obj)
        {
            // A null target returns null instead of throwing. The == used here is this class's
            // operator, which checks ReferenceEquals first.
            if (obj == null)
            {
                return null;
            }

            // The audio settings are enum values, so plain assignment copies them.
            obj.AudioBackChannelSource = this.AudioBackChannelSource;
            obj.AudioBackChannelDestination = this.AudioBackChannelDestination;
            obj.HeadphoneAudioSource = this.HeadphoneAudioSource;
            obj.LineoutAudioSource = this.LineoutAudioSource;

            // The target always gets a new dictionary sized to the source's count, replacing
            // whatever it held before. Later edits to either mapping's dictionary therefore stay
            // separate.
            obj.DisplayOutputLayoutById = new Dictionary<RxDisplayOutputId, DisplayOutputLayout>(this.DisplayOutputLayoutById.Count);

            foreach (KeyValuePair<RxDisplayOutputId, DisplayOutputLayout> kvp in this.DisplayOutputLayoutById)
            {
                // Each layout is cloned through DisplayOutputLayout.DeepClone, which builds a new
                // layout with a new Streams list. A null value stays null through ?.
                obj.DisplayOutputLayoutById[kvp.Key] = kvp.Value?.DeepClone() as DisplayOutputLayout;
            }

            return obj;
        }

        /// <summary>
        /// Check to display output equality 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool DisplayPortOutputEquals(ConnectionMapping other)
        {
            // Unlike Equals, this check ignores all four audio settings and compares only the
            // layout dictionaries.
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            bool areEqual = DictionaryHelper.CompareDictionaries(this.DisplayOutputLayoutById, other.DisplayOutputLayoutById);

            return areEqual;
        }

        /// <summary>
        /// Method to display object in string format
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Writes one line per audio setting, then one "key => layout" line per output. A null
            // layout prints as empty text after the arrow, because string.Format renders null
            // arguments as empty strings.
            StringBuilder sb = new StringBuilder("ConnectionMapping:" + Environment.NewLine);
            sb.AppendLine(string.Format("{0}: {1}", nameof(this.AudioBackChannelSource), this.AudioBackChannelSource));
            sb.AppendLine(string.Format("{0}: {1}", nameof(this.AudioBackChannelDestination), this.AudioBackChannelDestination));
            sb.AppendLine(string.Format("{0}: {1}", nameof(this.HeadphoneAudioSource), this.HeadphoneAudioSource));
            sb.AppendLine(string.Format("{0}: {1}", nameof(this.LineoutAudioSource), this.LineoutAudioSource));
            sb.AppendLine("DisplayOutputLayoutById:");

            foreach (KeyValuePair<RxDisplayOutputId, DisplayOutputLayout> kvp in this.DisplayOutputLayoutById)
            {
                sb.AppendLine(string.Format("{0} => {1}", kvp.Key, kvp.Value));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Check if a transmitter is used in display output layouts.
        /// </summary>
        /// <param name="txUuid"></param>
        /// <returns></returns>
        public bool IsUsingTransmitterAsVideoSource(string txUuid)
        {
            // Scans every non-null layout and returns on the first stream whose Uuid equals txUuid
            // by ordinal string comparison. Unlike the two Retrieve methods, it does not filter on
            // IsValid. An empty dictionary or no match yields false.
            foreach (DisplayOutputLayout dol in this.DisplayOutputLayoutById.Values)
            {
                if (dol != null)
                {
                    foreach (StreamId si in dol.Streams)
                    {
                        if (si.Uuid == txUuid)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the list of stream identifiers found in all display output layouts.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<StreamId> RetrieveAllStreamsIdsInDisplayOutputLayouts()
        {
            // The HashSet collapses a stream that appears in several layouts into one entry, using
            // StreamId's equality. The set itself is returned, so the result's order need not
            // follow the layouts' order.
            ISet<StreamId> streamIds = new HashSet<StreamId>();

            foreach (DisplayOutputLayout dol in this.DisplayOutputLayoutById.Values)
            {
                if (dol != null)
                {
                    foreach (StreamId si in dol.Streams)
                    {
                        // Only streams for which IsValid returns true are collected.
                        if (si.IsValid())
                        {
                            streamIds.Add(si);
                        }
                    }
                }
            }

            return streamIds;
        }

        /// <summary>
        /// Returns the list of transmitters found in one or more display output layouts.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> RetrieveTransmittersInDisplayLayouts()
        {
            // Walks the layouts the same way as the previous method, but collects each valid
            // stream's Uuid. A transmitter that feeds several streams or outputs therefore appears
            // once.
            ISet<string> txUuids = new HashSet<string>();

            foreach (DisplayOutputLayout dol in this.DisplayOutputLayoutById.Values)
            {
                if (dol != null)
                {
                    foreach (StreamId si in dol.Streams)
                    {
                        if (si.IsValid())
                        {
                            txUuids.Add(si.Uuid);
                        }
                    }
                }
            }

            return txUuids;
        }

        #endregion
    }
}
