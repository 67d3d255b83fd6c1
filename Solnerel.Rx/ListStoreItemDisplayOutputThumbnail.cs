using System;
using System.Collections.Generic;
using System.Linq;

using static Solnerel.Device.SharedResources;
using Solnerel.Types;

namespace Solnerel.Rx
{
	/// <summary>
	/// Base record for one list entry's preview: the stream ids it shows, the image bytes, a
	/// revision number and the encryption flag. Subclasses create the instance and fill it through
	/// the protected DeepClone.
	/// </summary>
	internal abstract class ListStoreItemDisplayOutputThumbnail : IEquatable<ListStoreItemDisplayOutputThumbnail>, IDeepCloneable
	{
        #region Static Fields

		public static readonly byte[] TiledPreview = Solnerel.Device.SharedResources.Images.TiledPreview.AsBytes;

		public static readonly byte[] DynamicPreview = Solnerel.Device.SharedResources.Images.DynamicPreview.AsBytes;

		protected static readonly byte[] ContactAdminPreview = Solnerel.Device.SharedResources.Images.ContactAdmin.AsBytes;

		protected static readonly byte[] VinNotPluggedPreview = Solnerel.Device.SharedResources.Images.VInNotPlugged.AsBytes;

		protected static readonly byte[] NoSignalPreview = Solnerel.Device.SharedResources.Images.NoSignal.AsBytes;

		protected static readonly byte[] TxLostPreview = Solnerel.Device.SharedResources.Images.TransmitterLost.AsBytes;

		protected static readonly byte[] PrivacyThumbnail = Solnerel.Device.SharedResources.Images.MonitorPreview.AsBytes;

		protected static readonly byte[] GenericPreview = Solnerel.Device.SharedResources.Images.GenericPreview.AsBytes;

		/// <summary>
		/// The revisions counting down from ulong.MaxValue - 1 mark fixed status images rather than
		/// a live frame. Real frame revisions must stay below ulong.MaxValue - 6 so they never
		/// match one of these markers.
		/// </summary>
		public const ulong ThumbnailRevisionNotResponsive = ulong.MaxValue - 1;

		public const ulong ThumbnailRevisionWhiteListMismatch = ulong.MaxValue - 2;

		public const ulong ThumbnailRevisionNoCable = ulong.MaxValue - 3;

		public const ulong ThumbnailRevisionNoSignal = ulong.MaxValue - 4;

		public const ulong ThumbnailRevisionPrivacy = ulong.MaxValue - 5;

		public const ulong ThumbnailRevisionGenericPreview = ulong.MaxValue - 6;

		#endregion

		#region Constructor

		public ListStoreItemDisplayOutputThumbnail(List<StreamId> ids)
		{
            // A null list is refused here. The parameterless constructor keeps the empty default
            // list instead, so Ids is only null if a subclass sets it so.
            Ids = ids ?? throw new ArgumentNullException(nameof(ids), "The parameter can't be null."); 
		}

        protected ListStoreItemDisplayOutputThumbnail()
		{
        }

		#endregion

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new deep copy of this object.</returns>
		public abstract object DeepClone();

		public List<StreamId> Ids
		{
			get;
			protected set;
		} = new List<StreamId>(); 

		public byte[] Thumbnail
		{
			get;
			protected set;
		}

		public ulong ThumbnailRevision
		{
			get;
			protected set;
		}

		public bool IsStreamEncrypted
		{
			get;
			// Starts as true, so a stream counts as encrypted until a subclass sets otherwise.
			protected set;
		} = true; // We assume that we are able to receive an encrypted stream to warn the user

        #region Operators
		public static bool operator ==(ListStoreItemDisplayOutputThumbnail left, ListStoreItemDisplayOutputThumbnail right)
		{
			if (object.ReferenceEquals(left, right))
            {
                return true;
            }
		    
			if (left is null || right is null)
            {
                return false;
            }
			// Make use of expensive Equals check since it is more relevant and reliable
			return left.Equals(right);
		}

		public static bool operator !=(ListStoreItemDisplayOutputThumbnail left, ListStoreItemDisplayOutputThumbnail right)
		{
			return !(left == right);
		}
		#endregion

