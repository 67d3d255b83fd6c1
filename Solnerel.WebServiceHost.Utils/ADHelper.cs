/*
 * Authenticates Active Directory users by binding to their domain over LDAP with SSL using their
 * own credentials. It then derives roles and permissions by matching the user and the user's
 * groups against an IRolesAndPermissionsVerifier. Authenticate resolves the domain part of the
 * user name through DNS and opens and binds the connection via InitializeLdapConnection and
 * Connect. Only after a successful bind does it run one of two lookups, and it disconnects
 * afterwards. The static constructor fixes the lookup once per process: the legacy one walks group
 * membership breadth-first through repeated memberOf searches, the default one reads direct groups
 * in one search. Group distinguished names become "CN@domain" strings through the regex helpers.
 */
using AppAndDevice;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Novell.Directory.Ldap;
using Utilities.Internal.Shared;
using LdapException = Novell.Directory.Ldap.LdapException;

namespace Solnerel.WebServiceHost.Utils
{
    /// <summary>
    /// A static class used revolving around ActiveDirectory authentification.
    /// </summary>
    public static class ADHelper
    {
        /// <summary>
        /// Written based on the assumption that only one domain was needed.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="verifier"></param>
        /// <returns></returns>
        public static AuthenticationResponse Authenticate(string userName, string password, IRolesAndPermissionsVerifier verifier)
        {
            // These defaults are returned on every failure path: not authenticated, empty role and
            // permission lists and an empty exact user name.
            var isAuthenticated = false;
            var roles = new List<string>();
            var permissions = new List<string>();
            var exactUserName = string.Empty;

            //Only AD Users can be authenticated
            if (ADUtils.IsDomainUser(userName))
            {
                // If DNS resolution throws, this variable still holds the unresolved fragment,
                // which is what the catch below logs.
                string domainAddress = ADUtils.DomainNameFragment(userName);

                // Dns.GetHostEntry throws SocketException when the name cannot be resolved and
                // ArgumentException for an invalid name; both are caught below, while exceptions
                // of other types reach the caller.
                try
                {
                    //Thanks to the below line, it is possible to enter only the domain name and not the FQDN (example : "myDomain" rather than "myDomain.corp.example")
                    domainAddress = Dns.GetHostEntry(domainAddress)?.HostName;

                    // The resolved host name becomes the server address that Connect opens on the
                    // LDAPS port.
                    if (!string.IsNullOrEmpty(domainAddress))
                    {
                        LdapConnection ldapConnection;
                        var connectionIsSecured = true;
                        // True means Bind succeeded with the user's own password, the only
                        // identity check here; the connection stays open for the role searches
                        // below.
                        if (InitializeLdapConnection(userName, password, domainAddress, out ldapConnection))
                        {
                            if (!connectionIsSecured)
                            {
                                Log.Warn($"Unable to use SSL for AD authentification with {domainAddress}. Authentification was done without it.");
                            }

                            //To be able to access the ROLES, a SUCCESSFUL credentials verification is REQUIRED
                            isAuthenticated = true;

                            // Read once by the static constructor from a marker file, so every
                            // call in the process takes the same branch.
                            if (UseLegacyValidation)
                            {
                                ValueTuple<List<string>, List<string>, string> result = GetUserRolesAndPermissions(ldapConnection, userName, verifier);
                                roles = result.Item1;
                                permissions = result.Item2;
                                exactUserName = result.Item3;
                            }
                            else
                            {
                                ValueTuple<List<string>, List<string>, string> result = GetUserRolesAndPermissionsWithoutNestedGroups(ldapConnection, userName, verifier);
                                roles = result.Item1;
                                permissions = result.Item2;
                                exactUserName = result.Item3;
                            }
                            // The connection is disconnected after the lookup and is not reused
                            // between calls.
                            CleanupLdapConnection(ldapConnection);
                        }
                        else
                        {
                            Log.Error($"Unable to connect to {domainAddress} with the passed-in credentials.");   //An unsolicitated Error message because LdapException itself was correctly handled by InitializeLdapConnection
                        }
                    }
                    else
                    {
                        Log.Error($"Unable to find a domain controller for the domain {domainAddress}");
                    }
                }
                catch (Exception ex) when
                (
                    ex is SocketException ||
                    ex is ArgumentException
                )
                {
                    Log.Error($"Unable to resolve host {domainAddress}");
                }
            }

            // IsAuthenticated reflects only the bind, so a user whose name and groups match
            // nothing in the verifier is still authenticated, but with empty lists.
            return new AuthenticationResponse(isAuthenticated, roles, permissions, exactUserName);
        }

