// Stand-in for Novell.Directory.Ldap (not served by NuGet): a plain LDAP directory that holds no
// user, so every bind is refused with result code 49 (invalid credentials), as a directory server
// answers for an unknown user, and every search finds nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;

namespace Novell.Directory.Ldap
{
    public class LdapException : Exception
    {
        public const int InvalidCredentials = 49;
        public const int ConnectError = 91;

        public LdapException(string message, int resultCode) : base(message)
        {
            ResultCode = resultCode;
        }

        public int ResultCode { get; }
    }

    public class LdapConnectionOptions
    {
        public bool Ssl { get; private set; }

        public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; private set; }

        public LdapConnectionOptions UseSsl()
        {
            Ssl = true;
            return this;
        }

        public LdapConnectionOptions ConfigureRemoteCertificateValidationCallback(RemoteCertificateValidationCallback callback)
        {
            RemoteCertificateValidationCallback = callback;
            return this;
        }
    }

    public class LdapSearchConstraints
    {
        public int BatchSize { get; set; } = 1;

        public bool ReferralFollowing { get; set; }

        public int TimeLimit { get; set; }
    }

    public class LdapAttribute
    {
        public LdapAttribute(string name, params string[] values)
        {
            Name = name;
            StringValueArray = values;
        }

        public string Name { get; }

        public string[] StringValueArray { get; }
    }

    public class LdapEntry
    {
        private readonly Dictionary<string, LdapAttribute> attributes;

        public LdapEntry(string dn, params LdapAttribute[] attributes)
        {
            Dn = dn;
            this.attributes = attributes.ToDictionary(a => a.Name, StringComparer.OrdinalIgnoreCase);
        }

        public string Dn { get; }

        /// <summary>
        /// Throws KeyNotFoundException when the entry has no such attribute.
        /// </summary>
        public LdapAttribute GetAttribute(string attrName) => attributes[attrName];
    }

    public interface ILdapSearchResults
    {
        bool HasMore();

        LdapEntry Next();
    }

    public class LdapConnection : IDisposable
    {
        public const int ScopeSub = 2;

        public LdapConnection(LdapConnectionOptions options)
        {
            Options = options;
        }

        public LdapConnectionOptions Options { get; }

        public LdapSearchConstraints Constraints { get; set; } = new LdapSearchConstraints();

        public bool Connected { get; private set; }

        public bool Bound { get; private set; }

        /// <summary>
        /// This stub opens no connection, so any non-blank host and any port succeed; the library
        /// connects to the server and throws when it cannot.
        /// </summary>
        public void Connect(string host, int port)
        {
            if (string.IsNullOrWhiteSpace(host))
                throw new LdapException("No host given.", LdapException.ConnectError);
            Connected = true;
        }

        public void Bind(string dn, string password)
        {
            if (!Connected)
                throw new LdapException("Not connected.", LdapException.ConnectError);

            // The directory knows no user.
            Bound = false;
            // Every bind fails here with code 49, whatever the credentials; the library sends them
            // to the server, which may accept them.
            throw new LdapException("Invalid Credentials", LdapException.InvalidCredentials);
        }

        public ILdapSearchResults Search(string @base, int scope, string filter, string[] attrs, bool typesOnly, LdapSearchConstraints constraints)
        {
            // Returns no entries and ignores every argument, unlike the library, which runs the
            // search on the server.
            return new SearchResults();
        }

        public void Disconnect()
        {
            Bound = false;
            Connected = false;
        }

        public void Dispose() => Disconnect();

        private class SearchResults : ILdapSearchResults
        {
            public bool HasMore() => false;

            public LdapEntry Next() => throw new LdapException("No more entries.", 0);
        }
    }
}
