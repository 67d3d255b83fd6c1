/*
 * Describes a locale by its language, the language's name in that language, a locale code and a
 * translation file path, and serializes those four values through data contracts. Equality is by
 * value over all four: the == and != operators defer to the typed Equals, and GetHashCode mixes
 * the same four values in a fixed order.
 */
namespace Solnerel.Types
{
    using System.Runtime.Serialization;
    using System;
    using ServiceStack;

    [DataContract]
    [Api("Details about a locale.")]
    public class LocaleDetails : IEquatable<LocaleDetails>
    {
        /// <summary>
        /// Stores the arguments as given, with no null or format check; languageName becomes
        /// LocalizedLanguageName and filePath becomes TranslationFilePath.
        /// </summary>
        public LocaleDetails(Language language, string languageName, string localeName, string filePath)
        {
            Language = language;
            LocalizedLanguageName = languageName;
            LocaleName = localeName;
            TranslationFilePath = filePath;
        }

        /// <summary>
        /// Every read returns this same instance, and its properties have public setters, so
        /// assigning to one changes it for every caller.
        /// </summary>
        public static LocaleDetails UnknownLocale { get; } = new LocaleDetails(Language.Unknown, string.Empty, string.Empty, string.Empty);

        /// <summary>
        /// The file path here is the locale code itself, so TranslationFilePath equals LocaleName
        /// for this default.
        /// </summary>
        public static LocaleDetails DefaultLocale { get; } = new LocaleDetails(Language.English, "English (US)", "en-US", "en-US");

        [DataMember]
        [ApiMember(Name = "LocalizedLanguageName", Description = "Name of the language in that language (ex. Français (Canadien) for French Canada).", IsRequired = true)]
        public string LocalizedLanguageName { get; set; }

        [DataMember]
        [ApiMember(Name = "LocaleName", Description = "Name of the locale (ex.: FR_CA for French Canada).", IsRequired = true)]
        public string LocaleName { get; set; }

        [DataMember]
        [ApiMember(Name = "TranslationFilePath", Description = "Path relative to the running process where the translation file is stored.", IsRequired = true)]
        public string TranslationFilePath { get; set; }

        [DataMember]
        [ApiMember(Name = "Language", Description = "Language used by the locale", IsRequired = true)]
        [ApiAllowableValues("Language", typeof(Language))]
        public Language Language { get; set; }

        #region IEquatable
        public static bool operator ==(LocaleDetails left, LocaleDetails right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Casting to object makes these plain reference tests, so the null check does not call
            // this operator again.
            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(LocaleDetails left, LocaleDetails right)
        {
            return !(left == right);
        }

        /// <summary>
        ///   Determines whether the specified object is equal to the current
        ///   object.
        /// </summary>
        /// <param name="obj">
        ///   The object to compare with the current object.
        /// </param>
        /// <returns>
        ///   true if the specified object is equal to the current
        ///   object; otherwise, false.
        /// </returns>
        public override bool Equals(System.Object obj)
        {
            // Check for null and compare run-time types.
            return this.Equals(obj as LocaleDetails);
        }

        public bool Equals(LocaleDetails other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // A derived instance never equals a base instance, even when all four values match.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // String != compares by value, ordinally and case-sensitively, so "en-US" and "en-us"
            // count as different locales.
            if (this.Language != other.Language ||
                this.LocaleName != other.LocaleName ||
                this.LocalizedLanguageName != other.LocalizedLanguageName ||
                this.TranslationFilePath != other.TranslationFilePath)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///   Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        ///   A hash code for this instance, suitable for use in hashing algorithms and data structures like a
        ///   hash table.
        /// </returns>
        public override int GetHashCode()
        {
            int hash = this.Language.GetHashCode();
            // Each step shifts the running hash left two bits, ORs in the same hash shifted right
            // 30, then adds the next field's hash, with 0 for a null string. The result therefore
            // depends on field order.
            hash = ((hash << 2) | (hash >> 30)) + (this.LocaleName?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + (this.LocalizedLanguageName?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + (this.TranslationFilePath?.GetHashCode() ?? 0);
            return hash;
        }

        public override string ToString()
        {
            // Only the language is printed, so two locales that differ only in LocaleName print
            // the same text.
            return this.Language.ToString();
        }
        #endregion
    }
}
