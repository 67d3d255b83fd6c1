using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// Static helper class to better deal with accessing AD and user accounts, this can be shared across projects by copying this file over,
    /// while overriding CurrentMachineDomain
    /// </summary>
    internal static class ADUtils
    {
        /// <summary>
        /// Test to see if the user's name given is a AD user's name or a local user name
        /// </summary>
        /// <param name="name">name of the user to check</param>
        /// <returns></returns>
        public static bool IsDomainUser(string name)
        {
            return name?.Split(new[] { '@' }, System.StringSplitOptions.RemoveEmptyEntries).Length == 2 ||
                   name?.Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries).Length == 2;
        }

        /// <summary>
        /// Extract the user name fragment from a name
        /// </summary>
        /// <param name="name">name or the user to extract user name from</param>
        /// <returns>the username extracted</returns>
        public static string UserNameFragment(string name)
        {
            if (name?.Contains("@") == true)
            {
                return name.Split(new[] { '@' }, System.StringSplitOptions.None)[0];
            }
            else if (name?.Contains("\\") == true)
            {
                return name.Split(new[] { '\\' }, System.StringSplitOptions.None)[1];
            }

            return string.Empty;
        }

        /// <summary>
        /// Extract the domain name fragment from a name
        /// </summary>
        /// <param name="name">name or the user to extract domain name from</param>
        /// <returns>the domain name extracted</returns>
        public static string DomainNameFragment(string name)
        {
            if (name?.Contains("@") == true)
            {
                return name.Split(new[] { '@' }, System.StringSplitOptions.None)[1];
            }
            else if (name?.Contains("\\") == true)
            {
                return name.Split(new[] { '\\' }, System.StringSplitOptions.None)[0];
            }

            return string.Empty;
        }

        /// <summary>
        /// Convert the name into the logonname domain\username type name
        /// </summary>
        /// <param name="name">the name of the user to convert</param>
        /// <returns>the converted name to be domainname\\username format</returns>
        public static string ToDownLevelLogonName(string name)
        {
            var domain = DomainNameFragment(name);
            if (domain?.Contains(".") == true)
            {
                var fragments = domain.Split(new[] { '.' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (fragments.Length > 1)
                {
                    domain = fragments[0];
                }
            }

            return string.IsNullOrEmpty(domain) ? domain : domain + "\\" + UserNameFragment(name);
        }

        /// <summary>
        /// Convert the name into distinguished name used by LDAP DC=domain,DC=com for example
        /// </summary>
        /// <param name="name">the name of the user to convert</param>
        /// <returns>the converted name to be DSAD style</returns>
        public static string ToDistinguishedName(string name)
        {
            // "corp.example.com" becomes "DC=CORP,DC=EXAMPLE,DC=COM"; the whole result is
            // upper-cased.
            var domain = new List<string>(name.Split(new[] { '.' }, System.StringSplitOptions.None));
            domain = domain.Select(x => "DC=" + x).ToList();
            return string.Join(",", domain).ToUpperInvariant();
        }

        /// <summary>
        /// Convert the name into FQDN style domain.com for example
        /// </summary>
        /// <param name="name">the name of the user to convert</param>
        /// <returns>the converted name to be FQDN style DSAD</returns>
        public static string ToFQDNName(string name)
        {
            // The match is case-insensitive, and everything before the first "DC=" is dropped:
            // "CN=x,DC=Corp,DC=Com" gives "corp.com".
            if (name?.ToUpperInvariant().Contains("DC=") == true)
            {
                var domain = new List<string>(name.Substring(name.ToUpperInvariant().IndexOf("DC=")).Split(',', System.StringSplitOptions.None));
                // Drops the three characters of "DC=" from each part.
                domain = domain.Select(x => x.Substring(3)).ToList();
                return string.Join(".", domain).ToLowerInvariant();
            }

            return string.Empty;
        }

        /// <summary>
        /// Converts the plain-language searchFilter to one that can be consumed by
        /// LDAP queries.
        /// </summary>
        /// <param name="searchFilter">Plain-language string primarily used for queries against PDC's</param>
        /// <returns>Formatted string that can be used as a filter in LDAPQueries</returns>
        /// <remarks>http://tools.ietf.org/search/rfc4515</remarks>
        public static string EscapeLdapSearchFilter(string searchFilter)
        {
            var fixedSearch = new StringBuilder();
            // Each character is escaped on its own, so the backslashes added here are never
            // escaped a second time.
            foreach (var c in searchFilter.ToCharArray())
            {
                switch (c)
                {
                    case '\\':
                        fixedSearch.Append("\\5c");
                        break;
                    case '*':
                        fixedSearch.Append("\\2a");
                        break;
                    case '(':
                        fixedSearch.Append("\\28");
                        break;
                    case ')':
                        fixedSearch.Append("\\29");
                        break;
                    case '\0':
                        fixedSearch.Append("\\00");
                        break;
                    case '/':
                        fixedSearch.Append("\\2f");
                        break;
                    default:
                        fixedSearch.Append(c);
                        break;
                }
            }

            return fixedSearch.ToString();
        }
    }
}
