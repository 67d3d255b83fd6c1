// Stand-in for the ServiceStack host (not served by NuGet), written from its callers: an AppHost built from
// the assemblies holding its Service classes, configured in Configure(Container), started by Init().Start(url)
// or app.UseServiceStack(host) on ASP.NET Core (Kestrel). Requests are routed by the request DTOs' [Route] and
// verb to the services' Get/Post/Put/Delete/Patch/Any(dto), bodies and query strings bound to the DTO,
// responses written as JSON with ServiceStack.Text; [Authenticate]/[RequiredRole] enforced (see Auth.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using Funq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using ServiceStack.Auth;
using ServiceStack.Caching;
using ServiceStack.Text;
using ServiceStack.Web;

namespace ServiceStack
{
    public interface IPlugin
    {
        void Register(ServiceStackHost appHost);
    }

    public class HostConfig
    {
        public bool UseSaltedHash { get; set; }
        /// <summary>Whether a caller's session is kept between requests under an "ss-id" cookie.</summary>
        public bool AllowSessionCookies { get; set; }
        /// <summary>
        /// No code in this stub reads the flag. In ServiceStack it adds the stack trace to error
        /// responses, among other effects.
        /// </summary>
        public bool DebugMode { get; set; }
    }

    public static class HostContext
    {
        public static ServiceStackHost AppHost { get; internal set; }
    }

    /// <summary>Predefined routes: "/json/reply/{Request}" and, unless set to null, "{JsonApiRoute}/{Request}".</summary>
    public class PredefinedRoutesFeature : IPlugin
    {
        public string JsonApiRoute { get; set; } = "/api";

        /// <summary>
        /// Registers nothing. The routes come from FindRoute, which knows only
        /// /json/reply/{Request} and the JsonApiRoute prefix. ServiceStack's feature also serves
        /// /json/oneway and the other formats' paths, such as /xml/reply.
        /// </summary>
        public void Register(ServiceStackHost appHost) { }
    }

    /// <summary>Adds the CORS headers to every response and answers OPTIONS requests.</summary>
    public class CorsFeature : IPlugin
    {
        public const string DefaultMethods = "GET, POST, PUT, DELETE, PATCH, OPTIONS";
        public const string DefaultHeaders = "Content-Type";

        private readonly string allowedOrigins;
        private readonly ICollection<string> allowOriginWhitelist;
        private readonly string allowedMethods;
        private readonly string allowedHeaders;
        private readonly bool allowCredentials;
        private readonly string exposeHeaders;
        private readonly int? maxAge;

        public CorsFeature(string allowedOrigins = "*", string allowedMethods = DefaultMethods, string allowedHeaders = DefaultHeaders,
                           bool allowCredentials = false, string exposeHeaders = null, int? maxAge = null,
                           ICollection<string> allowOriginWhitelist = null)
        {
            this.allowedOrigins = allowedOrigins;
            this.allowedMethods = allowedMethods;
            this.allowedHeaders = allowedHeaders;
            this.allowCredentials = allowCredentials;
            this.exposeHeaders = exposeHeaders;
            this.maxAge = maxAge;
            this.allowOriginWhitelist = allowOriginWhitelist;
        }

        public void Register(ServiceStackHost appHost) { }

        internal void AddHeaders(IRequest req, IResponse res)
        {
            var origin = req.GetHeader("Origin");
            if (allowOriginWhitelist != null)
            {
                if (origin != null && allowOriginWhitelist.Contains(origin))
                    res.AddHeader("Access-Control-Allow-Origin", origin);
            }
            else if (allowedOrigins != null)
            {
                res.AddHeader("Access-Control-Allow-Origin", allowedOrigins);
            }
            if (allowedMethods != null) res.AddHeader("Access-Control-Allow-Methods", allowedMethods);
            if (allowedHeaders != null) res.AddHeader("Access-Control-Allow-Headers", allowedHeaders);
            if (allowCredentials) res.AddHeader("Access-Control-Allow-Credentials", "true");
            if (exposeHeaders != null) res.AddHeader("Access-Control-Expose-Headers", exposeHeaders);
            if (maxAge != null) res.AddHeader("Access-Control-Max-Age", maxAge.Value.ToString());
        }
    }

    /// <summary>An error with its HTTP status, thrown or returned by a service.</summary>
    public class HttpError : Exception
    {
        public HttpError(HttpStatusCode statusCode, string errorCode, string errorMessage)
            : base(errorMessage ?? errorCode)
        {
            StatusCode = statusCode;
            ErrorCode = errorCode;
        }

