using System;
using System.Text;
using System.Runtime.Serialization;

using ServiceStack;
using System.Linq;

namespace Solnerel.Types
{
	// =======================
	/// <summary>
	/// EDID information about a monitor.
	/// </summary>
	[DataContract, Serializable]
	public class EdidInformation : IEquatable<EdidInformation>, IDeepCloneable
	{
		/// <summary>Initializes a new instance of the <see cref="EdidInformation"/> class.</summary>
		public EdidInformation(byte[] edid)
		{
			// Null or empty input is replaced with the all-zero 256-byte block, so Edid is never
			// null after construction.
			if (edid == null || edid.Length == 0)
			{
				edid = EmptyEDID;
			}
			// The bytes are copied so that later changes to the caller's array, or to the shared
			// EmptyEDID array, do not reach this instance.
			this.Edid = new byte[edid.Length];
			edid.CopyTo(this.Edid, 0);
		}

		/// <summary>An array of bytes representing an empty EDID.</summary>
		public static byte[] EmptyEDID { get; } = new byte[256];

		/// <inheritdoc />
		[DataMember]
		[ServiceStack.ApiMember(Name = nameof(Manufacturer), Description = "Manufacturer of the monitor.", IsRequired = true)]
		public string Manufacturer { get; set; } = string.Empty;

		/// <inheritdoc />
		[DataMember]
		[ServiceStack.ApiMember(Name = nameof(Model), Description = "Model of the monitor.", IsRequired = true)]
		public string Model { get; set; } = string.Empty;

		/// <inheritdoc />
		[DataMember]
		[ServiceStack.ApiMember(Name = nameof(SerialNumber), Description = "Serial number of the monitor.", IsRequired = true)]
		public string SerialNumber { get; set; } = string.Empty;

		/// <inheritdoc />
		[DataMember]
		[ServiceStack.ApiMember(Name = nameof(EdidInformation.Edid), Description = "Array of bytes representing the EDID.", AllowMultiple = true, IsRequired = true)]
		public byte[] Edid { get; private set; }

		/// <inheritdoc />
		[DataMember]
		[ServiceStack.ApiMember(Name = nameof(RecommendedMode), Description = "Recommended video mode of the monitor.", IsRequired = true)]
		public VideoMode RecommendedMode { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the audio is present in the monitor EDID.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ServiceStack.ApiMember(Name = nameof(EdidInformation.IsAudioPresent), Description = "Indicates whether the audio is present in the monitor EDID.", IsRequired = false)]
		public bool IsAudioPresent { get; set; }

		/// <inheritdoc />
		public static bool operator ==(EdidInformation left, EdidInformation right)
		{
			if (ReferenceEquals(left, right)) { return true; }
			if (left is null || right is null) { return false; }
			return left.Equals(right);
		}

		/// <inheritdoc />
		public static bool operator !=(EdidInformation left, EdidInformation right) => !(left == right);

		/// <inheritdoc />
		public override bool Equals(object obj) => Equals(obj as EdidInformation);

		/// <inheritdoc />
		public bool Equals(EdidInformation other)
		{
			if (other is null) { return false; }
			if (ReferenceEquals(this, other)) { return true; }
			if (GetType() != other.GetType()) { return false; }
			// Null checks on Edid are kept even though the constructor never leaves it null,
			// because deserialization can set it without running the constructor.
			bool result = (
				this.Manufacturer == other.Manufacturer &&
				this.Model == other.Model &&
				this.SerialNumber == other.SerialNumber &&
				this.RecommendedMode == other.RecommendedMode &&
				this.IsAudioPresent == other.IsAudioPresent &&
				this.Edid == null == (other.Edid == null)
			);
			// Edid bytes are compared by value, so two separately built instances with the same
			// bytes are equal.
			if (result && this.Edid != null)
			{
				result = this.Edid.SequenceEqual(other.Edid);
			}
			return result;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			int hc = (this.Manufacturer?.GetHashCode() ?? 0);
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (Model?.GetHashCode() ?? 0));
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (SerialNumber?.GetHashCode() ?? 0));
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (RecommendedMode?.GetHashCode() ?? 0));
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + IsAudioPresent.GetHashCode());
			// Every EDID byte is folded into the hash in order. With 256 bytes, the early members
			// are rotated around many times, but equal objects still hash the same.
			if (Edid != null)
			{
				foreach (byte b in Edid)
				{
					hc = (((hc << (2)) | (hc >> (32 - (2)))) + b.GetHashCode());
				}
			}
			return hc;
		}

		/// <summary>Returns a <see cref="string"/> that represents the current <see cref="EdidInformation"/>.</summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Manufacturer = " + Manufacturer);
			sb.AppendLine("Model = " + Model);
			sb.AppendLine("SerialNumber = " + SerialNumber);
			sb.AppendLine(string.Format("{0} = {1}", nameof(RecommendedMode), RecommendedMode));
			// BitConverter.ToString prints the bytes as hyphen-separated hex pairs, such as
			// "00-FF-10".
			sb.AppendLine("Edid = " + BitConverter.ToString(Edid));
			sb.AppendLine(string.Format("{0} = {1}", nameof(IsAudioPresent), IsAudioPresent));
			return sb.ToString();
		}

		/// <inheritdoc/>
		public virtual object DeepClone()
		{
			// Passing Edid to the constructor makes the clone hold its own copy of the byte array,
			// so only the remaining members are copied below.
			return this.DeepClone(new EdidInformation(Edid));
		}

		/// <summary>
		/// Deep-copy and populate the provided object with the current instance of <see cref="EdidInformation"/>.
		/// </summary>
		/// <param name="obj">The object to populate as a clone.</param>
		/// <returns>An object of the same type as the original.</returns>
		protected EdidInformation DeepClone(EdidInformation obj)
		{
			// This goes through this type's == operator, which handles the null check.
			if (obj == null) { return null; }
			obj.Manufacturer = this.Manufacturer;
			obj.Model = this.Model;
			obj.SerialNumber = this.SerialNumber;
			// The trailing "?? null" has no effect; a null RecommendedMode simply stays null.
			obj.RecommendedMode = (this.RecommendedMode?.DeepClone() as VideoMode) ?? null;
			obj.IsAudioPresent = this.IsAudioPresent;
			return obj;
		}
	}
}
