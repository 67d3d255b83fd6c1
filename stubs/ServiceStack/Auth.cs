// Stand-in for ServiceStack's authentication (not served by NuGet), written from its callers: services
// marked [Authenticate]/[RequiredRole] are called with HTTP Basic credentials checked against the user
// repository (OrmLite over SQLite), each caller gets an AuthUserSession holding its user name and roles.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using ServiceStack.Auth;
using ServiceStack.Caching;
using ServiceStack.Configuration;
using ServiceStack.Data;
using ServiceStack.OrmLite;
using ServiceStack.Web;

namespace ServiceStack
{
    /// <summary>The service, method or request DTO needs an authenticated caller (HTTP 401 otherwise).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class AuthenticateAttribute : Attribute
    {
        /// <summary>
        /// This attribute only carries a provider name and checks nothing itself; ServiceStack's
        /// Authenticate attribute is a request filter that turns unauthenticated calls away on its
        /// own.
        /// </summary>
        public AuthenticateAttribute() { }
        public AuthenticateAttribute(string provider) { Provider = provider; }
        public string Provider { get; set; }
    }

    /// <summary>The caller needs all these roles (HTTP 403 otherwise); the Admin role passes every role check.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class RequiredRoleAttribute : Attribute
    {
        public RequiredRoleAttribute(params string[] roles) { RequiredRoles = roles.ToList(); }
        public List<string> RequiredRoles { get; set; }

        /// <summary>
        /// The role check runs only where other code calls HasAllRoles; ServiceStack's RequiredRole
        /// attribute is a request filter that answers 403 by itself.
        /// </summary>
        public bool HasAllRoles(IAuthSession session) =>
            session != null && (session.HasRole(RoleNames.Admin) || RequiredRoles.All(session.HasRole));
    }

    public interface IAuthSession
    {
        string Id { get; set; }
        string UserAuthId { get; set; }
        string UserAuthName { get; set; }
        string UserName { get; set; }
        string DisplayName { get; set; }
        bool IsAuthenticated { get; set; }
        List<string> Roles { get; set; }
        List<string> Permissions { get; set; }
        DateTime CreatedAt { get; set; }
        DateTime LastModified { get; set; }
        bool HasRole(string role);
    }

    [DataContract]
    public class AuthUserSession : IAuthSession
    {
        [DataMember(Order = 1)] public string Id { get; set; }
        [DataMember(Order = 2)] public string UserAuthId { get; set; }
        [DataMember(Order = 3)] public string UserAuthName { get; set; }
        [DataMember(Order = 4)] public string UserName { get; set; }
        [DataMember(Order = 5)] public string DisplayName { get; set; }
        [DataMember(Order = 6)] public bool IsAuthenticated { get; set; }
        [DataMember(Order = 7)] public List<string> Roles { get; set; } = new List<string>();
        [DataMember(Order = 8)] public List<string> Permissions { get; set; } = new List<string>();
        [DataMember(Order = 9)] public DateTime CreatedAt { get; set; }
        [DataMember(Order = 10)] public DateTime LastModified { get; set; }

        public virtual bool HasRole(string role) => Roles != null && Roles.Contains(role);
    }

    public static class SessionFeature
    {
        public const string SessionId = "ss-id";

        public static string GetSessionKey(string sessionId) => "urn:iauthsession:" + sessionId;
    }

    public static class HttpRequestAuthentication
    {
        /// <summary>User name and password of an "Authorization: Basic …" header, or null.</summary>
        public static KeyValuePair<string, string>? GetBasicAuthUserAndPassword(this IRequest httpReq)
        {
            var header = httpReq?.GetHeader("Authorization");
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            try
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                var colon = pair.IndexOf(':');
                return colon < 0 ? null : new KeyValuePair<string, string>(pair.Substring(0, colon), pair.Substring(colon + 1));
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }

    public static class SessionExtensions
    {
        public static void RemoveSession(this IRequest httpReq)
        {
            if (httpReq.Items.TryGetValue(RequestItems.Session, out var session) && session is IAuthSession authSession && authSession.Id != null)
                AspNetRequest.HostOf(httpReq)?.Cache.Remove(SessionFeature.GetSessionKey(authSession.Id));
            httpReq.Items.Remove(RequestItems.Session);
        }

        public static ICacheClient GetMemoryCacheClient(this IRequest httpReq) => AspNetRequest.HostOf(httpReq)?.Cache;

        public static void RemoveFromCache(this IRequest httpReq, ICacheClient cache, string pattern) => cache.RemoveByPattern(pattern);
    }

    internal static class RequestItems
    {
        public const string Session = "__session";
    }

    [DataContract]
    public class AssignRoles : IReturn<AssignRolesResponse>
    {
        [DataMember(Order = 1)] public string UserName { get; set; }
        [DataMember(Order = 2)] public List<string> Permissions { get; set; }
        [DataMember(Order = 3)] public List<string> Roles { get; set; }
    }