        /// <summary>
        /// Wraps Connect so that any exception becomes a log entry and a false result; on false the
        /// out connection must not be used.
        /// </summary>
        private static bool InitializeLdapConnection(string userName, string password, string domainAddress, out LdapConnection ldapConnection)
        {
            //encrypt the ldapConnection for security purpose and look for the credentials verification 
            //check out the official example : https://github.com/dsbenghe/Novell.Directory.Ldap.NETStandard/blob/master/examples/Connection/Secure.cs
            //uri example : ldap://corp.example:636
         
            ldapConnection = null;

            // With no host name, Connect is never attempted and the out connection stays null.
            if (string.IsNullOrWhiteSpace(domainAddress))
            {
                ldapConnection = null;
                return false;
            }

            var success = false;
            try
            {
                success = Connect(out ldapConnection, domainAddress, userName, password);
            }
            catch (Exception ex)
            {
                if (ex is LdapException ldapResultEx)
                {
                    // Result code 49 comes back from Bind on a wrong user name or password and is
                    // logged as a warning together with the exception.
                    if (ldapResultEx.ResultCode == InvalidCredentials) //LDAP_INVALID_CREDENTIALS
                    {
                        Log.Warn($"Wrong crednetials for user={userName}.", ex);
                    }
                    else if (ldapResultEx.ResultCode == SSLHandshakeFailed //LDAP_CONNECT_ERROR 
                          || ldapResultEx.ResultCode == CertificateAuthorityNotTrusted             // root certificate auth. not trusted
                          || ldapResultEx.ResultCode == LdapServerUnavailable)                     // server unavailable
                    {
                        // Handshake, untrusted-root and unreachable-server failures are logged by
                        // result code only, without the exception.
                        Log.Warn($"LDAP Error Code={ldapResultEx.ResultCode} Failure binding the LDAP connection for user={userName}.");
                    }
                    else
                    {
                        Log.Warn($"LDAP Error Code={ldapResultEx.ResultCode} for user={userName}.", ex);
                    }
                }
                else if (ex is AuthenticationException ae)
                {
                    Log.Warn($"LDAP Error Code={ae.HResult} for user={userName}.", ex);
                    /* important HResult:
                     *  -2146233087 (CERT_E_UNTRUSTEDROOT) : The root certificate is not trusted
                     */
                }
                else 
                {
                    Log.Error(ex.ToString());
                    // Means something went very very wrong...                
                }

                // success is still false whenever Connect threw, so this always runs here: if Bind
                // threw, Connect had already assigned the out connection and it is disconnected;
                // if the connect step threw, it is null and cleanup does nothing.
                if (!success)
                {
                    CleanupLdapConnection(ldapConnection);
                }
            }

            return success;
        }

        /// <summary>
        /// Null-tolerant, so callers may pass a connection that was never assigned.
        /// </summary>
        private static void CleanupLdapConnection(LdapConnection ldapConnection)
        {
            ldapConnection?.Disconnect();
        }

        private static bool SSLHandler(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // accepts the presented certificate only if the platform's chain and host name validation succeeded.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                // Returning false fails the TLS handshake inside Connect, which then throws before
                // Bind, so no credentials are sent to a server whose certificate did not validate.
                Log.Warn($"LDAP server certificate rejected: {sslPolicyErrors}");
                return false;
            }

            return true;
        }

        private static ValueTuple<List<string>, List<string>, string> GetUserRolesAndPermissions(LdapConnection ldapConnection, string userName, IRolesAndPermissionsVerifier verifier)
        {
            IEnumerable<string> roles = new List<string>();
            IEnumerable<string> permissions = new List<string>();
            string exactUserName = String.Empty;

            var processingQueue = new Queue<string>();
            var processedNames = new HashSet<string>();

            processingQueue.Enqueue(userName);

            while (processingQueue.Count > 0)
            {
                var currentUserName = processingQueue.Dequeue();

                //we don't want to loop on the same user infinitely so we protect ourselve from loops and double scans
                if (!processedNames.Add(currentUserName))
                    continue;

                //try and see if the user is in the whitelist
                (var rRoles, var rPermissions) = verifier?.GetUserRepoADRolesAndPermission(currentUserName) ?? 
                                        (new List<string>(), new List<string>());
                roles = rRoles;
                permissions = rPermissions;

                // A null verifier counts as still needing verification, so the whole group graph
                // is walked and empty lists come back.
                var needToVerifyAD = verifier?.IsVerificationStillNeeded(roles) ?? true;
                if (needToVerifyAD)
                {
                    //else, we will check the user's ad groups
                    var ADEnumerator = GetMemberOf(ldapConnection, ADUtils.DomainNameFragment(currentUserName), ADUtils.UserNameFragment(currentUserName));
                    // GetMemberOf is lazy, so its LDAP search runs here while the connection is
                    // open; each group found is queued to have its own memberOf read in turn,
                    // which is how nested groups are reached.
                    foreach (var item in ADEnumerator)
                    {
                        processingQueue.Enqueue(item);
                    }
                }
                else
                {
                    // Resolved from the original userName, not from the group that satisfied the
                    // verifier.
                    exactUserName = GetExactUserName(ldapConnection, ADUtils.DomainNameFragment(userName), ADUtils.UserNameFragment(userName));
                    break;
                }
            }


            // ToList copies the verifier's sequences into new lists.
            return new ValueTuple<List<string>, List<string>, string>(roles.ToList(), permissions.ToList(), exactUserName);
        }

