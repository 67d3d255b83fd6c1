/*
 * Describes a locale for the API: the Language enum value, the language's name in that language,
 * the locale code, and a reference to the translation file given either as the obsolete path or as
 * the newer filename. UnknownLocale and DefaultLocale are static instances created once and
 * returned on every access, and their public setters mean a change to them is seen by every user.
 * Equality and hashing cover all five properties, the obsolete path included.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
    [DataContract]
    [Api("Details about a locale.")]
    public class LocaleDetails : IEquatable<LocaleDetails>
    {
        /// <summary>
        /// Helper for initializing.
        /// </summary>
        public LocaleDetails(Language language, string languageName, string localeName, string filePath)
        {
            // TranslationFilename is left null by this constructor. Only the five-argument
            // overload sets it.
            Language = language;
            LocalizedLanguageName = languageName;
            LocaleName = localeName;
            TranslationFilePath = filePath;
        }

        /// <summary>
        /// Helper to initialize.
        /// </summary>
        public LocaleDetails(Language language, string languageName, string localeName, string filePath, string filename)
            : this(language, languageName, localeName, filePath)
        {
            // Runs after the four-argument constructor, so the result has both the obsolete path
            // and the newer filename.
            TranslationFilename = filename;
        }

        /// <summary>
        /// Language.Unknown with every string empty, not null. TranslationFilename stays null.
        /// </summary>
        public static LocaleDetails UnknownLocale { get; } = new LocaleDetails(Language.Unknown, string.Empty, string.Empty, string.Empty);

        /// <summary>
        /// Default Locale is English - United States.
        /// </summary>
        public static LocaleDetails DefaultLocale { get; } = new LocaleDetails(Language.English, "English (US)", "en-US", "en-US");

        [DataMember]
        [ApiMember(Name = "LocalizedLanguageName",
             Description = "Name of the language in that language (ex. Français (Canadien) for French Canada).",
             IsRequired = true)]
        public string LocalizedLanguageName { get; set; }

        [DataMember]
        [ApiMember(Name = "LocaleName", Description = "Name of the locale (ex.: FR_CA for French Canada).", IsRequired = true)]
        public string LocaleName { get; set; }

        [Obsolete("Replaced by TranslationFilename")]
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "TranslationFilePath",
            Description = "Path relative to the running process where the translation file is stored. Now obsolete.",
            IsRequired = false)]
        public string? TranslationFilePath { get; set; }

        [DataMember(IsRequired = false)]
        [ApiMember(Name = "TranslationFilename", Description = "Name of the translation file.", IsRequired = false)]
        public string? TranslationFilename { get; set; }

        [DataMember]
        [ApiMember(Name = "Language", Description = "Language used by the locale", IsRequired = true)]
        [ApiAllowableValues("Language", typeof(Language))]
        public Language Language { get; set; }

        public static bool operator ==(LocaleDetails left, LocaleDetails right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(LocaleDetails left, LocaleDetails right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as LocaleDetails);
        }

        public bool Equals(LocaleDetails? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // The obsolete path takes part in the comparison, so two locales that differ only in
            // how the translation file was given are not equal.
            return
                Language == other.Language &&
                LocaleName == other.LocaleName &&
                LocalizedLanguageName == other.LocalizedLanguageName &&
                TranslationFilePath == other.TranslationFilePath &&
                TranslationFilename == other.TranslationFilename;
        }

        /// <summary>
        /// Null strings add 0. Each step shifts the running hash left two bits before adding the
        /// next property, so property order matters.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = Language.GetHashCode();
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += (LocaleName?.GetHashCode() ?? 0);
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += (LocalizedLanguageName?.GetHashCode() ?? 0);
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += (TranslationFilePath?.GetHashCode() ?? 0);
            hash = (hash << 2) | (hash >> (32 - 2));
            hash += (TranslationFilename?.GetHashCode() ?? 0);
            return hash;
        }

        public override string ToString()
        {
            // Only the Language enum name is printed, so different locales that share a language
            // produce the same text.
            return Language.ToString();
        }
    }
}
