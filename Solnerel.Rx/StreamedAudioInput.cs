/*
 * Adds analog audio state to a streamed input. Update runs the base update first. It then marks
 * appliances as having analog audio and sets the enable flag from whether input information is
 * present or audio is disabled. Equality and hashing consider the enable flag only when analog
 * audio exists.
 */
using System;

using Solnerel.Types;

namespace Solnerel.Rx
{
	internal class StreamedAudioInput : StreamedInput, IEquatable<StreamedAudioInput>
	{
		public bool HasAnalogAudioInput { get; private set; }
		public bool IsAnalogAudioInputEnabled { get; private set; }

        public static bool operator ==(StreamedAudioInput left, StreamedAudioInput right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(StreamedAudioInput left, StreamedAudioInput right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StreamedAudioInput);
        }

        public bool Equals(StreamedAudioInput other)
        {
            if (other == null)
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

            var eq = base.Equals(other) && (this.HasAnalogAudioInput == other.HasAnalogAudioInput);

            // IsAnalogAudioInputEnabled counts only when HasAnalogAudioInput is true, and
            // GetHashCode skips it in the same case, so instances that are equal still hash alike.
            if (eq && this.HasAnalogAudioInput)
            {
                eq = this.IsAnalogAudioInputEnabled == other.IsAnalogAudioInputEnabled;
            }

            return eq;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();

            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.HasAnalogAudioInput.GetHashCode());

            if (this.HasAnalogAudioInput)
            {
                hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.IsAnalogAudioInputEnabled.GetHashCode());
            }

            return hash;
        }

        public override bool Update(TxUnitSnapshot transmitterSnapshot, InputInformation inputInformation)
        {
            var isChanged = base.Update(transmitterSnapshot, inputInformation);

			// transmitterSnapshot is used here without a null check, so it must not be null. This
			// method only ever sets HasAnalogAudioInput to true, never back to false.
			if ((transmitterSnapshot.Context?.CommonInformation != null && transmitterSnapshot.Context.CommonInformation.IsAppliance) && (this.HasAnalogAudioInput != true))
			{
				this.HasAnalogAudioInput = true;
				isChanged = true;
			}

			// Present input information enables analog audio. Without it, analog audio is disabled
			// only when common settings disable audio; otherwise it keeps its value.
			if (inputInformation != null)
			{
				if (this.IsAnalogAudioInputEnabled != true)
				{
					this.IsAnalogAudioInputEnabled = true;
					isChanged = true;
				}
			}
			else if ((transmitterSnapshot.Context?.CommonSettings != null && transmitterSnapshot.Context.CommonSettings.DisableAudio) && (this.IsAnalogAudioInputEnabled != false))
			{
				this.IsAnalogAudioInputEnabled = false;
				isChanged = true;
			}

			return isChanged;
		}

        /// <summary>
        /// Creates a fresh instance and fills it through the protected overload, which lets a
        /// derived type pass in its own instance.
        /// </summary>
        public override object DeepClone()
        {
            return this.DeepClone(new StreamedAudioInput());
        }

        protected StreamedAudioInput DeepClone(StreamedAudioInput obj)
        {
            if (obj == null)
            {
                return null;
            }

            // The base copy fills the three shared flags on this same object and returns it, so
            // the cast gives back obj.
            obj = base.DeepClone(obj) as StreamedAudioInput;

            obj.HasAnalogAudioInput = this.HasAnalogAudioInput;
            obj.IsAnalogAudioInputEnabled = this.IsAnalogAudioInputEnabled;

            return obj;
        }
    }
}
