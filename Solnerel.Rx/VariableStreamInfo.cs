/*
 * Holds the part of a received stream's description that can change: unit presence and knowledge
 * flags, audio and video presence, whitelist mismatch, addresses, name, URL, video parameters,
 * connection method and network interface. Update compares each incoming value with the stored
 * one, writes only the values that differ and reports whether anything changed, so callers can
 * react only to real changes. Equals, GetHashCode, DeepClone and ToString all cover the same
 * eleven properties. VideoParameters is compared through its own operators and copied through its
 * own DeepClone.
 */
namespace Solnerel.Rx
{
    using System;

    using Solnerel.Device;

    using Solnerel.Types;

    /// <summary>
    /// UI/CMS tracked stream information.
    /// </summary>
    public class VariableStreamInfo : IDeepCloneable, IEquatable<VariableStreamInfo>
    {
        #region Constructors

        /// <summary>
        /// Stores every argument as given, with no validation. Null strings and a null
        /// VideoParameters are accepted, and Equals, GetHashCode, ToString and DeepClone all handle
        /// them.
        /// </summary>
        public VariableStreamInfo(
            bool isUnitKnown,
            bool isUnitPresent,
            bool isVideoPresent,
            bool isAudioPresent,
            bool isWhiteListMismatched,
            string streamAddress,
            string friendlyName,
            string url,
            Types.VideoParameters videoParameters,
            Types.ConnectionMethod connectionMethod,
            string networkInterfaceId
            )
        {
            this.IsUnitKnown = isUnitKnown;
            this.IsUnitPresent = isUnitPresent;
            this.IsVideoPresent = isVideoPresent;
            this.IsAudioPresent = isAudioPresent;
            this.IsWhiteListMismatched = isWhiteListMismatched;
            this.VideoParameters = videoParameters;
            this.StreamAddress = streamAddress;
            this.FriendlyName = friendlyName;
            this.Url = url;
            this.ConnectionMethod = connectionMethod;
            this.NetworkInterfaceId = networkInterfaceId;
        }

