using System;
using System.Text;

using System.Runtime.Serialization;

using ServiceStack;


namespace Solnerel.Types
{
	// =======================
	/// <summary>
	/// Settings of the EDID of a monitor.
	/// </summary>
	[DataContract]
	[Api(Description = "Settings of the EDID of a monitor.")]
	[Serializable]
	public class EdidSettings : IEquatable<EdidSettings>, IDeepCloneable
	{
		/// <inheritdoc />
		[DataMember]
		[ApiMember(Name = "IsFixed", Description = "Indicates whether the EDID passed is fixed.", IsRequired = true)]
		public bool IsFixed { get; set; }

		/// <inheritdoc />
		[DataMember]
		[ApiMember(Name = "Information", Description = "Information about the EDID of the monitor.", IsRequired = true)]
		public EdidInformation Information { get; set; }

		/// <inheritdoc />
		public static bool operator ==(EdidSettings left, EdidSettings right)
		{
			if (ReferenceEquals(left, right)) { return true; }
			if (left is null || right is null) { return false; }
			return left.Equals(right);
		}

		/// <inheritdoc />
		public static bool operator !=(EdidSettings left, EdidSettings right) => !(left == right);

		/// <inheritdoc />
		public override bool Equals(object obj) => Equals(obj as EdidSettings);

		/// <inheritdoc />
		public bool Equals(EdidSettings other)
		{
			if (other is null) { return false; }
			if (ReferenceEquals(this, other)) { return true; }
			if (GetType() != other.GetType()) { return false; }
			// Information is compared through EdidInformation's == operator, so it is a value
			// comparison that includes the EDID bytes, and two null values count as equal.
			return (
				IsFixed == other.IsFixed &&
				Information == other.Information
			);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			int hc = (IsFixed.GetHashCode());
			// Rotating the flag's hash before adding Information's hash keeps the two members'
			// contributions from simply adding together.
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (Information?.GetHashCode() ?? 0));
			return hc;
		}

		/// <summary>Returns a <see cref="string"/> that represents the current <see cref="EdidSettings"/>.</summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(string.Format("{0} = {1}", nameof(IsFixed), IsFixed));
			// The doubled braces write literal braces around Information's multi-line text, and
			// "null" is printed when it is absent.
			sb.AppendLine(string.Format("{0} = {{{1}}}", nameof(Information), Information?.ToString() ?? "null"));
			return sb.ToString();
		}

		/// <inheritdoc/>
		public virtual object DeepClone()
		{
			return this.DeepClone(new EdidSettings());
		}

		/// <summary>
		/// Deep-copy and populate the provided object with the current instance of <see cref="EdidSettings"/>.
		/// </summary>
		/// <param name="obj">The object to populate as a clone.</param>
		/// <returns>An object of the same type as the original.</returns>
		protected EdidSettings DeepClone(EdidSettings obj)
		{
			if (obj == null) { return null; }
			obj.IsFixed = this.IsFixed;
			// A null Information is not kept as null: the clone gets an empty-EDID instance
			// instead, so a clone can differ from a source whose Information is null.
			obj.Information = this.Information?.DeepClone() as EdidInformation ?? new EdidInformation(EdidInformation.EmptyEDID);
			return obj;
		}
	}
}
