/*
 * Manages the on-screen display language: which translations are available, which one is stored,
 * and switching the resource culture. The static constructor keeps US English plus each defined
 * locale whose satellite resource assembly exists next to the application. The stored choice is a
 * LANG line in the same settings file that KeyboardLayoutHelper uses for KBLAYOUT; without that
 * file, the receiver's default OSD language and keyboard apply. ChangeLanguage optionally rewrites
 * the LANG line, re-runs InitializeResources to push language and keyboard to the receiver and set
 * Resource.Culture, and raises LanguageChanged when the language differs from the stored one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Solnerel.Rx.Localization;
using Solnerel.Types;
using Utilities.Device;
using AppAndDevice;
using System.Reflection;
using System.Text;

namespace Solnerel.Rx
{
    /// <summary>
    /// This class is a helper for managing language translation on the system.
    /// </summary>
    public static class LanguageHelper
    {
        public static readonly LocaleDetails EnglishUS =
            new LocaleDetails(Language.English_United_States, "English (US)", "en-US", "en-US");

        public static readonly LocaleDetails FrenchFR =
            new LocaleDetails(Language.French_France, "Français", "fr-FR", "fr-FR");

        public static readonly LocaleDetails ItalianIT =
            new LocaleDetails(Language.Italian_Italy, "Italiano", "it-IT", "it-IT");

        public static readonly LocaleDetails GermanDE =
            new LocaleDetails(Language.German_Germany, "Deutsch", "de-DE", "de-DE");

        public static readonly LocaleDetails SpanishES =
            new LocaleDetails(Language.Spanish_Spain, "Español", "es-ES", "es-ES");

        public static readonly LocaleDetails RussianRU =
            new LocaleDetails(Language.Russian_Russia, "Russian", "ru-RU", "ru-RU");

        /// <summary>
        /// Filled only by the static constructor in DefinedLocales order, so US English is always
        /// its first element.
        /// </summary>
        public static readonly List<LocaleDetails> SupportedLocales = new List<LocaleDetails>();

        internal const string EnvironmentLanguageTag = "LANG";

        private const string CustomSettingsFilePath = "/rw/config/Solnerel.env";
        
        private static readonly string TranslationFilename;

        private static readonly string AppPath;

        /// <summary>
        /// This array must stay declared after the six locale fields. Static initializers run in
        /// textual order, and an earlier array would capture null entries.
        /// </summary>
        private static readonly LocaleDetails[] DefinedLocales =
        {
            EnglishUS, FrenchFR, ItalianIT, GermanDE, SpanishES, RussianRU
        };

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Event signaling that language was changed.
        /// </summary>
        public static event EventHandler LanguageChanged;

        /// <summary>
        /// Bool to notify consumers if multiple languages are supported.
        /// </summary>
        public static bool MultipleLanguageSupport => SupportedLocales.Count > 1;

        /// <summary>
        /// Determines the current language and keyboard layout and applies the matching resource culture.
        /// </summary>
        public static void InitializeResources()
        {
            // The defaults come from the receiver settings, and both are replaced only when the
            // settings file exists.
            LocaleDetails languageLocale = MainWindow.Receiver.GetRxSettings().DefaultOSDLanguage;
            KeyboardLayoutDetails keyboardLayout = MainWindow.Receiver.GetRxSettings().DefaultOSDKeyboard;

            if (File.Exists(CustomSettingsFilePath))
            {
                languageLocale = GetCurrentLocale();
                // Passing null means an unmatched KBLAYOUT falls back to
                // KeyboardLayoutHelper.DefaultLayout, not to the receiver's default keyboard.
                keyboardLayout = KeyboardLayoutHelper.GetCurrentLayout(null);
            }


            // The receiver is given both values before the culture is chosen.
            MainWindow.Receiver.UpdateKeyboardLanguageInformation(languageLocale, keyboardLayout);

            // Get culture that supports detected language
            LocaleDetails language =
                SupportedLocales.FirstOrDefault(lo => lo.LocaleName == languageLocale.LocaleName);

            // A locale without an installed translation leaves Resource.Culture unchanged.
            if (language != null)
            {
                CultureInfo cultureInfo = CultureInfo.GetCultureInfo(language.LocaleName);
                Resource.Culture = cultureInfo;
            }
        }

        /// <summary>
        /// Checks if the locale settings exist and calls the getter for locale to query
        /// if the source is undefined.
        /// </summary>
        /// <returns>The current language.</returns>
        public static LocaleDetails GetCurrentLocale()
        {
            // Each valid LANG line naming a supported locale overrides the previous one, so the
            // last such line wins. Unsupported names and malformed lines keep the receiver's
            // default.
            LocaleDetails defaultLocale = MainWindow.Receiver.GetRxSettings().DefaultOSDLanguage;
            bool fileExists = File.Exists(CustomSettingsFilePath);

            if (fileExists)
            {
                try
                {
                    // Parse environment file for language setting. 
                    string[] lines = File.ReadAllLines(CustomSettingsFilePath);
                    foreach (string line in lines)
                    {
                       var temp = line?.Split(new[] {"="}, StringSplitOptions.RemoveEmptyEntries);

                        if (temp != null && temp.Length == 2)
                        {
                            string key = temp[0].Trim();
                            string value = temp[1].Trim();

                            if (key == EnvironmentLanguageTag)
                            {
                                LocaleDetails localeLanguage =
                                    SupportedLocales.FirstOrDefault(lo => lo.LocaleName == value);

                                if (localeLanguage != null)
                                {
                                    defaultLocale = localeLanguage;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is System.Security.SecurityException)
                {
                    Log.Error("Failed retrieval of current language selection from the '" +
                        CustomSettingsFilePath + "' file.", ex);
                }
            }

            return defaultLocale;
        }
        
        /// <summary>
        /// Gets the locale name from language.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <returns>System.String.</returns>
        public static string GetLocaleNameFromLanguage(Language language)
        {
            // Searches DefinedLocales rather than SupportedLocales, so a name is returned even
            // when its translation is not installed. Language.French_France gives "fr-FR"; a
            // language not defined here gives an empty string.
            string name = string.Empty;

            var locale = DefinedLocales.FirstOrDefault(l => l.Language == language);
            if (locale != null)
            {
                name = locale.LocaleName;
            }

            return name;
        }

        /// <summary>
        /// Change the language displayed to the user in the receiver OSD in the language requested.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="saveSettings">If true, writes the language setting to a file that will persist through reboots.
        /// Otherwise, it changes the language for session usage only.</param>
        public static void ChangeLanguage(Language language, bool saveSettings = true)
        {
            // The stored language is read before writing, so the comparison below uses the
            // language stored until now.
            Language prevLang = GetCurrentLocale().Language;
            if (saveSettings)
            {
                WriteLanguageEnvironmentFile(language);
            }

            // When saving, this re-reads the file just written. When not saving, it applies the
            // stored or default language, which the next step then overrides.
            InitializeResources();

            if (!saveSettings)
            {
                // For a session-only change, the requested culture is applied only if its
                // translation exists. The file and the language reported to the receiver stay as
                // stored.
                LocaleDetails requested = SupportedLocales.FirstOrDefault(l => l.Language == language);
                if (requested != null)
                {
                    Resource.Culture = CultureInfo.GetCultureInfo(requested.LocaleName);
                }
            }
            
            // prevLang is the stored language, so a session-only switch to another language raises
            // the event and the audit line on every call, even when that language is already
            // shown.
            if (prevLang != language)
            {
                LanguageChanged?.Invoke(null, EventArgs.Empty);
                Log.InfoRaw($"[Audit] Language was changed from {prevLang} to {language}.");
            }
        }

        /// <summary>
        /// Applies the strings of the current language.
        /// </summary>
        public static void ApplyCurrentLanguage()
        {
            // Reapplies the stored language without saving. Because it equals the stored one, no
            // event or audit line follows.
            ChangeLanguage(GetCurrentLocale().Language, false);
        }

        /// <summary>
        /// Write setting to a file on filesystem.
        /// </summary>
        /// <param name="lang">The language.</param>
        private static void WriteLanguageEnvironmentFile(Language lang)
        {
            LocaleDetails languageLocale =
                SupportedLocales.FirstOrDefault(l => l.Language == lang);

            // An unsupported language is logged and the file is left untouched.
            if (languageLocale == null)
            {
                Log.Error($"Language selected '{lang}' has no translation file found!");
                return;
            }

            // For example, French gives "LANG=fr-FR".
            string content = "LANG=" + languageLocale.LocaleName;
            bool fileExists = File.Exists(CustomSettingsFilePath);
            bool hasLanguageKey = false;

            try
            {
                if (fileExists)
                {
                    var stringBuilder = new StringBuilder();

                    using (var stream = new StreamReader(CustomSettingsFilePath))
                    {
                        string line;
                        while ((line = stream.ReadLine()) != null)
                        {
                            // Every line keyed LANG is replaced. Other lines, including KBLAYOUT,
                            // are copied unchanged.
                            if (line.Split('=')[0].Trim() == EnvironmentLanguageTag)
                            {
                                hasLanguageKey = true;
                                line = content;
                            }

                            stringBuilder.AppendLine(line);
                        }

                        if (!hasLanguageKey)
                        {
                            stringBuilder.AppendLine(content);
                        }
                    }

                    File.Delete(CustomSettingsFilePath);
                    using (var writer = new StreamWriter(CustomSettingsFilePath))
                    {
                        writer.Write(stringBuilder.ToString());
                    }
                }
                else
                {
                    // A new file gets the single line with no trailing newline.
                    File.AppendAllText(CustomSettingsFilePath, content);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is System.Security.SecurityException ||
                                       ex is UnauthorizedAccessException)
            {
                Log.Error("Failed to write environment file '" +
                    CustomSettingsFilePath + "'.", ex);
            }
        }

        /// <summary>
        /// Initializes the <see cref="LanguageHelper"/> class.
        /// </summary>
        static LanguageHelper()
        {
            // Next create list of all supported languages by checking if
            // provided locale and culture name is supported.
            Assembly assembly = Assembly.GetExecutingAssembly();
            AppPath = Path.GetDirectoryName(assembly.Location);
            string appName = assembly.ManifestModule.Name;
            // For a module named "App.exe" this gives "App.resources.dll", which is checked below
            // under AppPath combined with each locale's TranslationFilePath.
            TranslationFilename = Path.ChangeExtension(appName, ".resources.dll");

            foreach (LocaleDetails details in DefinedLocales)
            {
                // US English is added without any file check. Every other locale needs its
                // resource assembly on disk to be offered.
                if (details.Language == Language.English_United_States || // Always supported.
                    File.Exists(Path.Combine(AppPath, details.TranslationFilePath, TranslationFilename)))
                {
                    SupportedLocales.Add(details);
                }
            }
        }
    }
}
