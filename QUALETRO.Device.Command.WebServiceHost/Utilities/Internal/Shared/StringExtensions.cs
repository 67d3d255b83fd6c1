/*
 * Inserts a space before every uppercase letter except the first character, so "MaxValue" becomes
 * "Max Value".
 */
namespace Utilities.Internal.Shared
{
    using System.Text.RegularExpressions;


    internal static class StringExtensions
    {
        public static string SplitOnCamelCase(this string input)
        {
            return Regex.Replace(input, "(?!^)([A-Z])", " $1");
        }
    }
}
