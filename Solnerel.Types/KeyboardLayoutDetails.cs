/*
 * Describes a keyboard layout for the API, either a main layout or a variant that names its main
 * layout through ParentLayoutCode. Three constructors cover a plain main layout, a main layout
 * with the obsolete Variants list, and a variant. Equality and hashing cover the name, both
 * descriptions, the variant flag and the parent code. Variants is left out of both, so two layouts
 * that differ only in that list compare equal.
 */
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
    /// <summary>
    /// Details about a keyboard layout.
    /// </summary>
    [DataContract]
    [Api("Details about a keyboard layout.")]
    public class KeyboardLayoutDetails : IEquatable<KeyboardLayoutDetails>
    {
        /// <summary>
        /// Constructor for a main layout.
        /// </summary>
        public KeyboardLayoutDetails(string name, string description, string shortDescription)
        {
            // A main layout gets an empty parent code, not null, so it compares equal to another
            // main layout built the same way. Variants is left null by this constructor.
            Name = name;
            Description = description;
            ShortDescription = shortDescription;
            IsVariant = false;
            ParentLayoutCode = string.Empty;
        }

        /// <summary>
        /// Constructor for a main layout with its variants (the list is stored as given).
        /// </summary>
#pragma warning disable CS0618
        public KeyboardLayoutDetails(string name, string description, string shortDescription, List<KeyboardLayoutDetails> variants)
            : this(name, description, shortDescription)
        {
            Variants = variants;
        }
#pragma warning restore CS0618

        /// <summary>
        /// Constructor for a variant layout.
        /// </summary>
        public KeyboardLayoutDetails(string name, string description, string shortDescription,
            bool isVariant, string parentLayoutCode)
        {
            // Variants is not set on this path and stays null. IsVariant is taken from the
            // argument, so passing false gives a main layout that has a parent code.
            Name = name;
            Description = description;
            ShortDescription = shortDescription;
            IsVariant = isVariant;
            ParentLayoutCode = parentLayoutCode;
        }

        [DataMember]
        [ApiMember(Name = "Name", Description = "Name of the keyboard layout (ex. 'us').", IsRequired = true)]
        public string Name { get; set; }

        [DataMember]
        [ApiMember(Name = "ShortDescription", Description = "Short description of the keyboard layout.", IsRequired = true)]
        public string ShortDescription { get; set; }

        [DataMember]
        [ApiMember(Name = "Description", Description = "Full description of the keyboard layout.", IsRequired = true)]
        public string Description { get; set; }

        [Obsolete("Variants are no longer listed here.")]
        [DataMember]
        [ApiMember(Name = "Variants", Description = " List of language variants. (obsolete: variants are no longer listed here)", IsRequired = false, AllowMultiple = true)]
        public List<KeyboardLayoutDetails> Variants { get; set; }

        [DataMember]
        [ApiMember(Name = "IsVariant", Description = "Indicates whether this layout is a variant of a main keyboard.", IsRequired = true)]
        public bool IsVariant { get; set; }

        [DataMember]
        [ApiMember(Name = "ParentLayoutCode", Description = "Specifies the parent layout code. Used for variants only.", IsRequired = true)]
        public string ParentLayoutCode { get; set; }

        public static bool operator ==(KeyboardLayoutDetails left, KeyboardLayoutDetails right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(KeyboardLayoutDetails left, KeyboardLayoutDetails right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as KeyboardLayoutDetails);
        }

        public bool Equals(KeyboardLayoutDetails? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The runtime types must match exactly, which keeps Equals symmetric between base and
            // derived instances.
            if (GetType() != other.GetType())
                return false;

            // Plain string equality is used: the comparison is ordinal and case-sensitive, and two
            // nulls are equal.
            return Name == other.Name && Description == other.Description && ShortDescription == other.ShortDescription &&
                IsVariant == other.IsVariant && ParentLayoutCode == other.ParentLayoutCode;
        }

        public override int GetHashCode()
        {
            // Null strings add 0, and each step shifts the running hash left two bits before
            // adding the next field, so swapping Description and ShortDescription changes the
            // result.
            int hash = (Name?.GetHashCode() ?? 0);
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += (Description?.GetHashCode() ?? 0);
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += (ShortDescription?.GetHashCode() ?? 0);
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += IsVariant.GetHashCode();
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += (ParentLayoutCode?.GetHashCode() ?? 0);
            return hash;
        }

        public override string ToString()
        {
            // For Name "us" and Description "English (US)" this gives "us (English (US))".
            return Name + " (" + Description + ")";
        }
    }
}
