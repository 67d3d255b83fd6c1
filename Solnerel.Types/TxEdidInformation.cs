/*
 * Holds the EDID state of a transmitter input as a data contract with value equality, hashing,
 * text output and deep copy. Equals and GetHashCode use the same seven properties, so instances
 * that compare equal get the same hash as long as VideoMode's own equality and hash agree.
 * DeepClone() creates an empty instance and passes it to the protected overload, which fills it
 * in. Only RecommendedMode gets a fresh object; the other properties are copied as they are.
 */
using System;
using System.Runtime.Serialization;

using ServiceStack;

namespace Solnerel.Types
{
	// ============================
	/// <summary>
	/// EDID information about a transmitter input.
	/// </summary>
	[DataContract, Serializable]
	[Api(Description = "EDID information about a transmitter input.")]
	public class TxEdidInformation : IEquatable<TxEdidInformation>, IDeepCloneable
	{
		/// <inheritdoc />
		[DataMember]
		[ServiceStack.ApiMember(Name = nameof(IsFixed), Description = "Indicates whether the EDID is fixed.", IsRequired = true)]
		public bool IsFixed { get; set; }


		/// <inheritdoc />
		[DataMember]
		[ServiceStack.ApiMember(Name = nameof(IsMonitorPresent), Description = "Indicates whether the fixed EDID has a valid buffer or is empty.", IsRequired = true)]
		public bool IsMonitorPresent { get; set; }


		/// <inheritdoc />
		[DataMember(IsRequired = false)]
		[ServiceStack.ApiMember(Name = nameof(Manufacturer), Description = "Manufacturer of the monitor.", IsRequired = false)]
		public string Manufacturer { get; set; } = string.Empty;


		/// <inheritdoc />
		[DataMember(IsRequired = false)]
		[ServiceStack.ApiMember(Name = nameof(Model), Description = "Model of the monitor.", IsRequired = false)]
		public string Model { get; set; } = string.Empty;


		/// <inheritdoc />
		[DataMember(IsRequired = false)]
		[ServiceStack.ApiMember(Name = nameof(SerialNumber), Description = "Serial number of the monitor.", IsRequired = false)]
		public string SerialNumber { get; set; } = string.Empty;


		/// <inheritdoc />
		[DataMember(IsRequired = false)]
		[ServiceStack.ApiMember(Name = nameof(RecommendedMode), Description = "Recommended video mode of the monitor.", IsRequired = false)]
		public VideoMode RecommendedMode { get; set; }


		/// <inheritdoc />
		[DataMember(IsRequired = false)]
		[ServiceStack.ApiMember(Name = nameof(IsAudioPresent), Description = "Indicating whether the audio is present.", IsRequired = false)]
		public bool? IsAudioPresent { get; set; }

		/// <inheritdoc />
		public static bool operator ==(TxEdidInformation left, TxEdidInformation right)
		{
			// This one check covers both arguments being null and both being the same instance; if
			// only one is null, the next line returns false, so Equals is never called on a null
			// left side.
			if (ReferenceEquals(left, right)) { return true; }
			if (left is null || right is null) { return false; }
			return left.Equals(right);
		}

		/// <inheritdoc />
		public static bool operator !=(TxEdidInformation left, TxEdidInformation right) => !(left == right);

		/// <inheritdoc />
		public override bool Equals(object obj) => Equals(obj as TxEdidInformation);

		/// <inheritdoc />
		public bool Equals(TxEdidInformation other)
		{
			if (other is null) { return false; }
			if (ReferenceEquals(this, other)) { return true; }
			// The exact runtime type must match, so a derived instance never equals a base
			// instance and the comparison stays symmetric.
			if (GetType() != other.GetType()) { return false; }
			// IsAudioPresent is a bool?, so lifted == treats null as equal only to null: null and
			// false are different. RecommendedMode is compared with VideoMode's == operator.
			return (
				this.IsFixed == other.IsFixed &&
				this.IsMonitorPresent == other.IsMonitorPresent &&
				this.Manufacturer == other.Manufacturer &&
				this.Model == other.Model &&
				this.SerialNumber == other.SerialNumber &&
				this.RecommendedMode == other.RecommendedMode &&
				this.IsAudioPresent == other.IsAudioPresent
			);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Each step shifts hc left by 2, ORs in hc >> 30 and then adds the next value,
			// wrapping on overflow. For example, hc = 1 becomes 4 before the next hash is added.
			int hc = (IsFixed.GetHashCode());
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + IsMonitorPresent.GetHashCode());
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (Manufacturer?.GetHashCode() ?? 0));
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (Model?.GetHashCode() ?? 0));
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (SerialNumber?.GetHashCode() ?? 0));
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (RecommendedMode?.GetHashCode() ?? 0));
			// A null IsAudioPresent adds 0, which is also the hash of false. Null and false
			// therefore collide, which is allowed because only equal instances must share a hash.
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (this.IsAudioPresent?.GetHashCode() ?? 0));
			return hc;
		}

		/// <summary>Returns a <see cref="string"/> that represents the current <see cref="TxEdidInformation"/>.</summary>
		public override string ToString()
		{
			// The result is a single line in which every part ends with ", ", including the last
			// one, so the text ends with a trailing comma and space. A null IsAudioPresent is
			// written as "null".
			return string.Concat(new string[] {
				$"{nameof(IsFixed)} = {IsFixed}, ",
				$"{nameof(IsMonitorPresent)} = {IsMonitorPresent}, ",
				$"Manufacturer = {Manufacturer}" +
				$", Model = {Model}" +
				$", SerialNumber = {SerialNumber}" +
				$", ",
				$"{nameof(RecommendedMode)} = {RecommendedMode}, ",
				"IsAudioPresent = " + (IsAudioPresent?.ToString() ?? "null") + ", ",
			});
		}

		/// <inheritdoc/>
		public virtual object DeepClone()
		{
			return this.DeepClone(new TxEdidInformation());
		}

		/// <summary>
		/// Deep-copy and populate the provided object with the current instance of <see cref="TxEdidInformation"/>.
		/// </summary>
		/// <param name="obj">The object to populate as a clone.</param>
		/// <returns>An object of the same type as the original.</returns>
		protected TxEdidInformation DeepClone(TxEdidInformation obj)
		{
			if (obj == null) { return null; }
			obj.IsFixed = this.IsFixed;
			obj.IsMonitorPresent = this.IsMonitorPresent;
			obj.Manufacturer = this.Manufacturer;
			obj.Model = this.Model;
			obj.SerialNumber = this.SerialNumber;
			// The mode is cloned so that the copy and the source never share one VideoMode
			// instance; a null mode stays null.
			obj.RecommendedMode = this.RecommendedMode?.DeepClone() as VideoMode;
			obj.IsAudioPresent = this.IsAudioPresent;
			return obj;
		}
	}
}
