/*
 * Holds one snapshot of a stream's changing state: unit and whitelist flags, audio and video
 * presence, addresses, URL, video parameters, connection method, EDID and signal flags. Values are
 * set by the full constructor or copied in by the protected DeepClone overload, and the private
 * setters keep callers from changing them afterwards. Equality compares all fourteen values and
 * also requires the same runtime type, and GetHashCode folds the same fourteen values together.
 * DeepClone builds an empty instance with the default constructor and then fills it, giving the
 * copy its own clone of VideoParameters.
 */
namespace Solnerel.Rx
{
    using System;

    using Solnerel.Types;


    /// <summary>
    /// Variable part of the comprehensive stream information related independently of the connected Sink
    /// </summary>
    public class VariableStreamInfo : IEquatable<VariableStreamInfo>, IDeepCloneable
    {
        /// <summary>
        /// Constructor to be used by the Work classes
        /// </summary>
        public VariableStreamInfo(bool isUnitKnown, bool isUnitPresent, bool isVideoStreamPresent, bool isAudioStreamPresent,
            bool isWhiteListMismatched, string streamAddress, string friendlyName, string url,
            VideoParameters videoParameters, ConnectionMethod connectionMethod, string receiverIpAddress, 
            bool isFixedEdid, bool isVideoSignalDetected, bool isNetworkCongestionControlSupported)
        {
            // Copies each argument straight into its property with no checks, so null strings or
            // null videoParameters are stored as given; note that isFixedEdid lands in
            // IsEdidFixed.
            this.IsUnitKnown = isUnitKnown;
            this.IsUnitPresent = isUnitPresent;
            this.IsVideoStreamPresent = isVideoStreamPresent;
            this.IsAudioStreamPresent = isAudioStreamPresent;
            this.IsWhiteListMismatched = isWhiteListMismatched;
            this.VideoParameters = videoParameters;
            this.StreamAddress = streamAddress;
            this.FriendlyName = friendlyName;
            this.Url = url;
            this.ConnectionMethod = connectionMethod;
            this.ReceiverIpAddress = receiverIpAddress;
            this.IsEdidFixed = isFixedEdid;
            this.IsVideoSignalDetected = isVideoSignalDetected;
            this.IsNetworkCongestionControlSupported = isNetworkCongestionControlSupported;
        }

        /// <summary>
        /// Default constructor, called by DeepCopy
        /// </summary>
        public VariableStreamInfo()
        { }


        /// <summary>
        /// If no error occured while the communication with the connected unit (e.g. by failing authentication)
        /// </summary>
        public bool IsUnitKnown { get; private set; }


        /// <summary>
        /// If the Sink unit can be connected at all - e.g. depending on the whitelist
        /// </summary>
        public bool IsUnitPresent { get; private set; }


        /// <summary>
        /// If there is a video stream
        /// </summary>
        public bool IsVideoStreamPresent { get; private set; }


        /// <summary>
        /// If there is an audio stream
        /// </summary>
        public bool IsAudioStreamPresent { get; private set; }


        /// <summary>
        /// If the Sink unit is not whitelisted for any stream
        /// </summary>
        public bool IsWhiteListMismatched { get; private set; }


        /// <summary>
        ///  HDMI parameters
        /// </summary>
        public VideoParameters VideoParameters { get; private set; }


        /// <summary>
        /// IPv6 address of the multicast stream
        /// </summary>
        public string StreamAddress { get; private set; }


        /// <summary>
        /// Outgoing stream name
        /// </summary>
        public string FriendlyName { get; private set; }


        /// <summary>
        /// Stream URL
        /// </summary>
        public string Url { get; private set; }


        /// <summary>
        /// Tranmission method
        /// </summary>
        public ConnectionMethod ConnectionMethod { get; private set; }


        /// <summary>
        /// IPv4 address of the Receiver
        /// </summary>
        public string ReceiverIpAddress { get; private set; }


