using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// DisplayOutputLayout class represents the content of a display output audio/video stream. It contains the different sources
    /// to use and where to insert it in the global display, like PIP and all.
    /// </summary>
    [Api(Description = "The list of sources and where to put the stream to build the layout on an audio/video output.")]
    [DataContract]
    public class DisplayOutputLayout : IEquatable<DisplayOutputLayout>, IDeepCloneable
    {
        /// <summary>
        /// Layout to use with the stream Ids
        /// </summary>
        [ApiMember(Description = "Type of layout to create with the list of streams.", IsRequired = true, Name = "Layout")]
        [ApiAllowableValues("Layout", typeof(DisplayOutputLayoutType))]
        [DataMember]
        public DisplayOutputLayoutType Layout { get; set; }

        /// <summary>
        /// Video streams
        /// </summary>
        [ApiMember(Description = "Streams used to build the layout.", AllowMultiple = true, IsRequired = true, Name = "Streams")]
        [DataMember]
        public List<StreamId> Streams { get; private set; } = new List<StreamId>(7); // 6 Monitors + Recording

        #region Operator overloads

        /// <summary>
        /// Overload for == operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(DisplayOutputLayout left, DisplayOutputLayout right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Only one side can be null here, and checking it first keeps left.Equals from running
            // on null.
            if ((ReferenceEquals(left, null)) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// overload of != operator
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(DisplayOutputLayout left, DisplayOutputLayout right)
        {
            return !(left == right);
        }

        #endregion

        #region IEquatable implementation

        /// <summary>
        /// Comparison equal operator
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as DisplayOutputLayout);
        }

        /// <summary>
        /// Check if two "DisplayOutputLayout"-objects are equal
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(DisplayOutputLayout other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            bool areEqual = (this.Layout == other.Layout);

            if (areEqual)
            {
                // Exactly one null list means unequal. When both are null, every branch is skipped
                // and areEqual stays true.
                if ((this.Streams == null) ^ (other.Streams == null))
                {
                    areEqual = false;
                }
                else if (this.Streams?.Count != other.Streams?.Count)
                {
                    // Lists of different lengths fail here, before any sorting is done.
                    areEqual = false;
                }
                else if ((this.Streams != null) && (other.Streams != null))
                {
                    // order matters => two different sources could be present in the layout
                    IOrderedEnumerable<StreamId> s1 = this.Streams.OrderBy(s => s);
                    // Both lists are sorted with StreamId's default ordering before comparing, so
                    // positions are ignored: [A, B] equals [B, A], while [A, A] does not equal [A,
                    // B].
                    IOrderedEnumerable<StreamId> s2 = other.Streams.OrderBy(s => s);
                    areEqual = s1.SequenceEqual(s2);
                }
            }

            return areEqual;
        }

        /// <summary>
        /// Return the first StreamId as the fullscreen stream.
        /// </summary>
        /// <returns></returns>
        public StreamId GetFullScreenStream()
        {
            // An empty list, or a null first entry, yields StreamId.Unused instead of null.
            return this.Streams.ElementAtOrDefault(0) ?? StreamId.Unused;
        }

        /// <summary>
        /// Set the stream as dynamic fullscreen stream. The layout must be of type
        /// "DisplayOutputLayoutType.DynamicFullScreen". The stream identifier will be either
        /// added to the list or removed from.
        /// </summary>
        /// <param name="streamId"></param>
        public void SetDynamicFullScreenStream(StreamId streamId)
        {
            // Other layouts are left untouched. Afterwards the list holds at most one entry, and
            // passing null empties it, so GetFullScreenStream then returns StreamId.Unused.
            if (this.Layout == DisplayOutputLayoutType.DynamicFullScreen)
            {
                this.Streams.Clear();

                if (streamId != null)
                {
                    this.Streams.Add(streamId);
                }
            }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            int h = this.Layout.GetHashCode();
            if (this.Streams != null)
            {
                foreach (StreamId si in this.Streams)
                {
                    // Stream hashes are summed so list order does not matter, and a null entry contributes 0.
                    h += ((si != null) ? si.GetHashCode() : 0);
                }
            }

            return h;
        }

        #endregion

        #region IDeepCloneable implementation

        /// <summary>
        /// Instanciate a deep clone of the object
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            return this.DeepClone(new DisplayOutputLayout());
        }

        /// <summary>
        /// Deep clone
        /// </summary>
        /// <returns></returns>
        public DisplayOutputLayout DeepClone(DisplayOutputLayout obj)
        {
            // Overwrites the target in place and returns that same object.
            obj.Layout = this.Layout;

            // When the source list is null the target keeps its own list, which is empty for a
            // fresh instance.
            if (this.Streams != null)
            {
                // A new list replaces the target's list, so the clone never shares its list with
                // this instance.
                obj.Streams = new List<StreamId>(this.Streams.Count);

                foreach (StreamId si in this.Streams)
                {
                    obj.Streams.Add(si.DeepClone() as StreamId);
                }
            }

            return obj;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Method to display object in string format
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // string.Join calls ToString on each stream and prints null entries as empty.
            return "Layout = " + this.Layout + ", Streams = " + string.Join(",", this.Streams);
        }

        #endregion
    }
}
