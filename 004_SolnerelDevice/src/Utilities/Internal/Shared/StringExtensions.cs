/*
 * Puts a space before each capital letter except the first character: "IPAddress" gives "I P
 * Address".
 */
using System.Text.RegularExpressions;

namespace Utilities.Internal.Shared
{
  internal static class StringExtensions
  {
    public static string SplitOnCamelCase(this string input) => Regex.Replace(input, "(?!^)([A-Z])", " $1");
  }
}