    [DataContract]
    public class AssignRolesResponse
    {
        [DataMember(Order = 1)] public List<string> AllRoles { get; set; }
        [DataMember(Order = 2)] public List<string> AllPermissions { get; set; }
        [DataMember(Order = 3)] public ResponseStatus ResponseStatus { get; set; }
    }

    [DataContract]
    public class UnAssignRoles : IReturn<UnAssignRolesResponse>
    {
        [DataMember(Order = 1)] public string UserName { get; set; }
        [DataMember(Order = 2)] public List<string> Permissions { get; set; }
        [DataMember(Order = 3)] public List<string> Roles { get; set; }
    }

    [DataContract]
    public class UnAssignRolesResponse
    {
        [DataMember(Order = 1)] public List<string> AllRoles { get; set; }
        [DataMember(Order = 2)] public List<string> AllPermissions { get; set; }
        [DataMember(Order = 3)] public ResponseStatus ResponseStatus { get; set; }
    }
}

namespace ServiceStack.Configuration
{
    public static class RoleNames
    {
        public const string Admin = "Admin";
    }
}

namespace ServiceStack.Auth
{
    public interface IUserAuth
    {
        int Id { get; set; }
        string UserName { get; set; }
        string Email { get; set; }
        string DisplayName { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Salt { get; set; }
        string PasswordHash { get; set; }
        List<string> Roles { get; set; }
        List<string> Permissions { get; set; }
        DateTime CreatedDate { get; set; }
        DateTime ModifiedDate { get; set; }
        Dictionary<string, string> Meta { get; set; }
    }

    public class UserAuth : IUserAuth
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Salt { get; set; }
        public string PasswordHash { get; set; }
        public List<string> Roles { get; set; } = new List<string>();
        public List<string> Permissions { get; set; } = new List<string>();
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Dictionary<string, string> Meta { get; set; }
    }

    public interface IUserAuthRepository
    {
        IUserAuth GetUserAuthByUserName(string userNameOrEmail);
        IUserAuth GetUserAuth(string userAuthId);
        IUserAuth CreateUserAuth(IUserAuth newUser, string password);
        IUserAuth UpdateUserAuth(IUserAuth existingUser, IUserAuth newUser, string password);
        IUserAuth UpdateUserAuth(IUserAuth existingUser, IUserAuth newUser);
        void SaveUserAuth(IUserAuth userAuth);
        void DeleteUserAuth(string userAuthId);
        bool TryAuthenticate(string userName, string password, out IUserAuth userAuth);
    }

    /// <summary>Salted SHA-256 password hash, as stored in UserAuth.PasswordHash/Salt.</summary>
    public class SaltedHash
    {
        public void GetHashAndSaltString(string password, out string hash, out string salt)
        {
            salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            hash = Hash(password, salt);
        }

        public bool VerifyHashString(string password, string hash, string salt) =>
            hash != null && salt != null && CryptographicOperations.FixedTimeEquals(
                Encoding.ASCII.GetBytes(Hash(password, salt)), Encoding.ASCII.GetBytes(hash));

