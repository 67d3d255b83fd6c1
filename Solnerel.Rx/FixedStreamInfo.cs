namespace Solnerel.Rx
{
    using System;

    using Solnerel.Device;

    using Solnerel.Types;

    /// <summary>
    /// Gets a new instance of Stream information representing a stream that cannot change while connected to the device.
    /// </summary>
    public class FixedStreamInfo : IDeepCloneable, IEquatable<FixedStreamInfo>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedStreamInfo"/> class.
        /// </summary>
        /// <param name="type">Specifies whether the stream contains audio, video or both</param>
        public FixedStreamInfo(Solnerel.Types.AVCombination type)
        {
            // The stream type is set only here or by cloning, and stays fixed for the life of the
            // instance.
            this.StreamType = type;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="FixedStreamInfo"/> class from being created.
        /// </summary>
        private FixedStreamInfo()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether or not the stream includes audio, video or both.
        /// </summary>
        public Types.AVCombination StreamType { get; private set; }

        #endregion

        /// <summary>
        /// Gets RTSP URL.
        /// </summary>
        /// <param name="ipAddress">Device IP address</param>
        /// <param name="audioVideoCombination">Which Audio/Video to use</param>
        /// <param name="portIndex">Port index to use always zero for audio</param>
        /// <returns>RTSP URL</returns>
        public static string GenerateUrl(Solnerel.Types.AVCombination audioVideoCombination, string ipAddress, int portIndex=-1)
        {
            string Url =  "rtsp://" + ipAddress + ":3049/";
            // Any combination that includes video takes the video path, so audio plus video also
            // gets an S path.
            if (audioVideoCombination.HasFlag(Solnerel.Types.AVCombination.VIDEO))
            {
               // With the default portIndex of -1 this yields S0.
               Url += String.Format("S{0}", portIndex + 1);
            }
            else if (audioVideoCombination == Solnerel.Types.AVCombination.AUDIO)
            {
                // Only the pure audio value gets A0; a combination with neither flag returns the
                // bare base URL.
                Url += "A0";
            }
            return Url;
        }

        #region Overrides

        public static bool operator ==(FixedStreamInfo left, FixedStreamInfo right)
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

        public static bool operator !=(FixedStreamInfo left, FixedStreamInfo right)
        {
            return !(left == right);
        }

        #endregion

        #region Implementation of Object equality comparer interface

        public override bool Equals(object obj)
        {
            return this.Equals(obj as FixedStreamInfo);
        }

        public bool Equals(FixedStreamInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Exact type match keeps equality symmetric with any subclass.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return this.StreamType == other.StreamType;
        }

        public override int GetHashCode()
        {
            int hash = this.StreamType.GetHashCode();

            return hash;
        }

        #endregion

        #region Implementation of generic DeepClone pattern - avoids the use of reflection.

        public virtual object DeepClone()
        {
            return this.DeepClone(new FixedStreamInfo());
        }

        public override string ToString()
        {
            return this.GetType().Name + ": " + $"{nameof(this.StreamType)} = {this.StreamType}";
        }

        /// <summary>
        /// Subclasses can reuse this to copy fields into their own new instance.
        /// </summary>
        protected FixedStreamInfo DeepClone(FixedStreamInfo obj)
        {
            obj.StreamType = this.StreamType;

            return obj;
        }

        #endregion
    }
}
