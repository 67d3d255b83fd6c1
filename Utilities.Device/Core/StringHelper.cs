namespace Utilities.Device.Core
{
  public static class StringHelper
  {
    /// <summary>
    /// Returns a anonymized string.
    /// To be human readable, it prints a string that has the same hash value in its hexadecimal format.
    /// </summary>
    /// <returns>Anonymized string</returns>
    public static string Anonymize(string input)
    {
      // String hash codes in .NET Core can differ between runs, so the same name may anonymize
      // differently across restarts.
      return input?.GetHashCode().ToString("X") ?? "NULL";
    }

    /// <summary>
    /// Format a string with one username in it.
    /// The username is always the second element of the tuple.
    /// </summary>
    /// <returns>
    /// A tuple with the original string as the first element
    /// and the anonymized string as the second element.
    /// </returns>
    public static (string, string) FormatTextWithUsername(string firstPart, string username, string secondPart)
    {
      string formatted = firstPart + username + secondPart;
      // Item1 holds the raw user name, so log only Item2 where names must stay hidden.
      return (formatted, firstPart + Anonymize(username) + secondPart);
    }

    /// <summary>
    /// Format a string with two username in it.
    /// The usernames are always the second (first username) and fourth (second username) element of the tuple.
    /// </summary>
    /// <returns>
    /// A tuple with the original string as the first element
    /// and the anonymized string as the second element.
    /// </returns>
    public static (string, string) FormatTextWithUsername(string firstPart, string username, string secondPart, string secondUsername, string thirdPart)
    {
      string formatted = firstPart + username + secondPart + secondUsername + thirdPart;
      return (formatted, firstPart + Anonymize(username) + secondPart + Anonymize(secondUsername) + thirdPart);
    }
  }
}
