/*
 * Inserts a space before each uppercase letter except a leading one: "HttpRequestId" becomes "Http
 * Request Id".
 */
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