        /// <summary>
        /// Leaves every flag false, every string and VideoParameters null, and ConnectionMethod at
        /// its default value; DeepClone fills an instance that starts in this state.
        /// </summary>
        public VariableStreamInfo()
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the connected unit is known, has GUID.
        /// </summary>
        public bool IsUnitKnown { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a unit is physically connected to one of the KVM ports, wont be true while the receiver is connecting to a device or while disconnecting.
        /// </summary>
        public bool IsUnitPresent { get; private set; }

        /// <summary>
        /// Gets a value indicating whether stream contain video data (this will depend on the subscription parameters).
        /// </summary>
        public bool IsVideoPresent { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the stream contain audio data (this will depend on the subscription parameters).
        /// </summary>
        public bool IsAudioPresent { get; private set; }

        /// <summary>
        /// Gets a value indicating whether device's IP address is in receiver IP whitelist.
        /// </summary>
        public bool IsWhiteListMismatched { get; private set; }

        /// <summary>
        /// Gets monitor video parameters.
        /// </summary>
        public Types.VideoParameters VideoParameters { get; private set; }

        /// <summary>
        /// Treated like the other strings: compared by value, hashed, cloned and updated, and
        /// printed as "null" when missing.
        /// </summary>
        public string StreamAddress { get; private set; }

        /// <summary>
        /// Gets device friendly name.
        /// </summary>
        public string FriendlyName { get; private set; }

        /// <summary>
        /// Gets device control interface base URL.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Gets the underlying used connection method.
        /// </summary>
        public Types.ConnectionMethod ConnectionMethod { get; private set; }

        /// <summary>
        ///  Gets underlying network id to allow connection to both LAN and WiFi device
        /// </summary>
        public string NetworkInterfaceId { get; private set; }

        #endregion

        #region Overrides

        public static bool operator ==(VariableStreamInfo left, VariableStreamInfo right)
        {
            // The reference check makes two nulls equal. The casts to object in the next test keep
            // it from calling this operator again recursively.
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

        /// <summary>
        /// Defined through == so the two operators can never disagree.
        /// </summary>
        public static bool operator !=(VariableStreamInfo left, VariableStreamInfo right)
        {
            return !(left == right);
        }

        #endregion

        #region Implementation of Object equality comparer interface

        public override bool Equals(object obj)
        {
            // An object that is not a VariableStreamInfo becomes null through the cast and so
            // compares unequal.
            return this.Equals(obj as VariableStreamInfo);
        }

        public bool Equals(VariableStreamInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Instances of different runtime types are never equal, even when every property
            // matches, which keeps equality symmetric when subclasses are compared.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Strings are compared by value with the string == operator, and VideoParameters with
            // whatever == its own type defines.
            return this.IsUnitKnown == other.IsUnitKnown && 
                   this.IsUnitPresent == other.IsUnitPresent && 
                   this.IsVideoPresent == other.IsVideoPresent && 
                   this.IsAudioPresent == other.IsAudioPresent && 
                   this.IsWhiteListMismatched == other.IsWhiteListMismatched &&       
                   this.FriendlyName == other.FriendlyName && 
                   this.StreamAddress == other.StreamAddress && 
                   this.Url == other.Url &&
                   this.VideoParameters == other.VideoParameters &&
                   this.ConnectionMethod == other.ConnectionMethod &&
                   this.NetworkInterfaceId == other.NetworkInterfaceId;
        }

        public override int GetHashCode()
        {
            // Each step rotates the running hash left by two bits and adds the next field's hash;
            // a bool adds 1 for true and 0 for false. Example: a null FriendlyName gives 0, then
            // IsUnitKnown true gives 0 + 1 = 1, then IsUnitPresent true gives 4 + 1 = 5.
            int hash = this.FriendlyName?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> (32 - 2))) + this.IsUnitKnown.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + this.IsUnitPresent.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + this.IsVideoPresent.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + this.IsAudioPresent.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + this.IsWhiteListMismatched.GetHashCode();
            // When the field is null the whole sum becomes null and ?? resets the hash to 0, so
            // only later fields count from here on. Equal objects have the same nulls, so they
            // still hash alike.
            hash = (((hash << 2) | (hash >> (32 - 2))) + this.StreamAddress?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> (32 - 2))) + this.Url?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> (32 - 2))) + this.VideoParameters?.GetHashCode()) ?? 0;
            hash = ((hash << 2) | (hash >> (32 - 2))) + this.ConnectionMethod.GetHashCode();
            hash = (((hash << 2) | (hash >> (32 - 2))) + this.NetworkInterfaceId?.GetHashCode()) ?? 0;
            
            return hash;
        }

        /// <summary>
        /// Returns a value indicating whether the object contains a different value after the update.
        /// </summary>
        /// <returns>True if the object was modified, otherwise false.</returns>
        public bool Update(
            bool isUnitKnown,
            bool isUnitPresent,
            bool isVideoPresent,
            bool isAudioPresent,
            bool isWhiteListMismtached,
            string serverAddress,
            string streamAddress,
            string friendlyName,
            string url,
            Types.VideoParameters videoParameters,
            Types.ConnectionMethod connectionMethod,
            string networkInterfaceId
            )
        {
            // Each property is compared with its incoming value and written only when it differs.
            // The flag becomes true at the first difference and stays true. Example: if only url
            // differs, only Url is written and true is returned; identical inputs leave the object
            // untouched and return false.
            bool isModified = false;

            if (this.IsUnitKnown != isUnitKnown)
            {
                this.IsUnitKnown = isUnitKnown;
                isModified = true;
            }
            if (this.IsUnitPresent != isUnitPresent)
            {
                this.IsUnitPresent = isUnitPresent;
                isModified = true;
            }

            if (this.IsVideoPresent != isVideoPresent)
            {
                this.IsVideoPresent = isVideoPresent;
                isModified = true;
            }

            if (this.IsAudioPresent != isAudioPresent)
            {
                this.IsAudioPresent = isAudioPresent;
                isModified = true;
            }
            if (this.IsWhiteListMismatched != isWhiteListMismtached)
            {
                this.IsWhiteListMismatched = isWhiteListMismtached;
                isModified = true;
            }
            // Uses the != operator of VideoParameters, so whether an equal but separate instance
            // counts as a change is up to that type. When it does count, the reference passed in
            // is stored.
            if (this.VideoParameters != videoParameters)
            {
                this.VideoParameters = videoParameters;
                isModified = true;
            }
            if (this.StreamAddress != streamAddress)
            {
                this.StreamAddress = streamAddress;
                isModified = true;
            }
            if (this.FriendlyName != friendlyName)
            {
                this.FriendlyName = friendlyName;
                isModified = true;
            }

            if (this.Url != url)
            {
                this.Url = url;
                isModified = true;
            }

            if (this.ConnectionMethod != connectionMethod)
            {
                this.ConnectionMethod = connectionMethod;
                isModified = true;
            }

            if (this.NetworkInterfaceId != networkInterfaceId)
            {
                this.NetworkInterfaceId = networkInterfaceId;
                isModified = true;
            }

            return isModified;
        }

        #endregion

        #region Implementation of generic DeepClone pattern - avoids the use of reflection.

        public virtual object DeepClone()
        {
            // Creates an empty instance and fills it through the protected overload, which a
            // subclass can reuse to copy these fields into its own instance.
            return this.DeepClone(new VariableStreamInfo());
        }

        public override string ToString()
        {
            // A blank or whitespace Url or FriendlyName prints as "none", while a null
            // StreamAddress, VideoParameters or NetworkInterfaceId prints as "null".
            return 
                "Url = " + (string.IsNullOrWhiteSpace(this.Url) ? "none" : this.Url) + ", " + 
                "FriendlyName = " + (string.IsNullOrWhiteSpace(this.FriendlyName) ? "none" : this.FriendlyName) + ", " + 
                $"{nameof(this.IsVideoPresent)} = {this.IsVideoPresent},  " + 
                $"{nameof(this.IsAudioPresent)} = {this.IsAudioPresent},  " +
                $"{nameof(this.IsUnitPresent)} = {this.IsUnitPresent}, " +
                $"{nameof(this.IsWhiteListMismatched)} = {this.IsWhiteListMismatched}, " +
                $"{nameof(this.IsUnitKnown)} = {this.IsUnitKnown}, " + 
                "StreamAddress = " + (this.StreamAddress ?? "null") + ", " + 
                "VideoParameters = " + (this.VideoParameters?.ToString() ?? "null") + ", " + 
                $"{nameof(this.ConnectionMethod)} = {this.ConnectionMethod}, " + 
                "NetworkInterfaceId = " + (this.NetworkInterfaceId ?? "null");
        }

        protected VariableStreamInfo DeepClone(VariableStreamInfo obj)
        {
            // Strings and value-type fields are assigned directly. Only VideoParameters goes
            // through its own DeepClone, and a null stays null.
            obj.ConnectionMethod = this.ConnectionMethod;
            obj.FriendlyName = this.FriendlyName;
            obj.IsAudioPresent = this.IsAudioPresent;
            obj.IsUnitPresent = this.IsUnitPresent;
            obj.IsVideoPresent = this.IsVideoPresent;
            obj.IsWhiteListMismatched = this.IsWhiteListMismatched;
            obj.StreamAddress = this.StreamAddress;
            obj.Url = this.Url;
            obj.VideoParameters = this.VideoParameters?.DeepClone() as Types.VideoParameters;
            obj.IsUnitKnown = this.IsUnitKnown;
            obj.NetworkInterfaceId = this.NetworkInterfaceId;

            return obj;
        }

        #endregion
    }
}