        /// <summary>
        /// Receives the value of the Source unit's EDID fixed parameter
        /// </summary>
        public bool IsEdidFixed { get; private set; }


        /// <summary>
        /// Receives that the video signal is present the in HDMI port (for HDMI TX packages)
        /// </summary>
        public bool IsVideoSignalDetected { get; private set; }


        /// <summary>
        /// Receives that the live stream is receviing network congestion control support
        /// </summary>
        public bool IsNetworkCongestionControlSupported { get; private set; }


        #region Equality

        /// <inheritdoc/>
        public static bool operator ==(VariableStreamInfo left, VariableStreamInfo right)
        {
            // Catches both the same instance and the case where both sides are null, so two null
            // references compare equal.
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            // Reached only when the references differ, so a null here means exactly one side is
            // null.
            if ((left is null) || (right is null))
            {
                return false;
            }
            // Delegates to the instance Equals, which adds the runtime type check and the
            // field-by-field comparison.
            return left.Equals(right);
        }

        /// <inheritdoc/>
        public static bool operator !=(VariableStreamInfo left, VariableStreamInfo right)
        {
            // Defined through == so the two operators can never disagree.
            return !(left == right);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // The as cast turns null or an object of any unrelated type into null, which the typed
            // Equals then answers with false.
            return this.Equals(obj as VariableStreamInfo);
        }


