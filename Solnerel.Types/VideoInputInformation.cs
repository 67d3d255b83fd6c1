/*
 * Extends the shared video information with a flag for whether an input detects a signal, layering
 * that flag onto the base class's equality, hashing and cloning. Each member handles
 * IsVideoSignalPresent itself and defers the inherited fields to CommonVideoInformation.
 */
namespace Solnerel.Types
{
    using System;
    using System.Runtime.Serialization;
    using ServiceStack;

    /// <summary>
    /// Information about a video input.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("Information about a video input.")]
    public class VideoInputInformation : CommonVideoInformation, IEquatable<VideoInputInformation>
    {
        #region Public properties

        /// <summary>
        /// Indicates whether a video signal is detected at the input.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsVideoSignalPresent", Description = "Indicates whether a video signal is detected at the input.", IsRequired = true)]
        public bool IsVideoSignalPresent { get; set; }

        #endregion

        #region Public operators

        /// <summary>
        /// Same reference or two nulls are equal, one null is unequal, otherwise the typed Equals
        /// decides.
        /// </summary>
        public static bool operator ==(VideoInputInformation left, VideoInputInformation right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }

            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(VideoInputInformation left, VideoInputInformation right)
        {
            return !(left == right);
        }

        #endregion

        #region Overrides of Object

        public override bool Equals(object obj)
        {
            return this.Equals(obj as VideoInputInformation);
        }

        #endregion

        #region Implementation of IEquatable<VideoInputInformation>

        public bool Equals(VideoInputInformation other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact type check comes first, so the base comparison only ever sees two
            // VideoInputInformation objects.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // The flag test runs first, and && skips the base comparison when the flags differ.
            return this.IsVideoSignalPresent == other.IsVideoSignalPresent && base.Equals(other);
        }

        /// <summary>
        /// Takes the base hash, shifts it left by two, ORs in it shifted right by 30 and adds 1
        /// when a signal is present or 0 otherwise; a base hash of 5 with a signal gives 21.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.IsVideoSignalPresent.GetHashCode();
            return hash;
        }

        #endregion

        #region Implementation of IDeepCloneable

        /// <summary>
        /// Overrides the base clone so a copy keeps this type and its flag, filling a fresh
        /// instance through the overload below.
        /// </summary>
        public override object DeepClone()
        {
            return this.DeepClone(new VideoInputInformation());
        }

        /// <summary>
        /// The base call copies the inherited fields into obj and its return value is ignored; obj
        /// must not be null.
        /// </summary>
        public VideoInputInformation DeepClone(VideoInputInformation obj)
        {
            base.DeepClone(obj);
            obj.IsVideoSignalPresent = this.IsVideoSignalPresent;
            return obj;
        }

        #endregion

    }
}
