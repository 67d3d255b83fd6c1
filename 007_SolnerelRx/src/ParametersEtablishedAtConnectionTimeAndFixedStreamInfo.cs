/*
 * Holds two small value types for a stream, read-only from outside.
 * ParametersEtablishedAtConnectionTime keeps the ports and HDCP verdict learned after a handshake,
 * or just a refusal flag. FixedStreamInfo keeps the audio/video combination. Both compare by value
 * in Equals, with == and != delegating to it after reference and null checks. Both copy through a
 * DeepClone pair: the public overload makes a blank instance with the private constructor, and the
 * protected virtual overload copies every property into it.
 */
namespace Solnerel.Rx
{
    using System;
    using Solnerel.Device;
    using Solnerel.KeepAlive;
    using Solnerel.Types;

    /// <summary>
    /// Stream parameters not available or known in advance, that are only achieved after a KPRO Handshake connection.
    /// </summary>
    public class ParametersEtablishedAtConnectionTime : IEquatable<ParametersEtablishedAtConnectionTime>, IDeepCloneable
    {
        ///<param name="basePort">TCP port of the RTSP server of the KPRO device.</param>
        /// <param name="netChannelBasePort">TCP port of netchannel's RTSP server of the KPRO device.</param>
        /// <param name="isHdcpUsable">Verdict of GetStreamData KMC command regarding HDCP capability.</param>
        public ParametersEtablishedAtConnectionTime(int basePort, int netChannelBasePort, bool? isHdcpUsable)
        {
            this.BasePort = basePort;
            this.NetChannelBasePort = netChannelBasePort;
            this.IsHdcpUsable = isHdcpUsable;
        }

        /// <summary>
        /// Leaves both ports at 0 and IsHdcpUsable null, so two results built this way with true
        /// compare equal.
        /// </summary>
        public ParametersEtablishedAtConnectionTime(bool connectionRefused)
        {
            this.ConnectionRefused = connectionRefused;
        }

        /// <summary>
        /// Used by DeepClone to get a blank target for the protected overload to fill.
        /// </summary>
        private ParametersEtablishedAtConnectionTime()
        {
        }

        /// <summary>
        /// This paremeter is read from 'KPRO_Stream_Count' RTSP extension.
        /// </summary>
        public int BasePort { get; private set; }

        public int NetChannelBasePort { get; private set; }

        public bool ConnectionRefused { get; private set; }

        /// <summary>
        /// It comes from 'FILTER_RESOURCES' RTSP extension in SDPLite form.
        /// </summary>
        public bool? IsHdcpUsable { get; private set; }

        /// <summary>
        /// The reference check makes two nulls equal, a single null is unequal, and anything else
        /// falls through to the value comparison in Equals.
        /// </summary>
        public static bool operator ==(ParametersEtablishedAtConnectionTime left, ParametersEtablishedAtConnectionTime right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(ParametersEtablishedAtConnectionTime left, ParametersEtablishedAtConnectionTime right) =>
            !(left == right);

        public override bool Equals(object? obj) =>
            Equals(obj as ParametersEtablishedAtConnectionTime);

        public bool Equals(ParametersEtablishedAtConnectionTime? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact runtime type check keeps a derived instance from equaling a base one, so
            // equality stays symmetric.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // IsHdcpUsable is compared as a nullable, so null equals only null and an unknown HDCP
            // verdict differs from false.
            return BasePort == other.BasePort
                && NetChannelBasePort == other.NetChannelBasePort
                && ConnectionRefused == other.ConnectionRefused
                && IsHdcpUsable == other.IsHdcpUsable;
        }

        public override int GetHashCode()
        {
            int hash = BasePort.GetHashCode();
            // Each step shifts the running hash left by 2 and ORs in its top bits shifted right by
            // 30, then adds the next field, wrapping on overflow; e.g. BasePort 5 gives 20, plus
            // NetChannelBasePort.
            hash = (hash << 2 | hash >> 30) + NetChannelBasePort.GetHashCode();
            hash = (hash << 2 | hash >> 30) + ConnectionRefused.GetHashCode();
            hash = (hash << 2 | hash >> 30) + IsHdcpUsable.GetHashCode();
            return hash;
        }

        public virtual object DeepClone() =>
            DeepClone(new ParametersEtablishedAtConnectionTime());

        public override string ToString() =>
            $"{nameof(BasePort)} = {BasePort}, {nameof(NetChannelBasePort)} = {NetChannelBasePort}, {nameof(ConnectionRefused)} = {ConnectionRefused}, {nameof(IsHdcpUsable)} = {IsHdcpUsable}, ";

        /// <summary>
        /// Derived types can pass their own blank instance; if obj is not of this type nothing is
        /// copied and it is returned unchanged.
        /// </summary>
        protected virtual object DeepClone(object obj)
        {
            if (obj is ParametersEtablishedAtConnectionTime clone)
            {
                clone.BasePort = BasePort;
                clone.NetChannelBasePort = NetChannelBasePort;
                clone.ConnectionRefused = ConnectionRefused;
                clone.IsHdcpUsable = IsHdcpUsable;
            }

            return obj;
        }
    }

    /// <summary>
    /// Contains stream parameters loaded from the RTSP interface and which are known for sure, regardless of the KPRO device's state. 
    /// </summary>
    public class FixedStreamInfo : IEquatable<FixedStreamInfo>, IDeepCloneable
    {
        public FixedStreamInfo(AVCombination type)
        {
            this.StreamType = type;
        }

        private FixedStreamInfo()
        {
        }

        /// <summary>
        /// Stream type: Audio, Video or both.
        /// </summary>
        public AVCombination StreamType { get; private set; }

        public static bool operator ==(FixedStreamInfo left, FixedStreamInfo right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(FixedStreamInfo left, FixedStreamInfo right) =>
            !(left == right);

        public static string GenerateUrl(AVCombination audioVideoCombination, string ipAddress, int portIndex = -1)
        {
            // Port 3049 is fixed in every URL and ipAddress is inserted as given, without
            // validation.
            string baseUrl = "rtsp://" + ipAddress + ":3049/";

            // Any combination containing the Video flag takes this branch, including audio plus
            // video; the default portIndex -1 gives S0 and index 0 gives S1.
            if (audioVideoCombination.HasFlag(AVCombination.Video))
            {
                return baseUrl + $"S{portIndex + 1}";
            }
            else if (audioVideoCombination == AVCombination.Audio)
            {
                // Audio-only gets the fixed path A0, while any other value without Video returns
                // the bare base URL.
                return baseUrl + "A0";
            }

            return baseUrl;
        }

        public override bool Equals(object? obj) =>
            Equals(obj as FixedStreamInfo);

        public bool Equals(FixedStreamInfo? other)
        {
            if (other is null)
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

            return StreamType == other.StreamType;
        }

        /// <summary>
        /// Hashes only StreamType, matching the single field Equals compares.
        /// </summary>
        public override int GetHashCode() =>
            StreamType.GetHashCode();

        public virtual object DeepClone() =>
            DeepClone(new FixedStreamInfo());

        public override string ToString() =>
            $"{GetType().Name}: {nameof(StreamType)} = {StreamType}";

        /// <summary>
        /// Same DeepClone pattern as above: a non-matching obj is returned unchanged.
        /// </summary>
        protected virtual object DeepClone(object obj)
        {
            if (obj is FixedStreamInfo clone)
            {
                clone.StreamType = StreamType;
            }

            return obj;
        }
    }
}