        /// <summary>
        /// Uses one search for the user's DN and direct groups; nested membership is not followed.
        /// The user name is offered to the verifier first and then each direct group, stopping at
        /// the first that satisfies it. HashSet enumeration order is unspecified, so when several
        /// groups qualify, which one wins is not fixed. As in the legacy path, later lookups
        /// replace earlier roles rather than merging.
        /// </summary>
        private static ValueTuple<List<string>, List<string>, string> GetUserRolesAndPermissionsWithoutNestedGroups(LdapConnection ldapConnection, string userName, IRolesAndPermissionsVerifier verifier)
        {
            IEnumerable<string> roles = new List<string>();
            IEnumerable<string> permissions = new List<string>();

            (var wellFormedUserName, var usernames) = GetUserDnAndGroups(ldapConnection, ADUtils.DomainNameFragment(userName), ADUtils.UserNameFragment(userName));
            // When no entry matched, the DN is empty, the regex fails and exactUserName is null.
            var exactUserName = GetExactName(wellFormedUserName);

            //try and see if the user is in the whitelist
            (var rRoles, var rPermissions) = verifier?.GetUserRepoADRolesAndPermission(userName) ??
                                            (new List<string>(), new List<string>());
            roles = rRoles;
            permissions = rPermissions;

            var needToVerifyAD = verifier?.IsVerificationStillNeeded(roles) ?? true;
            if (needToVerifyAD)
            {
                foreach (var username in usernames)
                {
                    //try and see if the user is in the whitelist
                    (rRoles, rPermissions) = verifier?.GetUserRepoADRolesAndPermission(username) ??
                                                    (new List<string>(), new List<string>());
                    roles = rRoles;
                    permissions = rPermissions;

                    // Without a verifier every lookup yields empty lists, so one iteration is
                    // enough.
                    if (verifier == null) break;
                    if (!verifier.IsVerificationStillNeeded(roles)) break;
                }
            }

            return (roles.ToList(), permissions.ToList(), exactUserName);
        }
        /// <summary>
        /// Returns the DN of the first user object whose sAMAccountName matches, or null when none
        /// does or no connection is given; an entry whose Next() throws LdapException is skipped.
        /// The name is escaped before it goes into the filter, so filter metacharacters match
        /// literally.
        /// </summary>
        private static string GetUserDn(LdapConnection ldapConnection, string domainName, string userName)
        {
            var ldapSearchResults =
                ldapConnection?.Search(
                                       ADUtils.ToDistinguishedName(domainName),
                                       LdapConnection.ScopeSub,
                                       $"(&(objectClass=user)(sAMAccountName={ADUtils.EscapeLdapSearchFilter(userName)}))",
                                       new[] { "cn" },
                                       false,
                                       new LdapSearchConstraints() { BatchSize = 0, ReferralFollowing = true, TimeLimit = 10000 });

            while (ldapSearchResults?.HasMore() ?? false)
            {
                LdapEntry nextEntry = null;
                try
                {
                    nextEntry = ldapSearchResults.Next();
                }
                catch (LdapException) { continue; }

                return nextEntry?.Dn;
            }

            return null;
        }
        private static IEnumerable<string> GetMemberOf2(LdapConnection ldapConnection, string domainName, string userName)
        {
            var result = new List<string>();
            var ldapSearchResults =
                ldapConnection?.Search(
                    ADUtils.ToDistinguishedName(domainName),
                    LdapConnection.ScopeSub,
                    $"(member:1.2.840.113556.1.4.1941:={ADUtils.EscapeLdapSearchFilter(GetUserDn(ldapConnection, domainName, userName))})",
                    new[] { "cn" },
                    false,
                    new LdapSearchConstraints() { BatchSize = 0, ReferralFollowing = true, TimeLimit = 10000 });

            while (ldapSearchResults?.HasMore() ?? false)
            {
                LdapEntry nextEntry = null;
                try
                {
                    nextEntry = ldapSearchResults.Next();
                }
                catch (LdapException) { continue; }

                if (nextEntry == null)
                {
                    continue;
                }

                var match = Regex.Match(nextEntry.Dn, "^CN=([^,]*)");     // backward searching (from CN -> Domain) is way faster than the opposite.
                if (match.Success && match.Groups.Count >= 2)
                {
                    result.Add(match.Groups[1].Value + "@" + ADUtils.ToFQDNName(nextEntry.Dn));
                }
            }

            return result;
        }
        /// <summary>
        /// Lazy iterator: no search is sent until enumeration starts, so the connection must still
        /// be open then. The filter has no objectClass term, so it matches any object with that
        /// sAMAccountName, users and groups alike. That lets the same method serve for group names
        /// queued by the legacy walk.
        /// </summary>
        private static IEnumerable<string> GetMemberOf(LdapConnection ldapConnection, string domainName, string userName)
        {
            var ldapSearchResults =
                ldapConnection?.Search(
                    ADUtils.ToDistinguishedName(domainName),
                    LdapConnection.ScopeSub,
                    $"(sAMAccountName={ADUtils.EscapeLdapSearchFilter(userName)})",
                    new [] { "cn", "memberOf" },
                    false,
                    new LdapSearchConstraints() { BatchSize = 0 });

            while (ldapSearchResults?.HasMore() ?? false)
            {
                LdapEntry nextEntry = null;
                try
                {
                    nextEntry = ldapSearchResults.Next();
                }
                catch (LdapException) { continue; }

                if (nextEntry == null)
                {
                    continue;
                }

                foreach (var item in GetMemberOf(nextEntry))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Builds "CN@domain" from the user's DN: for "CN=Sales Team,OU=Groups,DC=corp,DC=example"
        /// the capture is "Sales Team", followed by "@" and ADUtils.ToFQDNName of the whole DN.
        /// Because [^,]* stops at the first comma, an escaped comma inside a CN cuts the name
        /// there.
        /// </summary>
        private static string GetExactUserName(LdapConnection ldapConnection, string domainName, string userName)
        {
            var dn = GetUserDn(ldapConnection, domainName, userName);
            var match = Regex.Match(dn, "^CN=([^,]*)");     // backward searching (from CN -> Domain) is way faster than the opposite.
            if (!match.Success || match.Groups.Count < 2)
                return null;

            return match.Groups[1].Value + "@" + ADUtils.ToFQDNName(dn);
        }
        /// <summary>
        /// Same conversion for a given DN; an empty DN, or one not starting with uppercase "CN=",
        /// gives null.
        /// </summary>
        private static string GetExactName(string distinguishedName)
        {
            var match = Regex.Match(distinguishedName, "^CN=([^,]*)");     // backward searching (from CN -> Domain) is way faster than the opposite.
            if (!match.Success || match.Groups.Count < 2)
                return null;

            return match.Groups[1].Value + "@" + ADUtils.ToFQDNName(distinguishedName);
        }

        /// <summary>
        /// One search returning the matching entry's DN and its direct memberOf values converted to
        /// "CN@domain" names, with duplicates dropped by the HashSet. If several entries match, dn
        /// ends as the last one's and the groups of all are merged. No match gives an empty DN and
        /// an empty set.
        /// </summary>
        private static (string, HashSet<string>) GetUserDnAndGroups(LdapConnection ldapConnection, string domainName, string userName)
        {
            var ldapSearchResults =
                ldapConnection?.Search(
                                       ADUtils.ToDistinguishedName(domainName),
                                       LdapConnection.ScopeSub,
                                       $"(sAMAccountName={ADUtils.EscapeLdapSearchFilter(userName)})",
                                       new[] { "memberOf" },
                                       false,
                                       new LdapSearchConstraints() { BatchSize = 0, ReferralFollowing = true });

            var dn = string.Empty;
            var distinguishedNames = new HashSet<string>();

            while (ldapSearchResults?.HasMore() ?? false)
            {
                LdapEntry nextEntry = null;
                try
                {
                    nextEntry = ldapSearchResults.Next();
                }
                catch (LdapException) { continue; }

                if (nextEntry == null)
                {
                    continue;
                }

                dn = nextEntry.Dn;

                //memberOf
                LdapAttribute ldapAttribute = null;
                // A failure reading memberOf is swallowed, so the entry still contributes its DN
                // but no groups.
                try
                {
                    ldapAttribute = nextEntry.GetAttribute("memberOf");
                }
                catch
                {
                    //System.InvalidCastException
                    //WAS NOT ABLE TO CAST : System.String => System.Byte[]
                }
                if (ldapAttribute != null)
                {
                    foreach (var match in ldapAttribute.StringValueArray)
                    {
                        var res = GetExactName(match);
                        if (!string.IsNullOrEmpty(res))
                            distinguishedNames.Add(res);
                    }
                }
            }

            return (dn, distinguishedNames);
        }

        /// <summary>
        /// Opens an SSL connection with certificate checks through SSLHandler and with referral
        /// following, then binds with the given credentials. The out parameter is set before Bind,
        /// so if Bind throws, InitializeLdapConnection still has a connection to disconnect. Bound
        /// is true once the bind has succeeded.
        /// </summary>
        private static bool Connect(out LdapConnection connection, string serverName, string userName, string password)
        {
            connection = null;

            LdapConnectionOptions options = new LdapConnectionOptions();
            options.UseSsl();
            options.ConfigureRemoteCertificateValidationCallback(SSLHandler);
            LdapConnection ldapConnection = new LdapConnection(options) {Constraints = {ReferralFollowing = true}};

            ldapConnection.Connect(serverName, SecuredDomainPort);
            connection = ldapConnection;

            ldapConnection.Bind(userName, password);
            return ldapConnection.Bound;
        }

        /// <summary>
        /// Lazy: GetAttribute and its swallowed failure run only when the caller enumerates. An
        /// entry without memberOf yields nothing, and values whose DN does not start with "CN=" are
        /// skipped.
        /// </summary>
        internal static IEnumerable<string> GetMemberOf(LdapEntry entry)
        {
            LdapAttribute ldapAttribute = null;
            try
            {
                ldapAttribute = entry.GetAttribute("memberOf");
            }
            catch
            {
                //System.InvalidCastException
                //WAS NOT ABLE TO CAST : System.String => System.Byte[]
            }
            if (ldapAttribute == null)
            {
                yield break;
            }

            foreach (var match in ldapAttribute.StringValueArray)
            {
                var res = GetExactUserNameFromMemberOfAttribute(match);
                if (!string.IsNullOrEmpty(res))
                    yield return res;
            }
        }

        /// <summary>
        /// Same "CN@domain" conversion as GetExactName, applied to one memberOf value.
        /// </summary>
        internal static string GetExactUserNameFromMemberOfAttribute(string value)
        {
            var match = Regex.Match(value, "^CN=([^,]*)");     // backward searching (from CN -> Domain) is way faster than the opposite.
            if (!match.Success || match.Groups.Count < 2)
                return null;

            return match.Groups[1].Value + "@" + ADUtils.ToFQDNName(value);
        }


        /// <summary>
        /// Static field initializers run before the static constructor body, so Log is ready when
        /// the constructor logs a failure.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// LDAP result codes compared with LdapException.ResultCode in InitializeLdapConnection.
        /// </summary>
        private const int InvalidCredentials = 49;
        private const int SSLHandshakeFailed = 113;
        // LDAP error: CONNECT_ERROR (SSL Handshake failed)
        private const int CertificateAuthorityNotTrusted = 91;
        //Certificate authority is not trusted, most likely there is no trusted root certificate in the client's certificate store
        private const int CertificateVerificationFailed = -2146233087;
        //ceritifcate is not trusted SSL
        private const int LdapServerUnavailable = 81;
        //Hackish way to not get forced to parse the localised communication error
        private static readonly bool UseLegacyValidation;

        static ADHelper()
        {
            // Only the file's presence matters; its contents are never read.
            try
            {
                //very hackish too
                UseLegacyValidation = File.Exists("/rw/config/use_legacy_ad_validation");
            }
            catch (Exception ex) when (ex is IOException || ex is SecurityException)
            {
                Log.Warn("Cannot initialize 'UseLegacyValidation' debug option.", ex);
                UseLegacyValidation = false;
            }
        }
        /// <summary>
        /// 636 is the standard LDAP-over-SSL port, and Connect always uses it.
        /// </summary>
        private const int SecuredDomainPort = 636;

    }

    /// <summary>
    /// Immutable result of Authenticate; the constructor stores the list references it receives
    /// without copying them.
    /// </summary>
    public class AuthenticationResponse
    {
        public AuthenticationResponse(bool isAuthentified, List<string> roles, List<string> permissions, string exactUserName)
        {
            IsAuthenticated = isAuthentified;
            Roles = roles;
            Permissions = permissions;
            ExactUserName = exactUserName;
        }

        public bool IsAuthenticated { get; }
        public List<string> Roles { get; }
        public List<string> Permissions { get; }
        public string ExactUserName { get; }
    }
}