        private static string Hash(string password, string salt) =>
            Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password + salt)));
    }

    /// <summary>User store in the UserAuth table of an OrmLite (SQLite) database.</summary>
    public class OrmLiteAuthRepository : IUserAuthRepository
    {
        private readonly IDbConnectionFactory dbFactory;
        private readonly SaltedHash hasher = new SaltedHash();

        public OrmLiteAuthRepository(IDbConnectionFactory dbFactory)
        {
            this.dbFactory = dbFactory;
        }

        public void InitSchema()
        {
            using IDbConnection db = dbFactory.OpenDbConnection();
            db.CreateTableIfNotExists<UserAuth>();
        }

        public IUserAuth GetUserAuthByUserName(string userNameOrEmail)
        {
            if (string.IsNullOrEmpty(userNameOrEmail))
                return null;
            using IDbConnection db = dbFactory.OpenDbConnection();
            return db.Select<UserAuth>(u => string.Equals(u.UserName, userNameOrEmail, StringComparison.OrdinalIgnoreCase)
                                            || (u.Email != null && string.Equals(u.Email, userNameOrEmail, StringComparison.OrdinalIgnoreCase)))
                     .FirstOrDefault();
        }

        public IUserAuth GetUserAuth(string userAuthId)
        {
            using IDbConnection db = dbFactory.OpenDbConnection();
            return db.SingleById<UserAuth>(userAuthId);
        }

        public IUserAuth CreateUserAuth(IUserAuth newUser, string password)
        {
            if (string.IsNullOrEmpty(newUser?.UserName))
                throw new ArgumentNullException(nameof(IUserAuth.UserName));
            if (GetUserAuthByUserName(newUser.UserName) != null)
                throw new ArgumentException($"User {newUser.UserName} already exists");

            var row = Copy(newUser, new UserAuth());
            hasher.GetHashAndSaltString(password, out var hash, out var salt);
            row.PasswordHash = hash;
            row.Salt = salt;
            row.CreatedDate = row.ModifiedDate = DateTime.UtcNow;
            using IDbConnection db = dbFactory.OpenDbConnection();
            db.Insert(row);
            newUser.Id = row.Id;
            return row;
        }

        public IUserAuth UpdateUserAuth(IUserAuth existingUser, IUserAuth newUser, string password)
        {
            var row = Updated(existingUser, newUser);
            if (password != null)
            {
                hasher.GetHashAndSaltString(password, out var hash, out var salt);
                row.PasswordHash = hash;
                row.Salt = salt;
            }
            using IDbConnection db = dbFactory.OpenDbConnection();
            db.Update(row);
            return row;
        }

        public IUserAuth UpdateUserAuth(IUserAuth existingUser, IUserAuth newUser) => UpdateUserAuth(existingUser, newUser, null);

        public void SaveUserAuth(IUserAuth userAuth)
        {
            var row = Copy(userAuth, new UserAuth());
            row.ModifiedDate = DateTime.UtcNow;
            using IDbConnection db = dbFactory.OpenDbConnection();
            if (row.Id == 0)
            {
                row.CreatedDate = row.ModifiedDate;
                db.Insert(row);
                userAuth.Id = row.Id;
            }
            else
            {
                db.Update(row);
            }
        }

        public void DeleteUserAuth(string userAuthId)
        {
            using IDbConnection db = dbFactory.OpenDbConnection();
            var row = db.SingleById<UserAuth>(userAuthId);
            if (row != null)
                db.Delete(row);
        }

        public bool TryAuthenticate(string userName, string password, out IUserAuth userAuth)
        {
            userAuth = GetUserAuthByUserName(userName);
            if (userAuth != null && password != null && hasher.VerifyHashString(password, userAuth.PasswordHash, userAuth.Salt))
                return true;
            userAuth = null;
            return false;
        }

        /// <summary>The new values under the existing row's Id and password, refused if the new name is taken.</summary>
        private UserAuth Updated(IUserAuth existingUser, IUserAuth newUser)
        {
            if (string.IsNullOrEmpty(newUser?.UserName))
                throw new ArgumentNullException(nameof(IUserAuth.UserName));
            var sameName = GetUserAuthByUserName(newUser.UserName);
            if (sameName != null && sameName.Id != existingUser.Id)
                throw new ArgumentException($"User {newUser.UserName} already exists");

            var row = Copy(newUser, new UserAuth());
            row.Id = existingUser.Id;
            row.PasswordHash = existingUser.PasswordHash;
            row.Salt = existingUser.Salt;
            row.CreatedDate = existingUser.CreatedDate;
            row.ModifiedDate = DateTime.UtcNow;
            return row;
        }

        private static UserAuth Copy(IUserAuth from, UserAuth to)
        {
            to.Id = from.Id;
            to.UserName = from.UserName;
            to.Email = from.Email;
            to.DisplayName = from.DisplayName;
            to.FirstName = from.FirstName;
            to.LastName = from.LastName;
            to.Salt = from.Salt;
            to.PasswordHash = from.PasswordHash;
            to.Roles = from.Roles?.ToList() ?? new List<string>();
            to.Permissions = from.Permissions?.ToList() ?? new List<string>();
            to.CreatedDate = from.CreatedDate;
            to.ModifiedDate = from.ModifiedDate;
            to.Meta = from.Meta;
            return to;
        }
    }

    public interface IAuthProvider
    {
        string Provider { get; }
    }

    /// <summary>HTTP Basic authentication: credentials of each request are checked against the IUserAuthRepository.</summary>
    public class BasicAuthProvider : IAuthProvider
    {
        public const string Name = "basic";
        public const string Realm = "/auth/basic";

        public string Provider => Name;

        public virtual bool TryAuthenticate(IUserAuthRepository authRepo, string userName, string password, out IUserAuth userAuth)
        {
            userAuth = null;
            return authRepo != null && authRepo.TryAuthenticate(userName, password, out userAuth);
        }
    }

    /// <summary>Turns authentication on: the session type to create and the providers to try.</summary>
    public class AuthFeature : IPlugin
    {
        public AuthFeature(Func<IAuthSession> sessionFactory, IAuthProvider[] authProviders)
        {
            SessionFactory = sessionFactory;
            AuthProviders = authProviders;
        }

        public Func<IAuthSession> SessionFactory { get; }
        public IAuthProvider[] AuthProviders { get; }
        public bool IncludeAssignRoleServices { get; set; } = true;

        /// <summary>
        /// Registers nothing in this stub; ServiceStack's AuthFeature registers its authentication
        /// services and, when IncludeAssignRoleServices is set, the role assignment services, so
        /// that flag has no effect here.
        /// </summary>
        public void Register(ServiceStackHost appHost) { }
    }
}
