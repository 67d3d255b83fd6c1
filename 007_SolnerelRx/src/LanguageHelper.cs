/*
 * Tracks the UI language in one shared instance. At construction it keeps each predefined locale
 * whose Resource.<locale>.resx exists in the Localization folder beside the executing assembly,
 * and it always keeps English. Initialize picks the saved locale when the localization file exists
 * and otherwise the default from the latest RxSettings. It then sets the resource and current
 * cultures and raises the static LanguageChanged event. ChangeLanguage, ApplyCurrentLanguage and
 * the settings handler run Initialize later on the main thread through UIManager rather than
 * inline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using AppAndDevice;
using Solnerel.Rx.Localization;
using Solnerel.Types;
using NLog;

namespace Solnerel.Rx
{
    public class LanguageHelper
    {
        /// <summary>
        /// Holds the default from the most recent RxSettings event that changed it; Initialize and
        /// GetCurrentLocale fall back to it.
        /// </summary>
        private LocaleDetails defaultOSDLanguage;

        private readonly LocaleDetails[] definedLocales = new[]
        {
            EnglishUS,   // MUST be first
            FrenchFR,
            ItalianIT,
            GermanDE,
            SpanishES,
            RussianRU
        };

        public static readonly LocaleDetails EnglishUS = new LocaleDetails(Language.English, "English (US)", "en-US", "en-US");
        public static readonly LocaleDetails FrenchFR = new LocaleDetails(Language.French, "Français", "fr-FR", "fr-FR");
        public static readonly LocaleDetails ItalianIT = new LocaleDetails(Language.Italian, "Italiano", "it-IT", "it-IT");
        public static readonly LocaleDetails GermanDE = new LocaleDetails(Language.German, "Deutsch", "de-DE", "de-DE");
        public static readonly LocaleDetails SpanishES = new LocaleDetails(Language.Spanish, "Español", "es-ES", "es-ES");
        public static readonly LocaleDetails RussianRU = new LocaleDetails(Language.Russian, "Russian", "ru-RU", "ru-RU");

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Declared after the locale fields, so static initialization in textual order sets those
        /// fields before this constructor builds definedLocales from them.
        /// </summary>
        public static LanguageHelper Instance { get; } = new LanguageHelper();
        public List<LocaleDetails> SupportedLocales { get; } = new List<LocaleDetails>();

        public static event EventHandler<EventArgs<LocaleDetails>> LanguageChanged;

        private LanguageHelper()
        {
            // A locale counts as supported only if its .resx sits beside the executing assembly;
            // English is added without a file check.
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (var definedLocale in definedLocales)
            {
                if (definedLocale.Language == Language.English || File.Exists(Path.Combine(path, "Localization", "Resource." + definedLocale.LocaleName + ".resx")))
                {
                    SupportedLocales.Add(definedLocale);
                }
            }
        }

        /// <summary>
        /// False when only English was found, which is always present.
        /// </summary>
        public bool MultipleLanguageSupport => SupportedLocales.Count > 1;
        private LocalizationHelper LocalizationHelper => LocalizationHelper.Instance;

        /// <summary>
        /// Acts only when the default actually changes. With a saved localization file the saved
        /// choice stays in effect, so Initialize is scheduled only when no file exists.
        /// </summary>
        public void RxSettingsChangedHandler(object sender, EventArgs e)
        {
            if (e is EventArgs<RxSettings> settings)
            {
                var rxSettings = settings.Value;
                if (defaultOSDLanguage != rxSettings.DefaultOSDLanguage)
                {
                    defaultOSDLanguage = rxSettings.DefaultOSDLanguage;
                    if (!LocalizationHelper.FileExists)
                    {
                        UIManager.ScheduleOnMainThread(() => { Initialize(); });
                    }
                }
            }


        }

        /// <summary>
        /// The chosen locale is looked up in SupportedLocales by LocaleName. If it is absent, the
        /// cultures are left as they were, but LanguageChanged still fires with that locale.
        /// </summary>
        public void Initialize()
        {
            // Start with a default
            var languageLocale = defaultOSDLanguage;

            if (LocalizationHelper.FileExists)
            {
                // If the resource file exists and defines our layout use that instead
                languageLocale = GetCurrentLocale();
            }

            var localeDetailsChosen = SupportedLocales.FirstOrDefault(lo => lo.LocaleName == languageLocale.LocaleName);
            // localeDetailsChosen should never be null since we should always have a working language, whether translated or not
            if (localeDetailsChosen != null)
            {
                var culture = CultureInfo.GetCultureInfo(localeDetailsChosen.LocaleName);
                // Resource.Culture is set along with the current cultures so that resource lookups
                // use the chosen language.
                Resource.Culture = culture;
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = culture;
            }

            LanguageChanged?.Invoke(null, new EventArgs<LocaleDetails>(languageLocale));
        }

        /// <summary>
        /// A saved name that is blank or not in SupportedLocales, for example one whose .resx is no
        /// longer deployed, falls back to the default.
        /// </summary>
        public LocaleDetails GetCurrentLocale()
        {
            var locale = defaultOSDLanguage;

            if (LocalizationHelper.FileExists)
            {
                // If the resource file exists and defines our language use that instead
                var savedLanguageLocale = LocalizationHelper.GetLanguageLocale();
                if (!string.IsNullOrWhiteSpace(savedLanguageLocale))
                {
                    var localeDetails = SupportedLocales.FirstOrDefault(lo => lo.LocaleName == savedLanguageLocale);
                    if (localeDetails != null)
                    {
                        locale = localeDetails;
                    }
                }
            }

            return locale;
        }

        /// <summary>
        /// Reads the stored locale directly instead of resolving it, so a saved but unsupported
        /// locale still counts as changed.
        /// </summary>
        public bool HasRxUserChangedValue()
        {
            return !string.IsNullOrWhiteSpace(LocalizationHelper.Instance.GetLanguageLocale());
        }

        /// <summary>
        /// Searches definedLocales, not SupportedLocales, so it returns a name even for a language
        /// without a translation file. A language not defined here gives an empty string.
        /// </summary>
        public string GetLocaleNameFromLanguage(Language language)
        {
            var localeName = string.Empty;

            var localeDetails = definedLocales.FirstOrDefault(l => l.Language == language);
            if (localeDetails != null)
            {
                localeName = localeDetails.LocaleName;
            }

            return localeName;
        }

        public void SignalCurrentLanguage()
        {
            // This will cause all language dependent listeners to repopulate their values
            LanguageChanged?.Invoke(null, new EventArgs<LocaleDetails>(GetCurrentLocale()));
        }

        /// <summary>
        /// When saving, a language with no supported locale is logged and the method returns before
        /// anything changes. Without saving, nothing is stored, so the Initialize scheduled below
        /// resolves the locale from the existing settings rather than from the argument.
        /// </summary>
        public void ChangeLanguage(Language language, bool saveSettings = true)
        {
            // Read before saving so that the comparison below sees the old language.
            var previousLanguage = GetCurrentLocale().Language;

            if (saveSettings)
            {
                var localeDetails = SupportedLocales.FirstOrDefault(l => l.Language == language);
                if (localeDetails == null)
                {
                    Log.Error($"Language selected '{language}' has no translation file found!");
                    return;
                }

                LocalizationHelper.Update(localeDetails.LocaleName);
                LocalizationHelper.Save();
            }

            // The reapply and the audit entry both run later on the main thread; nothing is
            // scheduled when the language is unchanged.
            if (previousLanguage != language)
            {
                UIManager.ScheduleOnMainThread(() =>
                {
                    Initialize();
                    Log.InfoRaw($"[Audit] Language was changed from {previousLanguage} to {language}.");
                });
            }
        }

        /// <summary>
        /// Reapplies the current settings unconditionally, unlike ChangeLanguage, which skips an
        /// unchanged language.
        /// </summary>
        public void ApplyCurrentLanguage()
        {
            UIManager.ScheduleOnMainThread(() => { Initialize(); });
        }
    }
}