        public HttpError(HttpStatusCode statusCode, string errorMessage) : this(statusCode, statusCode.ToString(), errorMessage) { }

        public HttpStatusCode StatusCode { get; set; }
        public int Status => (int)StatusCode;
        public string ErrorCode { get; set; }

        public static HttpError Unauthorized(string message) => new HttpError(HttpStatusCode.Unauthorized, message);
        public static HttpError Forbidden(string message) => new HttpError(HttpStatusCode.Forbidden, message);
        public static HttpError NotFound(string message) => new HttpError(HttpStatusCode.NotFound, message);
        public static HttpError BadRequest(string message) => new HttpError(HttpStatusCode.BadRequest, message);
    }

    public static class StreamExt
    {
        public static byte[] ToBytes(this Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }
    }

    /// <summary>Base class of the web services; one instance per request.</summary>
    public class Service : IDisposable
    {
        public IRequest Request { get; set; }
        public IResponse Response => Request?.Response;
        public virtual ICacheClient Cache => Host?.Cache;

        private ServiceStackHost Host => AspNetRequest.HostOf(Request);

        public T TryResolve<T>() => Host.Container.TryResolve<T>();

        public T ResolveService<T>() where T : Service, new()
        {
            var service = new T { Request = Request };
            Host.Container.AutoWire(service);
            return service;
        }

        public IAuthSession GetSession() => Host.GetSession(Request);

        public TUserSession SessionAs<TUserSession>() where TUserSession : class, new() =>
            GetSession() as TUserSession ?? new TUserSession();

        public virtual void Dispose() { }
    }

    public abstract class ModularStartup { }

    public static class ServiceStackHostExtensions
    {
        public static IApplicationBuilder UseServiceStack(this IApplicationBuilder app, ServiceStackHost appHost)
        {
            if (!appHost.IsInitialized)
                appHost.Init();
            // app.Run ends the pipeline here, so a path with no route gets this host's 404 JSON
            // error. ServiceStack's middleware instead passes requests it has no handler for on to
            // the next middleware.
            app.Run(appHost.ProcessRequestAsync);
            return app;
        }

        /// <summary>
        /// Only TStartup itself runs. ServiceStack's version also finds and runs the
        /// IConfigureServices and IConfigureApp classes in the app's assemblies.
        /// </summary>
        public static IWebHostBuilder UseModularStartup<TStartup>(this IWebHostBuilder builder) where TStartup : class =>
            builder.UseStartup<TStartup>();
    }

    public abstract partial class ServiceStackHost : IDisposable
    {
        private static readonly string[] ServiceVerbs = { "GET", "POST", "PUT", "DELETE", "PATCH", "OPTIONS", "HEAD", "ANY" };

        private readonly List<Action<IPlugin>> pluginConfigurers = new List<Action<IPlugin>>();
        private readonly Dictionary<(Type RequestType, string Verb), MethodInfo> serviceMethods = new Dictionary<(Type, string), MethodInfo>();
        private readonly List<RestRoute> routes = new List<RestRoute>();
        private readonly Dictionary<string, Type> requestTypesByName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private ICacheClient defaultCache;
        private WebApplication webApp;

        protected ServiceStackHost(string serviceName, params Assembly[] assembliesWithServices)
        {
            ServiceName = serviceName;
            ServiceAssemblies = assembliesWithServices;
        }

        public string ServiceName { get; }
        public Assembly[] ServiceAssemblies { get; }
        /// <summary>
        /// A new HostConfig leaves every flag false, so session cookies stay off until
        /// AllowSessionCookies is set. ServiceStack's HostConfig defaults that flag to true.
        /// </summary>
        public HostConfig Config { get; } = new HostConfig();
        public Container Container { get; } = new Container();
        /// <summary>
        /// Only PredefinedRoutesFeature is present by default. ServiceStack's host starts with more
        /// plugins, such as the metadata pages and the HTML and CSV formats.
        /// </summary>
        public List<IPlugin> Plugins { get; } = new List<IPlugin> { new PredefinedRoutesFeature() };
        public List<Action<IRequest, IResponse>> PreRequestFilters { get; } = new List<Action<IRequest, IResponse>>();
        public bool IsInitialized { get; private set; }

