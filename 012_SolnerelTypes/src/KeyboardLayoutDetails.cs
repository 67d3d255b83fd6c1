using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
	/// <summary>
	/// Details about a keyboard layout.
	/// </summary>
	[DataContract]
	[Api("Details about a keyboard layout.")]
	public class KeyboardLayoutDetails : IEquatable<KeyboardLayoutDetails>
	{
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">The layout name.</param>
		/// <param name="description">The description of the layout.</param>
		/// <param name="shortDescription">The short description of the layout.</param>
		/// <param name="variants">The list of variants for this layout.</param>
		public KeyboardLayoutDetails(string name, string description, string shortDescription, List<KeyboardLayoutDetails> variants)
		{
			Name = name;
			Description = description;
			ShortDescription = shortDescription;
			// The list is stored as given, not copied, so the caller and this object share it.
			Variants = variants;
			IsVariant = false;
			// A main layout has no parent, so the code is empty rather than null.
			ParentLayoutCode = string.Empty;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">The layout name.</param>
		/// <param name="description">The description of the layout.</param>
		/// <param name="shortDescription">The short description of the layout.</param>
		/// <param name="isVariant">Is this layout a variant of a main layout.</param>
		/// <param name="parentLayoutCode">The layout parent code if any.</param>
		public KeyboardLayoutDetails(string name, string description, string shortDescription, bool isVariant, string parentLayoutCode)
		{
			Name = name;
			Description = description;
			ShortDescription = shortDescription;
			// Variants never have their own variant list, but it is empty rather than null.
			Variants = new List<KeyboardLayoutDetails>();
			IsVariant = isVariant;
			ParentLayoutCode = parentLayoutCode;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// The layout name.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Name", Description = "Name of the keyboard layout (ex. 'us').", IsRequired = true)]
		public string Name { get; set; }

		/// <summary>
		/// The short description of the layout.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ShortDescription", Description = "Short description of the keyboard layout.", IsRequired = true)]
		public string ShortDescription { get; set; }

		/// <summary>
		/// The description of the layout.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Description", Description = "Full description of the keyboard layout.", IsRequired = true)]
		public string Description { get; set; }

		/// <summary>
		/// The list of variants for this layout.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Variants", Description = " List of language variants.", AllowMultiple = true, IsRequired = true)]
		public List<KeyboardLayoutDetails> Variants { get; set; }

		/// <summary>
		/// Indicates whether this layout is a variant of a main manual layout.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "IsVariant", Description = "Indicates whether this layout is a variant of a main keyboard.", IsRequired = true)]
		public bool IsVariant { get; set; }

		/// <summary>
		/// Specifies the layout parent code if any.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ParentLayoutCode", Description = "Specifies the parent layout code. Used for variants only.", IsRequired = true)]
		public string ParentLayoutCode { get; set; }
		#endregion

		#region Public Methods
		#region Overrides

		/// <summary>
		/// Compare two objects
		/// </summary>
		/// <param name="left">The object to compare with <paramref name="right"/></param>
		/// <param name="right">The object to compare <paramref name="left"/> to</param>
		/// <returns>True if equals; false otherwise.</returns>
		public static bool operator ==(KeyboardLayoutDetails left, KeyboardLayoutDetails right)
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
		public static bool operator !=(KeyboardLayoutDetails left, KeyboardLayoutDetails right)
		{
			return !(left == right);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return Equals(obj as KeyboardLayoutDetails);
		}

		/// <summary>
		/// Compare if two objects are the same.
		/// </summary>
		/// <param name="other">The object to be compared to.</param>
		/// <returns>True if equals; false otherwise</returns>
		public bool Equals(KeyboardLayoutDetails other)
		{
			if (other is null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			if (GetType() != other.GetType())
			{
				return false;
			}
			bool result = Name == other.Name && Description == other.Description && ShortDescription == other.ShortDescription && IsVariant == other.IsVariant && ParentLayoutCode == other.ParentLayoutCode;

			// Compare classes
			if (result)
			{
				// True when exactly one of the two variant lists is null.
				if (Variants == null != (other.Variants == null))
				{
					result = false;
				}
				else if (Variants?.Count != other.Variants?.Count)
				{
					result = false;
				}
				else if (Variants != null && other.Variants != null)
				{
					// Variant order matters, and each variant is compared recursively, including
					// its own variants.
					result = Variants.SequenceEqual(other.Variants);
				}
			}
			return result;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			int hashCode = Name?.GetHashCode() ?? 0;
			hashCode = (hashCode << 2 | hashCode >> 30) + (Description?.GetHashCode() ?? 0);
			hashCode = (hashCode << 2 | hashCode >> 30) + (ShortDescription?.GetHashCode() ?? 0);
			hashCode = (hashCode << 2 | hashCode >> 30) + IsVariant.GetHashCode();
			hashCode = (hashCode << 2 | hashCode >> 30) + (ParentLayoutCode?.GetHashCode() ?? 0);

			if(Variants != null)
			{
				foreach (KeyboardLayoutDetails layoutVariant in Variants)
				{
					// The variants are hashed recursively in list order, matching the
					// order-sensitive comparison in Equals.
					hashCode = (hashCode << 2 | hashCode >> 30) + (layoutVariant?.GetHashCode() ?? 0);
				}
			}

			return hashCode;
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return $"{Name} ({Description})";
		}
		#endregion
		#endregion
	}
}
