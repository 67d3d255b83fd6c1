/*
 * Inserts a space before every uppercase letter except a leading one: "LineInGain" becomes "Line
 * In Gain".
 */
using System;
using System.Text.RegularExpressions;

namespace Utilities.Internal.Shared
{
    internal static class StringExtensions
    {
        public static string SplitOnCamelCase(this string input)
        {
            return Regex.Replace(input, "(?!^)([A-Z])", " $1");
        }
    }
}