        /// <inheritdoc/>
        public bool Equals(VariableStreamInfo other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Requires identical runtime types, so an instance of a derived class never equals a
            // plain VariableStreamInfo with the same values, and the result is the same whichever
            // side is asked.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // String properties compare by value with ordinal ==, while VideoParameters uses
            // whatever == that type defines, or reference comparison if it defines none.
            return (IsUnitKnown == other.IsUnitKnown)
                && (IsUnitPresent == other.IsUnitPresent)
                && (IsVideoStreamPresent == other.IsVideoStreamPresent)
                && (IsAudioStreamPresent == other.IsAudioStreamPresent)
                && (IsWhiteListMismatched == other.IsWhiteListMismatched)
                && (FriendlyName == other.FriendlyName)
                && (StreamAddress == other.StreamAddress)
                && (Url == other.Url)
                && (VideoParameters == other.VideoParameters)
                && (ConnectionMethod == other.ConnectionMethod)
                && (ReceiverIpAddress == other.ReceiverIpAddress)
                && (IsEdidFixed == other.IsEdidFixed)
                && (IsVideoSignalDetected == other.IsVideoSignalDetected)
                && (IsNetworkCongestionControlSupported == other.IsNetworkCongestionControlSupported)
                ;
        }


        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Starts from the FriendlyName hash, with a null name contributing 0.
            int hash = FriendlyName?.GetHashCode() ?? 0;
            // Each step shifts the running hash left by two, ORs in its top bits shifted right by
            // 30, and adds the next field's hash, where a bool gives 1 for true and 0 for false.
            // Example: starting from 0 with IsUnitKnown true gives 1, then IsUnitPresent true
            // gives (4 | 0) + 1 = 5.
            hash = (hash << 2 | hash >> 30) + IsUnitKnown.GetHashCode();
            hash = (hash << 2 | hash >> 30) + IsUnitPresent.GetHashCode();
            hash = (hash << 2 | hash >> 30) + IsVideoStreamPresent.GetHashCode();
            hash = (hash << 2 | hash >> 30) + IsAudioStreamPresent.GetHashCode();
            hash = (hash << 2 | hash >> 30) + IsWhiteListMismatched.GetHashCode();
            hash = ((hash << 2 | hash >> 30) + StreamAddress?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> 30) + Url?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> 30) + VideoParameters?.GetHashCode()) ?? 0;
            // ConnectionMethod contributes its own GetHashCode, so the same value always mixes in
            // the same way as Equals treats it.
            hash = (hash << 2 | hash >> 30) + ConnectionMethod.GetHashCode();
            hash = ((hash << 2 | hash >> 30) + ReceiverIpAddress?.GetHashCode()) ?? 0;
            hash = (hash << 2 | hash >> 30) + IsEdidFixed.GetHashCode();
            hash = (hash << 2 | hash >> 30) + IsVideoSignalDetected.GetHashCode();
            hash = (hash << 2 | hash >> 30) + IsNetworkCongestionControlSupported.GetHashCode();
            return hash;
        }

        #endregion

        #region DeepClone

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            // Passes a fresh default instance to the protected overload, which fills it and hands
            // it back as the clone.
            return DeepClone(new VariableStreamInfo());
        }


        /// <inheritdoc/>
        public override string ToString()
        {
            // Builds a one-line summary: Url and FriendlyName print as "none" when null, empty or
            // whitespace, while StreamAddress, VideoParameters and ReceiverIpAddress print as
            // "null" when null.
            return $"{nameof(Url)} = {(string.IsNullOrWhiteSpace(Url) ? "none" : Url)}, " +
                $"{nameof(FriendlyName)} = {(string.IsNullOrWhiteSpace(FriendlyName) ? "none" : FriendlyName)}, " +
                $"{nameof(IsVideoStreamPresent)} = {IsVideoStreamPresent}, " +
                $" {nameof(IsAudioStreamPresent)} = {IsAudioStreamPresent}, " +
                $" {nameof(IsUnitPresent)} = {IsUnitPresent}, " +
                $"{nameof(IsWhiteListMismatched)} = {IsWhiteListMismatched}, " +
                $"{nameof(IsUnitKnown)} = {IsUnitKnown}, " +
                $"{nameof(StreamAddress)} = {StreamAddress ?? "null"}, " +
                $"{nameof(VideoParameters)} = {VideoParameters?.ToString() ?? "null"}, " +
                $"{nameof(ConnectionMethod)} = {ConnectionMethod}, " +
                $"{nameof(ReceiverIpAddress)} = {ReceiverIpAddress ?? "null"}, " +
                $"{nameof(IsEdidFixed)} = {IsEdidFixed}, " +
                $"{nameof(IsVideoSignalDetected)} = {IsVideoSignalDetected}, " +
                $"{nameof(IsNetworkCongestionControlSupported)} = {IsNetworkCongestionControlSupported} ";
        }



        /// <inheritdoc cref="DeepClone()"/>
        protected virtual object DeepClone(object obj)
        {
            // An argument that is null or not a VariableStreamInfo is returned untouched, with
            // nothing copied.
            if (obj is VariableStreamInfo info)
            {
                // Every value except VideoParameters is copied by assignment; the strings can be
                // shared between original and copy because .NET strings are immutable.
                info.ConnectionMethod = ConnectionMethod;
                info.FriendlyName = FriendlyName;
                info.IsAudioStreamPresent = IsAudioStreamPresent;
                info.IsUnitPresent = IsUnitPresent;
                info.IsVideoStreamPresent =  IsVideoStreamPresent;
                info.IsWhiteListMismatched =  IsWhiteListMismatched;
                info.StreamAddress =  StreamAddress;
                info.Url =  Url;
                // The copy gets its own clone of VideoParameters instead of the original's
                // instance; null stays null, and a clone result that is not a VideoParameters
                // becomes null through the as cast.
                info.VideoParameters =  (VideoParameters?.DeepClone()) as VideoParameters;
                info.IsUnitKnown = IsUnitKnown;
                info.ReceiverIpAddress = ReceiverIpAddress;
                info.IsEdidFixed = IsEdidFixed;
                info.IsVideoSignalDetected = IsVideoSignalDetected;
                info.IsNetworkCongestionControlSupported = IsNetworkCongestionControlSupported;
            }

            // Returns the same object it was given, so DeepClone() hands back the newly filled
            // instance it created.
            return obj;
        }

        #endregion

    }
}
