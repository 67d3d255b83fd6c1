/*
 * Abstract base for an input streamed from a transmitter; it tracks whether the input is
 * connected, whether its stream is present and whether audio is detected. Update refreshes these
 * flags from new input information and a transmitter snapshot and reports whether any changed.
 * Derived types extend Update, equality and DeepClone, passing their own instance to the protected
 * DeepClone so that these flags are copied onto it.
 */
using System;
using System.Linq;

using Solnerel.Types;

namespace Solnerel.Rx
{
    internal abstract class StreamedInput : IDeepCloneable, IEquatable<StreamedInput>
    {
		public bool IsConnected { get; private set; }
		public bool IsStreamPresent { get; private set; }
		public bool IsAudioDetected { get; private set; }

        public static bool operator ==(StreamedInput left, StreamedInput right)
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

        public static bool operator !=(StreamedInput left, StreamedInput right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StreamedInput);
        }

        public bool Equals(StreamedInput other)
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

            // Only the three flags are compared, after the exact type check, so a derived type
            // must compare its own fields in its own Equals.
            return (this.IsStreamPresent == other.IsStreamPresent) && (this.IsAudioDetected == other.IsAudioDetected) && (this.IsConnected == other.IsConnected);
        }

        public override int GetHashCode()
        {
            int hash = this.IsConnected.GetHashCode();

            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.IsAudioDetected.GetHashCode());
            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.IsStreamPresent.GetHashCode());

            return hash;
        }

        public virtual bool Update(TxUnitSnapshot transmitterSnapshot, InputInformation inputInformation)
        {
            var isChanged = false;

			if (inputInformation != null)
			{
				if (this.IsConnected != inputInformation.IsConnected)
				{
					this.IsConnected = inputInformation.IsConnected;
					isChanged = true;
				}

				// Audio detection changes only when audio information is supplied; otherwise the
				// previous value stays.
				if (inputInformation.Audio != null && this.IsAudioDetected != inputInformation.Audio.IsAudioSignalPresent)
				{
					this.IsAudioDetected = inputInformation.Audio.IsAudioSignalPresent;
					isChanged = true;
				}

				// Stream presence comes from the first stream entry in the snapshot whose port
				// index matches the input. If there is no snapshot, no list or no match, it is
				// left unchanged.
				var si = transmitterSnapshot?.Context?.TxInformation?.StreamsInformation?.FirstOrDefault(s => (s.PortIndex == inputInformation.PortIndex));
				if (si != null && this.IsStreamPresent != si.IsPresent)
				{
					this.IsStreamPresent = si.IsPresent;
					isChanged = true;
				}
			}
			else if (transmitterSnapshot?.Context?.CommonSettings?.DisableAudio == true)
			{
				if (this.IsConnected)
				{
					this.IsConnected = false;
					isChanged = true;
				}

				if (this.IsAudioDetected)
				{
					this.IsAudioDetected = false;
					isChanged = true;
				}

				if (this.IsStreamPresent)
				{
					this.IsStreamPresent = false;
					isChanged = true;
				}
			}

			return isChanged;
        }

        protected StreamedInput DeepClone(StreamedInput obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Copies onto the given instance and returns that same instance, so the caller's
            // object is both filled and returned.
            obj.IsAudioDetected = this.IsAudioDetected;
            obj.IsConnected = this.IsConnected;
            obj.IsStreamPresent = this.IsStreamPresent;

            return obj;
        }

        public abstract object DeepClone();
    }
}
