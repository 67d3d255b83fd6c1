/*
 * Builds SSDP M-SEARCH requests and reads the LOCATION and USN lines out of replies to form
 * UnitDiscoveryEntry values.
 */
using System;
using System.Linq;
using System.Text;

namespace KVMClient.Internal
{
    internal static class SsdpUtils
    {
        public const string SsdpPort = "1900";
        public const string UnicastSsdpPort = "11900";

        // Built using instructions found in "UPnP Device Architecture 1.1" Section 1.2.2 M-SEARCH.
        public static byte[] CreateSsdpRequest(string host, string urn, bool includeDelay)
        {
            const string CRLF = "\r\n";
            // HOST always names port SsdpPort, 1900, whatever host is given.
            var request = $"M-SEARCH * HTTP/1.1{CRLF}" +
                          $"HOST: {host}:{SsdpPort}{CRLF}" +
                          $"MAN: \"ssdp:discover\"{CRLF}" +
                          $"ST: {urn}{CRLF}";

            if (includeDelay)
            {
                // Under the UPnP rules, MX lets responders spread their replies over up to one
                // second.
                request += $"MX: 1{CRLF}";
            }

            // Required blank CRLF at the end of HTTP request.
            request += CRLF;
            return Encoding.UTF8.GetBytes(request);
        }

        // Message received in response to SSDP request. Should look like:
        //   HTTP/1.1 200 OK
        //   ST: urn:schemas-matrox-com:device:Extio3Base:<major>
        //   EXT:
        //   USN: uuid:<uuid>::urn:schemas-matrox-com:device:Extio3Base:<major>
        //   LOCATION: http://<ip-address>:<port>/v2/..
        public static UnitDiscoveryEntry ParseSsdpResponse(string urn, byte[] response)
        {
            // Splitting on both CR and LF yields empty entries between lines, which match no
            // prefix. Prefixes are compared lower-cased, so header case does not matter, but
            // exactly one space must follow "USN:".
            var responseStr = Encoding.UTF8.GetString(response, 0, response.Length);
            const string locationPrefix = "location:";
            const string uuidPrefix = "usn: uuid:";

            // A missing LOCATION line leaves uri null, and a malformed value makes the Uri
            // constructor throw.
            var uri = responseStr.Split('\r', '\n')
                .Where(line => line.ToLowerInvariant().StartsWith(locationPrefix))
                .Select(line => new Uri(line.Substring(locationPrefix.Length).Trim()))
                .FirstOrDefault();

            // Takes the text between "usn: uuid:" and the first "::", e.g. "USN:
            // uuid:abc-1::urn:x" gives "abc-1". Without "::" the length is negative and Substring
            // throws.
            var uuid = responseStr.Split('\r', '\n')
                .Where(line => line.ToLowerInvariant().StartsWith(uuidPrefix))
                .Select(line => line.Substring(uuidPrefix.Length, line.IndexOf("::", uuidPrefix.Length) - uuidPrefix.Length).Trim())
                .FirstOrDefault();

            return new UnitDiscoveryEntry(urn, uuid, uri);
        }
    }
}
