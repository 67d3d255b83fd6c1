/*
 * Inserts spaces before capital letters to split camel-case text into words.
 */
using System;
using System.Text.RegularExpressions;

namespace Utilities.Internal.Shared {
	internal static class StringExtensions {
		/// <summary>
		/// https://stackoverflow.com/questions/1738623/addcommaspropercase-from-underscoreproject
		/// </summary>
		public static string SplitOnCamelCase (this string input) {
			// The lookahead skips the first character, so "RemoteLogin" becomes "Remote Login".
			return Regex.Replace (input, "(?!^)([A-Z])", " $1");
		}
	}
}
