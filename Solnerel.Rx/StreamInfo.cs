namespace Solnerel.Rx
{
    using System;
    using System.Linq;

    using Solnerel.Device;

    using Solnerel.Types;

    /// <summary>
    /// Provides a description of the stream currently being received by the receiver.
    /// </summary>
    public class StreamInfo : IDeepCloneable, IEquatable<StreamInfo>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamInfo"/> class.
        /// </summary>
        /// <param name="fixedInfo">Specifies the audio/video combination, which is fixed while reception is taking place.</param>
        public StreamInfo(FixedStreamInfo fixedInfo)
        {
            // The fixed part is set at construction; the other parts are filled in later through
            // internal setters and may be null until then.
            this.Fixed = fixedInfo;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="StreamInfo"/> class from being created.
        /// </summary>
        private StreamInfo()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets informations that does not change while the device is connected and when subsribing to other streams.
        /// </summary>
        public FixedStreamInfo Fixed { get; private set; }

        /// <summary>
        /// Gets informations that can change while the device is connected and while subsribing to other streams.
        /// </summary>
        public VariableStreamInfo Variable { get; internal set; }

        /// <summary>
        /// Gets informations that are established at TCP connection time, may change when Powerport changes.
        /// </summary>
        public ConnectionInformations ConnectionInformation { get; internal set; }

        /// <summary>
        /// Gets informations that are established at TCP connection time, may change when Powerport changes.
        /// </summary>
        public ParametersEtablishedAtConnectionTime AtConnectionTime { get; internal set; }

        #endregion

        #region Overrides

        public static bool operator ==(StreamInfo left, StreamInfo right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(StreamInfo left, StreamInfo right)
        {
            return !(left == right);
        }

        #endregion

        #region Implementation of Object equality comparer interface

        public override bool Equals(object obj)
        {
            return this.Equals(obj as StreamInfo);
        }

        public bool Equals(StreamInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Each comparison uses the part's == operator, so two null parts compare equal.
            return this.Fixed == other.Fixed &&
                   this.Variable == other.Variable &&
                   this.AtConnectionTime == other.AtConnectionTime &&
                   this.ConnectionInformation == other.ConnectionInformation;
        }

        public override int GetHashCode()
        {
            // A null part counts as 0 so instances that are not fully filled in can still be
            // hashed.
            int hash = this.Fixed?.GetHashCode() ?? 0;
            // If Variable is null the whole lifted sum is null and the hash resets to 0, which
            // drops the earlier fields; lines 663 and 664 do the same.
            hash = (((hash << 2) | (hash >> (32 - 2))) + this.Variable?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> (32 - 2))) + this.AtConnectionTime?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> (32 - 2))) + this.ConnectionInformation?.GetHashCode()) ?? 0;

            return hash;
        }

        #endregion
        
        #region Implementation of generic DeepClone pattern - avoids the use of reflection.

        public virtual object DeepClone()
        {
            return this.DeepClone(new StreamInfo());
        }

        public override string ToString()
        {
            return 
                $"{nameof(this.Fixed)} = {this.Fixed}, " +
                $"{nameof(this.Variable)} = {this.Variable}, " +
                $"{nameof(this.AtConnectionTime)} = {this.AtConnectionTime}, " +
                "ConnectionInformation = " + (this.ConnectionInformation?.ToString() ?? "null");
        }

        /// <summary>
        /// Every part is deep cloned, so changes to a clone's parts never reach the source.
        /// </summary>
        protected StreamInfo DeepClone(StreamInfo obj)
        {
            obj.AtConnectionTime = this.AtConnectionTime?.DeepClone() as ParametersEtablishedAtConnectionTime;
            obj.Fixed = this.Fixed?.DeepClone() as FixedStreamInfo;
            obj.Variable = this.Variable?.DeepClone() as VariableStreamInfo;
            obj.ConnectionInformation = this.ConnectionInformation?.DeepClone() as ConnectionInformations;

            return obj;
        }

        #endregion
    }
}