        #region IEquatable
		public override bool Equals(object obj)
		{
			return Equals(obj as ListStoreItemDisplayOutputThumbnail);
		}

		public bool Equals(ListStoreItemDisplayOutputThumbnail other)
		{
			// Following strategy from the Microsoft example (See https://msdn.microsoft.com/en-us/library/bsc2ak47(v=vs.110).aspx)

			// Check for null values and compare run-time types.
			if (other is null)
            {
                return false;
            }
		    
			// Test for reference equality since object comparison might be expensive
			if (object.ReferenceEquals(this, other))
            {
                return true;
            }
		    
			if (GetType() != other.GetType())
            {
                return false;
            }
		    
			// Thumbnail bytes are compared by content, so two copies holding the same bytes are
			// equal, as are a record and its DeepClone.
			var areEqual = (IsStreamEncrypted == other.IsStreamEncrypted && ThumbnailRevision == other.ThumbnailRevision && (Thumbnail == null ? other.Thumbnail == null : other.Thumbnail != null && Thumbnail.SequenceEqual(other.Thumbnail)));

			// Perform elementwise equality check of containers.
			if (areEqual)
			{
				if (Ids == null != (other.Ids == null))
				{
					areEqual = false;
				}
				else if (Ids != null)
				{
					if (Ids.Count != other.Ids.Count)
					{
						areEqual = false;
					}
					else
					{
						// Ids are compared after sorting, so order does not matter but duplicates
						// do: [a, a, b] differs from [a, b, b]. Sorting needs StreamId to be
						// comparable.
						var storageObjectsOrdered = Ids.OrderBy(s => s);
						var otherStorageObjectsOrdered = other.Ids.OrderBy(s => s);
						areEqual = storageObjectsOrdered.SequenceEqual(otherStorageObjectsOrdered);
					}
				}
			}

			return areEqual;
		}

		public override int GetHashCode()
		{
			var hashValue = (Thumbnail?.Length ?? 0);
			// Each step rotates the running value left by 2 bits and then adds the next field.
			// Thumbnail is mixed in twice and IsStreamEncrypted not at all, which is still
			// consistent with Equals.
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + (Thumbnail?.Length ?? 0));
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + (Ids?.Count ?? 0));
			hashValue = ((((hashValue << 2) | (hashValue >> (32 - 2)))) + ThumbnailRevision.GetHashCode());
    		return hashValue;
		}
		#endregion

		#region Object
		public override string ToString()
		{
			var idsAsOneString = "none";
			if (Ids != null)
			{
				idsAsOneString = string.Join(" | ", Ids.Select(id => id.ToString()));
			}
			return $"{nameof(Ids)} = {idsAsOneString}, {nameof(ThumbnailRevision)} = {ThumbnailRevision}, " +
				$"{"Thumbnail"} = {(Thumbnail == null ? "no thumbnail" : "thumbnail present")}, " +
				$"{nameof(IsStreamEncrypted)} = {IsStreamEncrypted}";
		}
		#endregion

		#region Deep-Cloning
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new deep copy of this object.</returns>
        protected ListStoreItemDisplayOutputThumbnail DeepClone(ListStoreItemDisplayOutputThumbnail obj)
		{
			// Do not use Equality here as this is the emphasis
			if (obj == null)
			{
				return null;
			}

			obj.IsStreamEncrypted = IsStreamEncrypted;
		
			obj.ThumbnailRevision = ThumbnailRevision;
			if (Ids != null)
			{
				obj.Ids = new System.Collections.Generic.List<Solnerel.Types.StreamId>(Ids.Count);
				foreach (var s in Ids)
				{
					// StreamIds are cloned one by one so the copy shares no list or id objects
					// with the original. When Ids is null, the target keeps whatever list it
					// already has.
					obj.Ids.Add(s.DeepClone() as Solnerel.Types.StreamId);
				}
			}
			// Clone byte arrays
			if (Thumbnail != null)
			{
				obj.Thumbnail = new byte[Thumbnail.Length];
				Array.Copy(Thumbnail, obj.Thumbnail, Thumbnail.Length);
			}
			else
			{
				obj.Thumbnail = null;
			}

			return obj;
		}
		#endregion
	}
}
