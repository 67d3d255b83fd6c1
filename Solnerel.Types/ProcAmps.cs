/*
 * Holds four picture adjustments (brightness, contrast, saturation and hue) as a serializable data
 * contract, starting at 500, 500, 500 and 0. Equality, hashing, the text form and the deep clone
 * all read the same four integers. So instances with equal settings compare equal, hash alike and
 * clone to equal copies.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
	[DataContract]
	public class ProcAmps : System.IEquatable<ProcAmps>, IDeepCloneable
	{
		public ProcAmps()
		{
			Brightness = 500;
			Contrast = 500;
			Saturation = 500;
			Hue = 0;
		}

		[DataMember]
		public int Brightness { get; set; }

		[DataMember]
		public int Contrast { get; set; }

		[DataMember]
		public int Saturation { get; set; }

		[DataMember]
		public int Hue { get; set; }

		#region IEquatable

		public static bool operator ==(ProcAmps value1, ProcAmps value2)
		{
			if (ReferenceEquals(value1, value2))
				return true;

			if (value1 is null || value2 is null)
				return false;

			return value1.Equals(value2);
		}

		public static bool operator !=(ProcAmps value1, ProcAmps value2) => !(value1 == value2);
		
		public override bool Equals(object obj) => Equals(obj as ProcAmps);
		
		public bool Equals(ProcAmps other)
		{
			if (other is null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// A derived instance never equals a base one, even when all four values match.
			if (GetType() != other.GetType())
				return false;

			return Hue == other.Hue && Brightness == other.Brightness && Contrast == other.Contrast && Saturation == other.Saturation;
		}

		public override int GetHashCode()
		{
			var hashCode = 17;
			// Multiply-and-add hashing runs unchecked so overflow wraps instead of throwing in a
			// checked build; for example, Hue 0 gives 17 * 23 + 0 = 391.
			hashCode = unchecked(hashCode * 23 + Hue.GetHashCode());
			hashCode = unchecked(hashCode * 23 + Brightness.GetHashCode());
			hashCode = unchecked(hashCode * 23 + Contrast.GetHashCode());
			return unchecked(hashCode * 23 + Saturation.GetHashCode());
		}

		#endregion

		/// <summary>
		/// Invariant culture keeps the text the same under any locale; with the defaults it reads
		/// "Brightness = 500, Contrast = 500, Hue = 0, Saturation = 500".
		/// </summary>
		public override string ToString() => string.Format(CultureInfo.InvariantCulture,
			"Brightness = {0}, Contrast = {1}, Hue = {2}, Saturation = {3}", Brightness, Contrast, Hue, Saturation);

		#region IDeepCloneable

		/// <summary>
		/// The object initializer overwrites the constructor defaults, so the new instance matches
		/// this one field for field.
		/// </summary>
		public virtual object DeepClone() => new ProcAmps()
		{
			Brightness = Brightness,
			Contrast = Contrast,
			Hue = Hue,
			Saturation = Saturation
		};
		#endregion
	}
}
