/*
 * Defines two API contracts for building a picture on an audio/video output. DisplayOutputLayout
 * holds an ordered list of stream ids together with a layout type, a layout id and an audio source
 * index. Its full-screen helpers read the first stream or replace the whole list with a single
 * stream. DisplayOutputLayoutRegions maps a stream index to a fractional rectangle, and its
 * Default covers the full area (0,0)-(1,1) with index 0. Both types compare by value, with the
 * exact runtime type required to match.
 */
using FrameworkHelper;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
    [Serializable]
    [DataContract]
    [Api("The list of sources and where to put the stream to build the layout on an audio/video output.")]
    public class DisplayOutputLayout : IEquatable<DisplayOutputLayout>, IDeepCloneable
    {
        /// <summary>
        /// The initializer starts the list empty with room for seven entries. The private setter
        /// means only DeepClone replaces the list in the code shown. Equals and GetHashCode still
        /// allow for a null list.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Streams", Description = "Streams used to build the layout.", IsRequired = true, AllowMultiple = true)]
        public List<StreamId> Streams { get; private set; } = new List<StreamId>(7);

        /// <summary>
        /// Constructor for construction time instantiation.
        /// </summary>
        public DisplayOutputLayout()
        { }

        [DataMember]
        [ApiMember(Name = "Layout", Description = "Type of layout to create with the list of streams.", IsRequired = true)]
        [ApiAllowableValues("Layout", typeof(DisplayOutputLayoutType))]
        public DisplayOutputLayoutType Layout { get; set; }

        [DataMember(IsRequired = false)]
        [ApiMember(Name = "LayoutId", Description = "Id of layout to use to organize the list of streams.", IsRequired = false)]
        public int LayoutId { get; set; }

        [DataMember(IsRequired = false)]
        [ApiMember(Name = "AudioSourceIndex", Description = "Index of the streams (quadrant) used for the audio source for the displays.", IsRequired = false)]
        public int AudioSourceIndex { get; set; }

        public static bool operator ==(DisplayOutputLayout left, DisplayOutputLayout right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(DisplayOutputLayout left, DisplayOutputLayout right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as DisplayOutputLayout);
        }

        public bool Equals(DisplayOutputLayout? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // The scalar fields are compared first, so the list comparison runs only when they
            // already match.
            bool isEqual = ((Layout == other.Layout) && (LayoutId == other.LayoutId) && (AudioSourceIndex == other.AudioSourceIndex));

            if (isEqual)
            {
                // A null list never equals a non-null one, and two null lists are equal. A count
                // mismatch is rejected before SequenceEqual walks both lists in order using
                // StreamId's own equality.
                if ((Streams is null) != (other.Streams is null))
                    isEqual = false;
                else if (Streams?.Count != other.Streams?.Count)
                    isEqual = false;
                else if (Streams is not null && other.Streams is not null)
                    isEqual = Streams.SequenceEqual(other.Streams);
            }

            return isEqual;
        }

        public bool IsFullScreen() => Layout == DisplayOutputLayoutType.FullScreen;
        public bool IsDynamicFullScreen => Layout == DisplayOutputLayoutType.DynamicFullScreen;
        /// <summary>
        /// A null first entry and an empty list both give StreamId.Unused.
        /// </summary>
        public StreamId GetFirstStreamId() => Streams.FirstOrDefault() ?? StreamId.Unused;

        public StreamId GetFullScreenStream()
        {
            // Only FullScreen and DynamicFullScreen layouts expose a full-screen stream, taken from
            // index 0; an empty list yields StreamId.Unused.
            if(Layout == DisplayOutputLayoutType.FullScreen ||
                Layout == DisplayOutputLayoutType.DynamicFullScreen)
            {
                return Streams.ElementAtOrDefault(0) ?? StreamId.Unused;
            }

            return StreamId.Unused; //No fullscreen stream
        }

        /// <summary>
        /// Does nothing unless the layout is DynamicFullScreen. A null streamId leaves the list
        /// empty, after which GetFullScreenStream returns StreamId.Unused.
        /// </summary>
        public void SetDynamicFullScreenStream(StreamId streamId)
        {
            if(Layout == DisplayOutputLayoutType.DynamicFullScreen)
            {
                Streams.Clear(); //Clear previous list
                if (streamId != null)
                    Streams.Add(streamId);
            }
        }

        /// <summary>
        /// The scalars are mixed first, then each stream in list order, with null entries adding 0.
        /// The result depends on order, just as SequenceEqual in Equals does.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = Layout.GetHashCode();
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += LayoutId.GetHashCode();
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += AudioSourceIndex.GetHashCode();

            if (Streams is not null)
            {
                foreach (var stream in Streams)
                {
                    hash = (hash << 2) | (hash >> (32 - 2));
                    hash += stream != null ? stream.GetHashCode() : 0;
                }
            }

            return hash;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new DisplayOutputLayout());
        }

        /// <summary>
        /// Expects a non-null Streams list with no null entries. The new list is sized to the
        /// current count, and each StreamId is deep-cloned so the copy shares no stream objects
        /// with the original.
        /// </summary>
        public DisplayOutputLayout DeepClone(DisplayOutputLayout obj)
        {
            obj.Layout = Layout;
            obj.LayoutId = LayoutId;
            obj.AudioSourceIndex = AudioSourceIndex;
            obj.Streams = new List<StreamId>(Streams.Count);

            foreach (var stream in Streams)
            {
                obj.Streams.Add(stream.DeepClone() as StreamId);
            }

            return obj;
        }

        public override string ToString()
        {
            // The streams are joined with commas using their own ToString, for example "Layout =
            // FullScreen, LayoutId = 0, AudioSourceIndex = 0, Streams = a,b".
            return $"{nameof(Layout)} = {Layout}, {nameof(LayoutId)} = {LayoutId}, " +
                $"{nameof(AudioSourceIndex)} = {AudioSourceIndex}, " +
                $"Streams = {string.Join(",", Streams)}";
        }
    }

    [Serializable]
    [DataContract]
    [Api("The list of regions where to put the stream to build the layout on an audio/video output.")]
    public class DisplayOutputLayoutRegions : IEquatable<DisplayOutputLayoutRegions>
    {
        /// <summary>
        /// The dictionary is copied, so later changes to the caller's dictionary do not affect this
        /// object. The rectangle objects themselves are shared, and a null argument makes the
        /// Dictionary constructor throw.
        /// </summary>
        public DisplayOutputLayoutRegions(int id, Dictionary<int, RectangleFloat> regionByIndex)
        {
            Id = id;
            RegionsByIndex = new Dictionary<int, RectangleFloat>(regionByIndex);
        }

        [DataMember]
        [ApiMember(Name = "Id", Description = "Identifier of the layout of stream regions.", IsRequired = true)]
        public int Id { get; private set; }

        [DataMember]
        [ApiMember(Name = "RegionsByIndex", Description = "Regions where to place the stream in the display according to its index.", IsRequired = true)]
        public Dictionary<int, RectangleFloat> RegionsByIndex { get; private set; }

        /// <summary>
        /// A single shared instance with id 0, whose index 0 covers the whole display.
        /// </summary>
        public static readonly DisplayOutputLayoutRegions Default = new(
            0,
            new Dictionary<int, RectangleFloat>(1) { { 0, new RectangleFloat { Left = 0, Top = 0, Right = 1.0f, Bottom = 1.0f } } }
        );

        public static bool operator ==(DisplayOutputLayoutRegions left, DisplayOutputLayoutRegions right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(DisplayOutputLayoutRegions left, DisplayOutputLayoutRegions right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as DisplayOutputLayoutRegions);
        }

        public bool Equals(DisplayOutputLayoutRegions? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            var dictComparisonResult = DictionaryHelper.CompareDictionaries(RegionsByIndex, other.RegionsByIndex);
            return Id == other.Id && dictComparisonResult;
        }

        public override int GetHashCode()
        {
            int hash = Id.GetHashCode();

            if (RegionsByIndex is not null)
            {
                // Region hashes are summed, so the hash does not depend on dictionary enumeration
                // order; the keys are left out.
                int regionsHash = 0;
                foreach (var region in RegionsByIndex.Values)
                {
                    regionsHash += region?.GetHashCode() ?? 0;
                }
                // The order-independent region sum is mixed in only when the dictionary exists, so
                // a null dictionary hashes to Id alone.
                hash = (hash << 2) | (hash >> (32 - 2));
                hash += regionsHash;
            }

            return hash;
        }
    }
}
