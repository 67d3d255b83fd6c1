using AppAndDevice;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Utilities.Device
{
  /// <summary>
  /// Transforms the VirtIO device content into a dictionary.
  /// </summary>
  internal static class UniversalUnixParser
  {
    /// <summary>
    /// For a given document, parse all the settings into the format KEY=VALUE.
    /// </summary>
    /// <param name="inputString">Contents to be parsed</param>
    /// <returns>Populated structure with the VirtIO content parsed</returns>
    public static Dictionary<string, object> ParseProcessContent(string inputString)
    {
      // Split the file and clear all whitespaces from the elements.
      var tempContent = Regex.Split(inputString, @"\s+");
      // The split collapses every run of whitespace, so "KEY = VALUE" written on separate lines or
      // with spaces becomes three tokens: key, "=", value. A bare "=" token is what marks a
      // setting.
      Dictionary<string, object> parsedContent = new Dictionary<string, object>(tempContent.Length);

      // Find the lines where a '=' appears
      var signLocations = FindSpecificElementLocations(tempContent, "=");

      // Same for all matching brackets. Used for finding nested content.
      var bracketLocations = FindSpecificElementLocations(tempContent, "]");


      // Iterate trough all '=' occurrences
      foreach (int signLocation in signLocations)
      {
        // The key is always the token before the "=" and the value the token after it. A repeated
        // key makes Add throw, which aborts the whole parse.
        if (!tempContent[signLocation + 1].Equals("["))
        {
          // We don't have nested content. We've found a KEY=VALUE setting
          parsedContent.Add(tempContent[signLocation - 1], tempContent[signLocation + 1]);
          continue;
        }

        // If the next line is just a ']', we have an empty array.
        // Example: ADDRESS=
        //          [
        //          ]
        if (tempContent[signLocation + 2].Equals("]"))
        {
          // An empty bracket pair stores a null value rather than an empty collection, so callers
          // must check for null.
          parsedContent.Add(tempContent[signLocation - 1], null);
          continue;
        }


        // First check for nested "=" along with the line after it. 
        // If the line after the '[' contains an "=", it means we have a nested KEY=VALUE structure
        // Our return value will be a dictionary of strings.
        if (tempContent[signLocation + 2].Contains("="))
        {
          // Get the upper and lower bounds of the contents
          List<int> nestedLocation = FindLinesBetweenBrackets(signLocation, bracketLocations);

          // Make sure we have a valid lower bound. If not, we have gibberish
          if (nestedLocation[1] != 0)
          {
            // Only the first token after "[" decides the shape. A list whose first item has no "."
            // or ":" matches neither branch and is silently dropped.
            var sections = NestedEqualityParser(tempContent, nestedLocation);
            parsedContent.Add(tempContent[signLocation - 1], sections);
          }
          else
          {
            Log.Error(string.Format("UniversalUnixParser could not find the matching bracket " +
                "for the setting located at {0} within the document to be parsed.", signLocation - 1));
          }
        }

        // Then check for nested "." (IPv4) or ":" IPv6 along with the line after it.
        // If the line after the '[' contains an "." or a ":", it means we have a nested list 
        // (of IPs in our case).
        // Our return value will be a list of strings.
        else if (tempContent[signLocation + 2].Contains(".") || tempContent[signLocation + 2].Contains(":"))
        {
          // Get the upper and lower bounds of the contents
          var nestedLocation = FindLinesBetweenBrackets(signLocation, bracketLocations);

          // Make sure we have a valid lower bound. If not, we have gibberish
          if (nestedLocation[1] != 0)
          {
            var sections = NestedListParser(tempContent, nestedLocation);

            // Remove empty spaces but keep the Access Type/Authentication Protocol
            var clearedStrings = new List<string>();
            foreach (string c in sections)
            {
              // Items holding ":" are dropped here. That removes IPv6 addresses from the result
              // even though the branch above was entered because of them.
              if (!c.Contains(":"))
                clearedStrings.Add(c);
            }

            parsedContent.Add(tempContent[signLocation - 1], clearedStrings);
          }
          else
          {
            Log.Error(string.Format("UniversalUnixParser could not find the matching bracket " +
                "for the setting located at {0} within the document to be parsed.", signLocation - 1));
          }          
        }

        // We found a faulty key/value pair
        // Example: content ends with invalid setting such as "SETTING="
        // Or the setting itself is wrong "SETTING=foo"
        else if (tempContent[signLocation + 1].Equals(string.Empty)
            || tempContent[signLocation - 1].Equals(string.Empty))
        {
          // Whitespace splitting yields an empty token only at the very start or end of the input.
          // So this mostly catches "SETTING=" as the last text in the document.
          Log.Error(string.Format("UniversalUnixParser detected a faulty input at line {0} within the document to be parsed.", signLocation));
        }
      }

      return parsedContent;
    }

    /// <summary>
    /// For a given document, search for 'key = value' pairs in the nested content.
    /// </summary>
    /// <param name="inputContent">Content to be parsed</param>
    /// <param name="nestedContentLines">Delimiters for the content</param>
    /// <returns>Populated structure with the parsed nested contents</returns>
    private static Dictionary<string, string> NestedEqualityParser(string[] inputContent,
        List<int> nestedContentLines)
    {
      Dictionary<string, string> nestedContentNameValue = new Dictionary<string, string>(inputContent.Length);

      // The end bound is the index of the closing "]", so the loop stops just before it. Each
      // token must contain "=", or IndexOf returns -1 and Substring throws.
      for (int i = nestedContentLines[0]; i < nestedContentLines[1]; ++i)
      {
        // Commas separating entries are stripped first, so "a=1," becomes name "a" and value "1".
        var tempString = inputContent[i].Replace(",", string.Empty);

        var separator = tempString.IndexOf("=");

        var name = tempString.Substring(0, separator);
        var value = tempString.Substring(separator + 1, tempString.Length - separator - 1);

        nestedContentNameValue.Add(name, value);
      }

      return nestedContentNameValue;
    }

    /// <summary>
    /// For a given document, search for the a value and remove whitespaces from those nested.
    /// </summary>
    /// <param name="inputContent">Content to be parsed</param>
    /// <param name="nestedContentLines">Delimiters for the content</param>
    /// <returns>A list containing the desired elements between the received delimiters</returns>
    private static List<string> NestedListParser(string[] inputContent, List<int> nestedContentLines)
    {
      List<string> nestedContentNameValue = new List<string>();

      for (int i = nestedContentLines[0]; i < nestedContentLines[1]; ++i)
      {
        nestedContentNameValue.Add(inputContent[i].Replace(",", string.Empty));
      }

      return nestedContentNameValue;
    }

    /// <summary>
    /// For a given List<string>, search for a certain element and save it's positions within an array.
    /// </summary>
    /// <param name="inputContent">Content to be parsed</param>
    private static List<int> FindSpecificElementLocations(string[] inputContent, string element)
    {
      // Matches are exact whole tokens, so "=" glued to text such as "KEY=VALUE" is not found.
      List<int> elementLocations = new List<int>();
      int pos = 0;

      foreach (string content in inputContent)
      {
        if (content.Equals(element))
        {
          elementLocations.Add(pos);
        }
        pos++;
      }

      return elementLocations;
    }

    /// <summary>
    /// Delimits the positions of a nested list found starting at
    /// a certain position within an array of positions.
    /// </summary>
    /// <param name="signLocation">Normal position of delimiter</param>
    /// <param name="bracketLocations">Array of positions</param>
    /// <returns>Two integers corresponding tof the low and high boundaries for the nested list</returns>
    private static List<int> FindLinesBetweenBrackets(int signLocation, List<int> bracketLocations)
    {
      List<int> boundaries = new List<int>();

      // We don't want the brackets so we start two lines after
      // the '=' symbol and end two lines before the closing bracket: [ \n " |-]
      int startPosition = signLocation + 2;
      // startPosition is the first token after "[", which is the first content item.
      boundaries.Add(startPosition);

      // Find the position of the matching closing bracket
      int endPosition = 0;
      foreach (int location in bracketLocations)
      {
        // The nearest "]" after the start is taken, so nested brackets inside the content are not
        // matched correctly.
        if (location > startPosition)
        {
          endPosition = location;
          break;
        }
      }

      // An end of 0 means no closing bracket was found, and the caller treats that as invalid.
      boundaries.Add(endPosition);
      return boundaries;
    }

    // Logger
    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
  }
}