        /// <summary>Paths answered by a plugin (GET), before the routes.</summary>
        internal Dictionary<string, Func<IRequest, object>> PluginHandlers { get; } = new Dictionary<string, Func<IRequest, object>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The request types with their [Route]s, as registered from the services.</summary>
        internal IEnumerable<Type> RequestTypes => requestTypesByName.Values;

        /// <summary>How long a session kept under a cookie lives without use.</summary>
        public static readonly TimeSpan SessionExpiry = TimeSpan.FromHours(2);

        public ICacheClient Cache => Container.TryResolve<ICacheClient>() ?? (defaultCache ??= new MemoryCacheClient());

        public abstract void Configure(Container container);

        public void ConfigurePlugin<T>(Action<T> configure) where T : class, IPlugin =>
            pluginConfigurers.Add(plugin => { if (plugin is T typed) configure(typed); });

        public T GetPlugin<T>() where T : class, IPlugin => Plugins.OfType<T>().FirstOrDefault();

        public ServiceStackHost Init()
        {
            HostContext.AppHost = this;
            Configure(Container);
            foreach (var plugin in Plugins.ToList())
            {
                pluginConfigurers.ForEach(configure => configure(plugin));
                plugin.Register(this);
            }
            foreach (var serviceType in ServiceAssemblies.SelectMany(a => a.GetTypes())
                         .Where(t => typeof(Service).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition))
                RegisterService(serviceType);
            IsInitialized = true;
            return this;
        }

        /// <summary>Serves the routes on Kestrel at <paramref name="urlBase"/>, e.g. "http://127.0.0.1:8080/".</summary>
        public ServiceStackHost Start(string urlBase)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(urlBase);
            webApp = builder.Build();
            webApp.UseServiceStack(this);
            webApp.StartAsync().GetAwaiter().GetResult();
            return this;
        }

        public void Stop() => webApp?.StopAsync().GetAwaiter().GetResult();

        public virtual void Dispose()
        {
            Stop();
            (webApp as IDisposable)?.Dispose();
            webApp = null;
            if (HostContext.AppHost == this)
                HostContext.AppHost = null;
        }

        private void RegisterService(Type serviceType)
        {
            foreach (var method in serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var verb = method.Name.ToUpperInvariant();
                var parameters = method.GetParameters();
                if (!ServiceVerbs.Contains(verb) || parameters.Length != 1 || method.DeclaringType == typeof(object))
                    continue;
                var requestType = parameters[0].ParameterType;
                serviceMethods[(requestType, verb)] = method;
                if (requestTypesByName.ContainsKey(requestType.Name))
                    continue;
                requestTypesByName[requestType.Name] = requestType;
                foreach (var route in requestType.GetCustomAttributes<RouteAttribute>(true))
                    routes.Add(new RestRoute(requestType, route.Path, route.Verbs));
            }
        }

        /// <summary>The session of the caller: from the request's Basic credentials, else from its ss-id cookie.</summary>
        public IAuthSession GetSession(IRequest req)
        {
            if (req == null)
                return null;
            if (req.Items.TryGetValue(RequestItems.Session, out var cached))
                return (IAuthSession)cached;

            var authFeature = GetPlugin<AuthFeature>();
            IAuthSession session = null;
            var sessionId = req.Cookies.TryGetValue(SessionFeature.SessionId, out var cookie) ? cookie : null;
            var credentials = req.GetBasicAuthUserAndPassword();
            if (credentials != null)
            {
                var provider = authFeature?.AuthProviders.OfType<BasicAuthProvider>().FirstOrDefault();
                if (provider != null && provider.TryAuthenticate(Container.TryResolve<IUserAuthRepository>(),
                        credentials.Value.Key, credentials.Value.Value, out var userAuth))
                {
                    session = NewSession(authFeature);
                    session.UserAuthId = userAuth.Id.ToString();
                    session.UserAuthName = userAuth.UserName;
                    session.UserName = userAuth.UserName;
                    session.DisplayName = userAuth.DisplayName;
                    session.Roles = userAuth.Roles?.ToList() ?? new List<string>();
                    session.Permissions = userAuth.Permissions?.ToList() ?? new List<string>();
                    session.IsAuthenticated = true;
                    if (Config.AllowSessionCookies)
                    {
                        // A cookie is issued only here, after Basic credentials succeed.
                        // ServiceStack's session feature gives an ss-id cookie to any request that
                        // arrives without one.
                        if (sessionId == null)
                        {
                            sessionId = Guid.NewGuid().ToString("N");
                            req.Response.SetCookie(SessionFeature.SessionId, sessionId);
                        }
                        session.Id = sessionId;
                        Cache.Set(SessionFeature.GetSessionKey(sessionId), session, SessionExpiry);
                    }
                }
            }
            else if (sessionId != null && Config.AllowSessionCookies)
            {
                session = Cache.Get<IAuthSession>(SessionFeature.GetSessionKey(sessionId));
                if (session != null)
                    Cache.Set(SessionFeature.GetSessionKey(sessionId), session, SessionExpiry);
            }

            session ??= NewSession(authFeature);
            req.Items[RequestItems.Session] = session;
            return session;
        }

