using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Utilities.Internal.Shared
{
    internal static class ADUtils
    {
        /// <summary>
        /// Determines whether the specified name is a domain user name.
        /// </summary>
        /// <param name="name">The string to validate if it is a domain user name.</param>
        public static bool IsDomainUser(string name) => name?.Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries).Length == 2 ||
            name?.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Length == 2;

        /// <summary>
        /// Gets the UserName used to login the specified name (without domain name).
        /// </summary>
        /// <param name="name">The name to get the username from.</param>
        public static string UserNameFragment(string name) => name?.Contains("@") == true ? name.Split('@')[0] :
             name?.Contains("\\") == true ? name.Split('\\')[1] : string.Empty;

        /// <summary>
        /// Gets the Domain Name used by the specified name (without username).
        /// </summary>
        /// <param name="name">The name to get the domain name from.</param>
        public static string DomainNameFragment(string name) => name?.Contains("@") == true ? name.Split('@')[1] :
            name?.Contains("\\") == true ? name.Split('\\')[0] : string.Empty;

        /// <summary>
        /// Converts to FQDN name to NetBios domain name.
        /// </summary>
        /// <param name="name">The name to get the netbios domain name from.</param>
        public static string ToDownLevelLogonName(string name)
        {
            var domain = DomainNameFragment(name);

            if (domain?.Contains(".") == true)
            {
                var parts = domain.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length > 1)
                {
                    domain = parts[0];
                }
            }

            return string.IsNullOrEmpty(domain) ? domain : domain + @"\" + UserNameFragment(name);
        }

        [SuppressMessage("Style", "IDE0029:Use coalesce expression", Justification = "Null in SonarQube results in this.")]
        public static string ToDistinguishedName(string name)
        {
            // "corp.example.com" becomes "DC=CORP,DC=EXAMPLE,DC=COM". A null name throws.
            var parts = name.Split('.').ToList();

            parts = parts.Select(x => "DC=" + x).ToList();

            return string.Join(",", parts).ToUpperInvariant();
        }

        [SuppressMessage("Style", "IDE0029:Use coalesce expression", Justification = "Null in SonarQube results in this.")]
        public static string ToFQDNName(string name)
        {
            if (name?.ToUpperInvariant().Contains("DC=") == true)
            {
                // Takes everything from the first "DC=" onward and removes the 3-character prefix
                // from each part. "CN=x,DC=Corp,DC=Com" becomes "corp.com". A component that is
                // not a DC after that point still loses 3 characters.
                var parts = name.Substring(name.ToUpperInvariant().IndexOf($"DC=")).Split(',').ToList();

                parts = parts.Select(x => x.Substring(3)).ToList();

                return string.Join(".", parts).ToLowerInvariant();
            }

            return string.Empty;
        }

        /// <summary>
        /// Escapes values so that they can be used either as a substring (where field=*value*) or as a suffix (where field=*value).
        /// With <param name="searchFilter"></param> as the value.
        /// </summary>
        public static string EscapeLdapSearchFilter(string searchFilter)
        {
            var escapedSearchFilter = new System.Text.StringBuilder();

            // Each special character becomes a backslash followed by two hex digits, so "a*b"
            // becomes "a\2ab". A null input throws.
            foreach (var ch in searchFilter.ToCharArray())
            {
                switch (ch)
                {
                    case '\\':
                        escapedSearchFilter.Append(@"\5c");
                        break;
                    case '*':
                        escapedSearchFilter.Append(@"\2a");
                        break;
                    case '(':
                        escapedSearchFilter.Append(@"\28");
                        break;
                    case ')':
                        escapedSearchFilter.Append(@"\29");
                        break;
                    case '\0':
                        escapedSearchFilter.Append(@"\00");
                        break;
                    case '/':
                        escapedSearchFilter.Append(@"\2f");
                        break;
                    default:
                        escapedSearchFilter.Append(ch);
                        break;
                }
            }

            return escapedSearchFilter.ToString();
        }
    }
}
