using Solnerel.Types;
using System;
using System.Globalization;
using System.IO;

namespace Solnerel.Device
{
  public static class BandwidthTest
  {
    /// <summary>
    /// Uses the first line that contains both "Bandwidth" and "RTT" and parses out at least 5
    /// fields. Example: "Bandwidth 940.5 Mbps RTT 0.002" gives 940.5 and a 2 ms RTT. Fields split
    /// on single spaces, so doubled spaces shift the indexes. Numbers parse with the invariant
    /// culture.
    /// </summary>
    public static bool TryParse(string toParse, out NetworkProfilerResults networkProfilerResults)
    {
      networkProfilerResults = (NetworkProfilerResults) null;
      using (StringReader stringReader = new StringReader(toParse))
      {
        string str;
        while ((str = stringReader.ReadLine()) != null)
        {
          if (str.Contains("Bandwidth") && str.Contains("RTT"))
          {
            string[] strArray = str.Split(' ');
            double result1;
            double result2;
            if (strArray.Length >= 5 && double.TryParse(strArray[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result1) && double.TryParse(strArray[4], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result2))
            {
              networkProfilerResults = new NetworkProfilerResults()
              {
                Bandwidth = result1,
                RTT = TimeSpan.FromSeconds(result2)
              };
              return true;
            }
          }
        }
        // Also returns false for empty input; the result stays null.
        return false;
      }
    }
  }
}
