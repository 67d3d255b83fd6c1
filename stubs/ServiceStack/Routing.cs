// Stand-in for the ServiceStack host's routing, request binding and ASP.NET Core adapters (not served by
// NuGet), written from the callers: DTO [Route] paths with {Variables}, bodies in JSON, query strings.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using ServiceStack.Text;
using ServiceStack.Web;

namespace ServiceStack
{
    internal class RestRoute
    {
        private readonly string[] verbs;
        private readonly string[] segments;

        public RestRoute(Type requestType, string path, string verbs)
        {
            RequestType = requestType;
            Path = path;
            this.verbs = string.IsNullOrWhiteSpace(verbs) ? null
                : verbs.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.ToUpperInvariant()).ToArray();
            segments = Split(path);
        }

        public Type RequestType { get; }
        public string Path { get; }

        /// <summary>More literal segments first, then longer paths.</summary>
        public int Score => segments.Count(s => !s.StartsWith("{")) * 100 + segments.Length;

        public static string[] Split(string path) =>
            (path ?? "").Split('?')[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        public static IEnumerable<string> Variables(string path) =>
            Split(path).Where(s => s.StartsWith("{") && s.EndsWith("}")).Select(s => s.Trim('{', '}').TrimEnd('*'));

        public bool AllowsVerb(string verb) => verbs == null || verbs.Contains(verb) || verbs.Contains("ANY")
                                               || (verb == "HEAD" && verbs.Contains("GET"));

        /// <summary>The path variables when <paramref name="pathSegments"/> fits this route, else null.</summary>
        public Dictionary<string, string> Match(string[] pathSegments)
        {
            var variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < segments.Length; i++)
            {
                var segment = segments[i];
                bool isVariable = segment.StartsWith("{") && segment.EndsWith("}");
                if (isVariable && segment.EndsWith("*}"))
                {
                    variables[segment.Trim('{', '}', '*')] = string.Join("/", pathSegments.Skip(i).Select(Uri.UnescapeDataString));
                    return variables;
                }
                if (i >= pathSegments.Length)
                    return null;
                if (isVariable)
                    variables[segment.Trim('{', '}')] = Uri.UnescapeDataString(pathSegments[i]);
                else if (!segment.Equals(pathSegments[i], StringComparison.OrdinalIgnoreCase))
                    return null;
            }
            return pathSegments.Length == segments.Length ? variables : null;
        }
    }

    internal static class RequestBinder
    {
        /// <summary>The request DTO from the JSON or form body, then the query string and the path variables.</summary>
        public static object Bind(IRequest req, Type requestType, Dictionary<string, string> pathVariables)
        {
            object dto = null;
            var contentType = req.ContentType ?? "";
            if (req.InputStream.Length > 0 && !contentType.Contains("form", StringComparison.OrdinalIgnoreCase))
            {
                using var reader = new StreamReader(req.InputStream, Encoding.UTF8, true, 4096, true);
                var body = reader.ReadToEnd();
                if (!string.IsNullOrWhiteSpace(body))
                    dto = JsonSerializer.DeserializeFromString(body, requestType);
            }
            dto ??= Activator.CreateInstance(requestType);

            foreach (string key in req.FormData)
                SetProperty(dto, key, req.FormData[key]);
            foreach (string key in req.QueryString)
                if (key != null)
                    SetProperty(dto, key, req.QueryString[key]);
            foreach (var variable in pathVariables)
                SetProperty(dto, variable.Key, variable.Value);
            return dto;
        }

        internal static PropertyInfo FindProperty(Type type, string name) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.CanWrite && (p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)
                                                    || (p.GetCustomAttribute<DataMemberAttribute>()?.Name?.Equals(name, StringComparison.OrdinalIgnoreCase) ?? false)));

        private static void SetProperty(object dto, string name, string value)
        {
            var property = FindProperty(dto.GetType(), name);
            if (property == null || value == null)
                return;
            try
            {
                property.SetValue(dto, ConvertValue(value, property.PropertyType));
            }
            catch (Exception e) when (!(e is ArgumentException))
            {
                throw new ArgumentException($"Could not bind '{value}' to {dto.GetType().Name}.{property.Name}", property.Name, e);
            }
        }

        private static object ConvertValue(string value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                return value.Length == 0 ? null : ConvertValue(value, underlying);
            if (type == typeof(string))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, value, true);
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return TypeSerializer.DeserializeFromString(value, type);
        }
    }

    internal class AspNetRequest : IRequest
    {
        private readonly HttpContext context;

        private AspNetRequest(ServiceStackHost host, HttpContext context, byte[] body)
        {
            Host = host;
            this.context = context;
            var request = context.Request;
            Verb = request.Method.ToUpperInvariant();
            PathInfo = request.Path.Value ?? "/";
            AbsoluteUri = $"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}{request.QueryString}";
            ContentType = request.ContentType;
            Headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            foreach (var header in request.Headers)
                Headers.Add(header.Key, header.Value.ToString());
            QueryString = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in request.Query)
                QueryString.Add(pair.Key, pair.Value.ToString());
            FormData = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            if (ContentType != null && ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                foreach (var pair in QueryHelpers.ParseQuery(Encoding.UTF8.GetString(body)))
                    FormData.Add(pair.Key, pair.Value.ToString());
            Cookies = request.Cookies.ToDictionary(c => c.Key, c => c.Value);
            InputStream = new MemoryStream(body, false);
            Response = new AspNetResponse(context);
        }

        public static async Task<AspNetRequest> CreateAsync(ServiceStackHost host, HttpContext context)
        {
            using var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            return new AspNetRequest(host, context, body.ToArray());
        }

        /// <summary>The host serving this request.</summary>
        public ServiceStackHost Host { get; }

        public static ServiceStackHost HostOf(IRequest req) => (req as AspNetRequest)?.Host ?? HostContext.AppHost;

        public string Verb { get; }
        public string PathInfo { get; }
        public string AbsoluteUri { get; }
        public string ContentType { get; }
        public NameValueCollection Headers { get; }
        public NameValueCollection QueryString { get; }
        public NameValueCollection FormData { get; }
        public IDictionary<string, string> Cookies { get; }
        public Stream InputStream { get; }
        public Dictionary<string, object> Items { get; } = new Dictionary<string, object>();
        public IResponse Response { get; }
        public object Dto { get; set; }

        /// <summary>The caller's address; behind a proxy, the one it forwards in X-Forwarded-For / X-Real-IP.</summary>
        public string RemoteIp
        {
            get
            {
                var forwarded = GetHeader("X-Forwarded-For")?.Split(',')[0].Trim();
                if (!string.IsNullOrEmpty(forwarded))
                    return forwarded;
                var realIp = GetHeader("X-Real-IP");
                if (!string.IsNullOrEmpty(realIp))
                    return realIp;
                var address = context.Connection.RemoteIpAddress;
                return address == null ? null : (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
            }
        }

        public string GetHeader(string headerName) => Headers[headerName];

        public override string ToString() => $"{Verb} {AbsoluteUri} from {RemoteIp}";
    }

    internal class AspNetResponse : IResponse
    {
        private readonly HttpContext context;

        public AspNetResponse(HttpContext context)
        {
            this.context = context;
        }

        public int StatusCode
        {
            get => context.Response.StatusCode;
            set => context.Response.StatusCode = value;
        }

        public string StatusDescription { get; set; }

        public string ContentType
        {
            get => context.Response.ContentType;
            set => context.Response.ContentType = value;
        }

        /// <summary>
        /// Output is held in this memory buffer and reaches the client only when FlushAsync runs.
        /// ServiceStack's ASP.NET Core response writes to the response body directly unless its
        /// buffered-stream option is turned on.
        /// </summary>
        public Stream OutputStream { get; } = new MemoryStream();
        public bool IsClosed { get; private set; }

        public void AddHeader(string name, string value) => context.Response.Headers[name] = value;

        public void SetCookie(string name, string value) =>
            context.Response.Cookies.Append(name, value, new CookieOptions { HttpOnly = true, Path = "/" });

        public async Task FlushAsync()
        {
            if (IsClosed)
                return;
            IsClosed = true;
            var reason = context.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpResponseFeature>();
            if (reason != null && StatusDescription != null)
                reason.ReasonPhrase = new string(StatusDescription.Select(c => c < ' ' || c > '~' ? ' ' : c).ToArray());
            var buffer = (MemoryStream)OutputStream;
            if (buffer.Length > 0)
            {
                context.Response.ContentLength = buffer.Length;
                buffer.Position = 0;
                await buffer.CopyToAsync(context.Response.Body);
            }
        }
    }
}
