/*
 * Describes audio gain and mute state for serialization, with value equality, a matching hash and
 * a copy helper for subclasses. Equality needs the same runtime type, signal type and
 * IsGainAdjustable flag. The gain numbers and Mute count only when gain is adjustable, and the dB
 * values match within 1e-05. The hash follows the same split but leaves out the dB values. Each
 * subclass implements DeepClone() and can fill its fresh instance through DeepClone(obj).
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
	/// <summary>
	/// Audio information common to a receiver and a transmitter.
	/// </summary>
	[DataContract]
	[Api( Description = "Audio information common to a receiver and a transmitter." )]
	public abstract class CommonAudioInformation : IEquatable< CommonAudioInformation >,
		IDeepCloneable
	{
		/// <summary>
		/// Each concrete subclass creates the new instance here, and
		/// DeepClone(CommonAudioInformation) below copies the shared fields into it.
		/// </summary>
		public abstract object DeepClone();

		/// <summary>
		/// Type of audio output at this port - analog or digital.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "AudioSignalType", Description = "Type of audio output at this port - either digital or analog.", IsRequired = true )]
		[ApiAllowableValues( "AudioSignalType", typeof( AudioSignalType ) )]
		public AudioSignalType AudioSignalType { get; set; } = AudioSignalType.Digital;

		/// <summary>
		/// Minimum audio gain.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "MinGain", Description = "Minimum audio gain.", IsRequired = true )]
		public int MinGain { get; set; }

		/// <summary>
		/// Maximum audio gain.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "MaxGain", Description = "Maximum audio gain.", IsRequired = true )]
		public int MaxGain { get; set; }

		/// <summary>
		/// Current audio gain.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "CurrentGain", Description = "Current audio gain.", IsRequired = true )]
		public int CurrentGain { get; set; }

		/// <summary>
		/// Minimum audio gain in Db.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "MinGainInDb", Description = "Minimum audio gain in Db.", IsRequired = true )]
		public double MinGainInDb { get; set; }

		/// <summary>
		/// Maximum audio gain in Db.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "MaxGainInDb", Description = "Maximum audio gain in Db.", IsRequired = true )]
		public double MaxGainInDb { get; set; }

		/// <summary>
		/// Current audio gain in Db.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "CurrentGainInDb", Description = "Current audio gain in Db.", IsRequired = true )]
		public double CurrentGainInDb { get; set; }

		/// <summary>
		/// Indicates whether audio is muted.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "Mute", Description = "Indicates whether audio is muted.", IsRequired = true )]
		public bool Mute { get; set; }

		/// <summary>
		/// Indicates whether the audio gain is adjustable.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "IsGainAdjustable", Description = "Indicates whether the audio gain is adjustable.", IsRequired = true )]
		public bool IsGainAdjustable { get; set; }

		/// <summary>
		/// Two nulls are equal through the reference check, and exactly one null is unequal, so
		/// Equals is never called on a null left operand.
		/// </summary>
		public static bool operator ==( CommonAudioInformation left, CommonAudioInformation right )
		{
			if ( ReferenceEquals( left, right ) )
			{
				return true;
			}

			if ( ReferenceEquals( left, null ) || ReferenceEquals( right, null ) )
			{
				return false;
			}

			return left.Equals( right );
		}

		public static bool operator !=( CommonAudioInformation left, CommonAudioInformation right )
		{
			return !( left == right );
		}

		/// <summary>
		/// A null, or an object of any other type, becomes null through as, so this returns false.
		/// </summary>
		public override bool Equals( object obj )
		{
			return this.Equals( obj as CommonAudioInformation );
		}

		public bool Equals( CommonAudioInformation other )
		{
			if ( ReferenceEquals( other, null ) )
			{
				return false;
			}

			if ( ReferenceEquals( this, other ) )
			{
				return true;
			}

			// The runtime types must match exactly, so two different subclasses with identical
			// fields are not equal.
			if ( this.GetType() != other.GetType() )
			{
				return false;
			}

			bool result = this.AudioSignalType == other.AudioSignalType;

			if ( result )
			{
				result = this.IsGainAdjustable == other.IsGainAdjustable;
			}

			// When gain is not adjustable, the gain values and Mute are ignored, so instances that
			// differ only in CurrentGain or Mute compare equal. With gain adjustable, a
			// CurrentGainInDb of -6.000004 still matches -6.0, because the gap is under 1e-05.
			if ( result && this.IsGainAdjustable )
			{
				result = this.MinGain == other.MinGain &&
					this.MaxGain == other.MaxGain &&
					this.CurrentGain == other.CurrentGain &&
					( Math.Abs( this.MinGainInDb - other.MinGainInDb ) <= 1e-05 ) &&
					( Math.Abs( this.MaxGainInDb - other.MaxGainInDb ) <= 1e-05 ) &&
					( Math.Abs( this.CurrentGainInDb - other.CurrentGainInDb ) <= 1e-05 ) &&
					( this.Mute == other.Mute );
			}

			return result;
		}

		public override int GetHashCode()
		{
			// This hashes the same fields that Equals compares, under the same IsGainAdjustable
			// condition. The dB values are left out because values within 1e-05 count as equal but
			// could hash differently. Each step shifts the running value left by two, ORs in its
			// top bits and adds the next field: a signal type hashing to 1 gives 4, and adding 1
			// for adjustable gives 5.
			int result = this.AudioSignalType.GetHashCode();

			result = ( result << 2 ) | ( result >> 30 );
			result += this.IsGainAdjustable.GetHashCode();

			if ( this.IsGainAdjustable )
			{
				result = ( result << 2 ) | ( result >> 30 );
				result += this.MinGain.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.MaxGain.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.CurrentGain.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.Mute.GetHashCode();
			}

			return result;
		}

		/// <summary>
		/// Copies every field, including the gain values that Equals may skip, into the caller's
		/// instance and returns that same instance. obj must not be null, since the first
		/// assignment dereferences it.
		/// </summary>
		public CommonAudioInformation DeepClone( CommonAudioInformation obj )
		{
			obj.AudioSignalType = this.AudioSignalType;
			obj.IsGainAdjustable = this.IsGainAdjustable;
			obj.MinGain = this.MinGain;
			obj.MaxGain = this.MaxGain;
			obj.CurrentGain = this.CurrentGain;
			obj.MinGainInDb = this.MinGainInDb;
			obj.MaxGainInDb = this.MaxGainInDb;
			obj.CurrentGainInDb = this.CurrentGainInDb;
			obj.Mute = this.Mute;

			return obj;
		}
	}
}
