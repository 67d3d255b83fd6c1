using System;
using System.IO;
using System.Collections.Generic;

namespace Solnerel.Device
{
	public static class SimpleSettings
	{
        /// <summary>
        /// Lines are held as a set, so identical lines collapse into one.
        /// </summary>
        public static HashSet<string> SettingsContent { get; private set; } = new HashSet<string>();
        public static Dictionary<string, string> SettingsEntries { get; private set; } = new Dictionary<string, string>(20);

        public static uint XmslLogLevel { get; private set; } = 2;
        public static bool IsXmslLogSentToFile { get; private set; } = true;

		/// <summary>
		/// Runs once on first use; without the file every property keeps its default.
		/// </summary>
		static SimpleSettings()
        {
			#region Simple settings

			var filePath = "/rw/config/rx.simplesettings";
			if (File.Exists(filePath))
			{
				// read content of file
				SettingsContent = new HashSet<string>(File.ReadAllLines(filePath));

				//  parse settings (contain "=")
				ParseContent();

				XmslLogLevel = GetValueForEntry("XmslLogLevel", XmslLogLevel);
				IsXmslLogSentToFile = GetValueForEntry("IsXmslLogSentToFile", IsXmslLogSentToFile);
			}

			#endregion
		}

		/// <summary>
		/// Parser of file content, 1 line = 1 entry
		/// </summary>
		private static void ParseContent()
		{
			foreach (var line in SettingsContent)
			{
				// parse "key = value" case
				var ind = line.IndexOf('=');
				if (ind != -1)
				{
					var key   = line.Substring(0, ind).Trim();
					var value = line.Substring(ind + 1).Trim();

					// A repeated key such as "a=1" and "a=2" keeps a single value, the one seen last.
					SettingsEntries[key] = value;
				}
				// single name setting
				else
				{
					var key = line.Trim();
					if (key.Length > 0)
					{
						// A bare name is stored with an empty value, which the typed getters fail
						// to parse and so replace with their default.
						SettingsEntries[key] = string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Gets the value of a setting entry
		/// </summary>
		/// <param name="key">name of setting</param>
		/// <param name="defaultValue">Value to return is none found</param>
		/// <returns>value of entry, if not found, the default.</returns>
		private static string GetValueForEntry(string key, string defaultValue)
		{
			string value;
			if (!SettingsEntries.TryGetValue(key, out value))
			{
					value = defaultValue;
			}
			return value;
		}

		/// <summary>
		/// Gets the value of a setting entry as a bool
		/// </summary>
		/// <param name="key">name of setting</param>
		/// <param name="defaultValue">Value to return is none found or invalid</param>
		/// <returns>value of entry, if not found or invalid, the default.</returns>
		private static bool GetValueForEntry(string key, bool defaultValue)
		{
			bool value;
			// bool.TryParse ignores case, so "true" and "TRUE" both parse.
			if (!bool.TryParse(GetValueForEntry(key, defaultValue.ToString()), out value))
			{
					value = defaultValue;
			}
			return value;
		}

		/// <summary>
		/// Gets the value of a setting entry as an int32
		/// </summary>
		/// <param name="key">name of setting</param>
		/// <param name="defaultValue">Value to return is none found or invalid</param>
		/// <returns>value of entry, if not found or invalid, the default.</returns>
		private static int GetValueForEntry(string key, int defaultValue)
		{
			int value;
			if (!int.TryParse(GetValueForEntry(key, defaultValue.ToString()), out value))
			{
					value = defaultValue;
			}
			return value;
		}

		/// <summary>
		/// Gets the value of a setting entry as an uint32
		/// </summary>
		/// <param name="key">name of setting</param>
		/// <param name="defaultValue">Value to return is none found or invalid</param>
		/// <returns>value of entry, if not found or invalid, the default.</returns>
		private static uint GetValueForEntry(string key, uint defaultValue)
		{
			uint value;
			if (!uint.TryParse(GetValueForEntry(key, defaultValue.ToString()), out value))
			{
					value = defaultValue;
			}
			return value;
		}

		/// <summary>
		/// Gets the value of a setting entry as a doble
		/// </summary>
		/// <param name="key">name of setting</param>
		/// <param name="defaultValue">Value to return is none found or invalid</param>
		/// <returns>value of entry, if not found or invalid, the default.</returns>
		private static double GetValueForEntry(string key, double defaultValue)
		{
			double value;
			// Parsed with the current culture, so the decimal separator depends on the locale.
			if (!double.TryParse(GetValueForEntry(key, defaultValue.ToString()), out value))
			{
					value = defaultValue;
			}
			return value;
		}

	}
}
