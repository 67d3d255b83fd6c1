using System.Text.RegularExpressions;

namespace Utilities.Internal.Shared
{
   internal static class StringExtensions
   {
      /// <summary>
      /// Convert CamelCase string to separate words
      /// </summary>
      /// <param name="input">String to convert</param>
      /// <returns>New string object with spaces between words</returns>
      public static string SplitOnCamelCase(this string input)
      {
         // Inserts a space before every capital except the first character, so "IPAddress" becomes
         // "I P Address".
         return Regex.Replace(input, "(?!^)([A-Z])", " $1");
      }
   }
}