        private static IAuthSession NewSession(AuthFeature authFeature)
        {
            var session = authFeature?.SessionFactory?.Invoke() ?? new AuthUserSession();
            session.CreatedAt = session.LastModified = DateTime.UtcNow;
            return session;
        }

        public async Task ProcessRequestAsync(HttpContext context)
        {
            var req = await AspNetRequest.CreateAsync(this, context);
            var res = (AspNetResponse)req.Response;
            try
            {
                GetPlugin<CorsFeature>()?.AddHeaders(req, res);
                foreach (var filter in PreRequestFilters)
                    filter(req, res);
                if (res.IsClosed)
                    return;
                if (req.Verb == "OPTIONS" && GetPlugin<CorsFeature>() != null)
                {
                    res.StatusCode = (int)HttpStatusCode.OK;
                    return;
                }

                if (req.Verb == "GET" && PluginHandlers.TryGetValue(req.PathInfo.TrimEnd('/'), out var pluginHandler))
                {
                    WriteResult(req, res, pluginHandler(req), pluginHandler.Method, typeof(object));
                    return;
                }

                var match = FindRoute(req.Verb, req.PathInfo);
                if (match == null)
                {
                    WriteError(req, res, HttpStatusCode.NotFound, "NotFound", $"Handler for Request not found: {req.Verb} {req.PathInfo}");
                    return;
                }
                var (requestType, pathVariables) = match.Value;
                if (!serviceMethods.TryGetValue((requestType, req.Verb), out var method)
                    && !serviceMethods.TryGetValue((requestType, "ANY"), out method))
                {
                    WriteError(req, res, HttpStatusCode.MethodNotAllowed, "NotImplementedException",
                               $"Could not find method named {req.Verb}({requestType.Name}) or Any({requestType.Name}) on Service");
                    return;
                }

                if (!Authorize(req, res, method, requestType))
                    return;

                var dto = RequestBinder.Bind(req, requestType, pathVariables);
                req.Dto = dto;
                var service = (Service)Activator.CreateInstance(method.DeclaringType);
                service.Request = req;
                Container.AutoWire(service);
                object result;
                try
                {
                    result = method.Invoke(service, new[] { dto });
                    if (result is Task task)
                    {
                        await task;
                        result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
                    }
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    throw e.InnerException;
                }
                finally
                {
                    service.Dispose();
                }
                WriteResult(req, res, result, method, requestType);
            }
            catch (Exception e)
            {
                WriteException(req, res, e);
            }
            finally
            {
                await res.FlushAsync();
            }
        }

        private bool Authorize(IRequest req, IResponse res, MethodInfo method, Type requestType)
        {
            var sources = new MemberInfo[] { method, method.DeclaringType, requestType };
            var roleChecks = sources.SelectMany(s => s.GetCustomAttributes<RequiredRoleAttribute>(true)).ToList();
            bool needsAuth = roleChecks.Count > 0 || sources.Any(s => s.GetCustomAttributes<AuthenticateAttribute>(true).Any());
            if (!needsAuth)
                return true;

            var session = GetSession(req);
            if (session == null || !session.IsAuthenticated)
            {
                res.AddHeader("WWW-Authenticate", $"Basic realm=\"{BasicAuthProvider.Realm}\"");
                WriteError(req, res, HttpStatusCode.Unauthorized, "Unauthorized", "Not Authenticated");
                return false;
            }
            if (roleChecks.Any(check => !check.HasAllRoles(session)))
            {
                WriteError(req, res, HttpStatusCode.Forbidden, "Forbidden", "Invalid Role");
                return false;
            }
            return true;
        }

