using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{

	/// <summary>
	/// The list of sources and where to put the stream to build the layout on an audio/video output.
	/// </summary>
	[DataContract]
	[Api("The list of sources and where to put the stream to build the layout on an audio/video output.")]
	public class DisplayOutputLayout:IEquatable<DisplayOutputLayout>, IDeepCloneable
	{
		#region Properties 

		/// <summary>
		/// Gets the list of streams used to build the layout.
		/// </summary>
		/// <remarks>The streams are used depensing the type of layout in used.</remarks>
		[DataMember]
		[ApiMember(Name = "Streams", Description = "Streams used to build the layout.", AllowMultiple = true, IsRequired = true)]
		public List<StreamId> Streams { get; private set; } = new List<StreamId>(7);

		/// <summary>
		/// Gets or sets the type of layout to apply.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Layout", Description = "Type of layout to create with the list of streams.", IsRequired = true)]
		[ApiAllowableValues("Layout", typeof(DisplayOutputLayoutType))]
		public DisplayOutputLayoutType Layout
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the id of the stream layout.
		/// </summary>
		/// <remarks>This parameter is only used is the layout is set to <see cref="DisplayOutputLayoutType.DynamicLayout"/></remarks>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = "LayoutId", Description = "Id of layout to use to organize the list of streams.", IsRequired = false)]
		public int LayoutId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the source stream index to use for the audio.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = "AudioSourceIndex", Description = "Index of the streams (quadrant) used for the audio source for the displays.", IsRequired = false)]
		public int AudioSourceIndex
		{
			get;
			set;
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Compare two objects
		/// </summary>
		/// <param name="left">The object to compare with <paramref name="right"/></param>
		/// <param name="right">The object to compare <paramref name="left"/> to</param>
		/// <returns>True if equals; false otherwise.</returns>
		public static bool operator ==(DisplayOutputLayout left, DisplayOutputLayout right)
		{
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
		public static bool operator !=(DisplayOutputLayout left, DisplayOutputLayout right)
		{
			return !(left == right);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return Equals(obj as DisplayOutputLayout);
		}

		/// <summary>
		/// Compare if two objects are the same.
		/// </summary>
		/// <param name="other">The object to be compared to.</param>
		/// <returns>True if equals; false otherwise</returns>
		public bool Equals(DisplayOutputLayout other)
		{
			if (other is null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// Derived types never equal a base instance even with equal fields.
			if (GetType() != other.GetType())
			{
				return false;
			}
			bool result = Layout == other.Layout && LayoutId == other.LayoutId && AudioSourceIndex == other.AudioSourceIndex;

			// Compare classes
			if (result)
			{
				// True when exactly one of the two lists is null.
				if (Streams == null != (other.Streams == null))
				{
					result = false;
				}
				else if (Streams?.Count != other.Streams?.Count)
				{
					result = false;
				}
				else if (Streams != null && other.Streams != null)
				{
					// Order matters: the same streams in another order make the layouts different,
					// since the index selects the region.
					result = Streams.SequenceEqual(other.Streams);
				}
			}

			return result;
		}

		/// <summary>
		/// Retrieve the current stream used in the Fullscreen layout.
		/// </summary>
		/// <returns>The identifier of the source of the fullscreen layout.</returns>
		public StreamId GetFullScreenStream()
		{
			// A full screen layout reports its first stream; any other layout type returns
			// Unused.
			if (Layout == DisplayOutputLayoutType.FullScreen || Layout == DisplayOutputLayoutType.DynamicFullScreen)
			{
				// An empty or null list gives StreamId.Unused instead of null.
				return Streams?.ElementAtOrDefault(0) ?? StreamId.Unused;
			}

			return StreamId.Unused;
		}

		/// <summary>
		/// Set the stream to be used in the Fullscreen layout.
		/// </summary>
		/// <remarks>This method should only be used by the receiver which are able to manage a stream per full screen display. The <see cref="Layout"/> should be of type <see cref="DisplayOutputLayoutType.DynamicFullScreen"/></remarks>
		/// <param name="streamId">Identifier of the new source of the full screen. Specify <see cref="StreamId.Unused"/> to clear the current source.</param>
		public void SetDynamicFullScreenStream(StreamId streamId)
		{
			// Ignored for any other layout type, leaving the streams untouched.
			if (Layout == DisplayOutputLayoutType.DynamicFullScreen)
			{
				Streams.Clear();
				// A null argument only clears the list, so the full screen has no source.
				if (streamId != null)
				{
					Streams.Add(streamId);
				}
			}
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			int hashCode = Layout.GetHashCode();
			hashCode = (hashCode << 2 | hashCode >> 30) + LayoutId.GetHashCode();
			hashCode = (hashCode << 2 | hashCode >> 30) + AudioSourceIndex.GetHashCode();

			if (Streams != null)
			{
				foreach (StreamId stream in Streams)
				{
					// Streams are hashed in list order, matching the order-sensitive SequenceEqual
					// in Equals.
					hashCode = (hashCode << 2 | hashCode >> 30) + (stream?.GetHashCode() ?? 0);
				}
			}
			return hashCode;
		}

		#endregion

		#region IDeepCloneable impl

		/// <summary>
		/// Perform a deep copy of the current instance.
		/// </summary>
		/// <returns>The deep clone instance.</returns>
		public virtual object DeepClone()
		{
			return DeepClone(new DisplayOutputLayout());
		}

		/// <summary>
		/// Perform a deep copy from the current instance to the given one.
		/// </summary>
		/// <param name="obj">The object to populate.</param>
		/// <returns>The deep clone <paramref name="obj"/>.</returns>
		public DisplayOutputLayout DeepClone(DisplayOutputLayout obj)
		{
			obj.Layout = Layout;
			obj.LayoutId = LayoutId;
			obj.AudioSourceIndex = AudioSourceIndex;
			
			// Clone the list of stream identifiers.
			obj.Streams = new List<StreamId>(Streams.Count);
			foreach (StreamId stream in Streams)
			{
				// Each stream is cloned, so a null entry in the source list throws here.
				obj.Streams.Add(stream.DeepClone() as StreamId);
			}

			return obj;
		}

		#endregion

		/// <inheritdoc/>
		public override string ToString()
		{
			return $@"{nameof(Layout)} = {Layout}, {nameof(LayoutId)} = {LayoutId}, {nameof(AudioSourceIndex)} = {AudioSourceIndex}, {nameof(Streams)} = {string.Join(",", Streams)}";
		}
	}
}