        private (Type, Dictionary<string, string>)? FindRoute(string verb, string pathInfo)
        {
            var segments = RestRoute.Split(pathInfo);
            var best = routes.Where(r => r.AllowsVerb(verb))
                             .Select(r => (Route: r, Vars: r.Match(segments)))
                             .Where(m => m.Vars != null)
                             .OrderByDescending(m => m.Route.Score)
                             .FirstOrDefault();
            if (best.Route != null)
                return (best.Route.RequestType, best.Vars);

            // Predefined routes: /json/reply/{Request} and {JsonApiRoute}/{Request}.
            var apiRoute = GetPlugin<PredefinedRoutesFeature>()?.JsonApiRoute;
            var name = segments.LastOrDefault();
            var prefix = "/" + string.Join("/", segments.Take(Math.Max(0, segments.Length - 1)));
            if (name != null && requestTypesByName.TryGetValue(name, out var requestType)
                && (prefix.Equals("/json/reply", StringComparison.OrdinalIgnoreCase)
                    || (apiRoute != null && prefix.Equals("/" + apiRoute.Trim('/'), StringComparison.OrdinalIgnoreCase))))
                return (requestType, new Dictionary<string, string>());
            return null;
        }

        private void WriteResult(IRequest req, AspNetResponse res, object result, MethodInfo method, Type requestType)
        {
            if (result is HttpError httpError)
            {
                WriteException(req, res, httpError);
                return;
            }
            if (result == null)
            {
                res.StatusCode = (int)HttpStatusCode.NoContent;
                return;
            }
            // The body is always JSON. ServiceStack chooses the format by content negotiation,
            // e.g. XML for an Accept of application/xml or HTML for a browser.
            res.ContentType = "application/json; charset=utf-8";
            var body = Encoding.UTF8.GetBytes(JsonSerializer.SerializeToString(result, result.GetType()));
            bool compress = method.GetCustomAttributes<CompressResponseAttribute>(true).Any()
                            || method.DeclaringType.GetCustomAttributes<CompressResponseAttribute>(true).Any()
                            || requestType.GetCustomAttributes<CompressResponseAttribute>(true).Any();
            // Only gzip is offered. ServiceStack's [CompressResponse] also answers an
            // Accept-Encoding of deflate.
            if (compress && (req.GetHeader("Accept-Encoding") ?? "").Contains("gzip", StringComparison.OrdinalIgnoreCase))
            {
                using var gzipped = new MemoryStream();
                using (var gzip = new GZipStream(gzipped, CompressionLevel.Fastest, true))
                    gzip.Write(body, 0, body.Length);
                body = gzipped.ToArray();
                res.AddHeader("Content-Encoding", "gzip");
            }
            res.OutputStream.Write(body, 0, body.Length);
        }

        private void WriteException(IRequest req, IResponse res, Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            switch (e)
            {
                case HttpError httpError:
                    WriteError(req, res, httpError.StatusCode, httpError.ErrorCode, httpError.Message);
                    break;
                case AuthenticationException _:
                    WriteError(req, res, HttpStatusCode.Unauthorized, e.GetType().Name, e.Message);
                    break;
                case UnauthorizedAccessException _:
                    WriteError(req, res, HttpStatusCode.Forbidden, e.GetType().Name, e.Message);
                    break;
                case NotImplementedException _:
                case NotSupportedException _:
                    WriteError(req, res, HttpStatusCode.MethodNotAllowed, e.GetType().Name, e.Message);
                    break;
                case ArgumentException _:
                case SerializationException _:
                case FormatException _:
                    WriteError(req, res, HttpStatusCode.BadRequest, e.GetType().Name, e.Message);
                    break;
                default:
                    WriteError(req, res, HttpStatusCode.InternalServerError, e.GetType().Name, e.Message);
                    break;
            }
        }

        private static void WriteError(IRequest req, IResponse res, HttpStatusCode status, string errorCode, string message)
        {
            res.StatusCode = (int)status;
            res.StatusDescription = message;
            res.ContentType = "application/json; charset=utf-8";
            var body = Encoding.UTF8.GetBytes(JsonSerializer.SerializeToString(
                new ErrorResponse { ResponseStatus = new ResponseStatus(errorCode, message) }));
            res.OutputStream.Write(body, 0, body.Length);
        }
    }

    /// <summary>The AppHost the programs derive from.</summary>
    public abstract class AppHostBase : ServiceStackHost
    {
        protected AppHostBase(string serviceName, params Assembly[] assembliesWithServices) : base(serviceName, assembliesWithServices) { }
    }

    [DataContract]
    public class ErrorResponse : IHasResponseStatus
    {
        [DataMember(Order = 1)] public ResponseStatus ResponseStatus { get; set; }
    }
}
