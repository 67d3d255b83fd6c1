// Stand-in for ServiceStack's service clients (not served by NuGet), written from their callers: the
// keep-alive, the KVM client, the login and the command host send request DTOs with JsonServiceClient or
// JsonHttpClient; the URL comes from the DTO's [Route] for the verb, bodies and responses are JSON
// (ServiceStack.Text), an HTTP error comes back as a WebServiceException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack.Text;

namespace ServiceStack
{
    public class WebServiceException : Exception
    {
        public WebServiceException(string message) : base(message) { }
        public WebServiceException(string message, Exception innerException) : base(message, innerException) { }

        public int StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public string ResponseBody { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
        public string ErrorCode => ResponseStatus?.ErrorCode ?? StatusDescription;
        public string ErrorMessage => ResponseStatus?.Message;

        internal static WebServiceException From(int statusCode, string statusDescription, string body, Exception inner)
        {
            ResponseStatus status = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(body))
                    status = JsonSerializer.DeserializeFromString<ErrorResponse>(body)?.ResponseStatus;
            }
            catch (Exception)
            {
                // A body that is not a ServiceStack error stays in ResponseBody.
            }
            return new WebServiceException(status?.Message ?? statusDescription, inner)
            {
                StatusCode = statusCode,
                StatusDescription = statusDescription,
                ResponseBody = body,
                ResponseStatus = status,
            };
        }
    }

    /// <summary>The relative URL of a request DTO for a verb, from its [Route]s (else /json/reply/{Name}).</summary>
    internal static class ClientUrl
    {
        public static string For(object dto, string verb, bool withQueryString)
        {
            var type = dto.GetType();
            var values = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                             .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<IgnoreDataMemberAttribute>() == null)
                             .Select(p => (Property: p, Value: p.GetValue(dto)))
                             .Where(x => x.Value != null)
                             .ToList();
            var best = type.GetCustomAttributes<RouteAttribute>(true)
                           .Select(r => new RestRoute(type, r.Path, r.Verbs))
                           .Where(r => r.AllowsVerb(verb))
                           .Select(r => (Route: r, Vars: RestRoute.Variables(r.Path).ToList()))
                           .Where(r => r.Vars.All(v => values.Any(x => x.Property.Name.Equals(v, StringComparison.OrdinalIgnoreCase))))
                           .OrderByDescending(r => r.Vars.Count).ThenByDescending(r => r.Route.Score)
                           .FirstOrDefault();

            string path;
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (best.Route == null)
            {
                path = "/json/reply/" + type.Name;
            }
            else
            {
                var segments = RestRoute.Split(best.Route.Path).Select(segment =>
                {
                    if (!segment.StartsWith("{"))
                        return segment;
                    var name = segment.Trim('{', '}', '*');
                    used.Add(name);
                    var value = ToText(values.First(x => x.Property.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Value);
                    return segment.EndsWith("*}") ? string.Join("/", value.Split('/').Select(Uri.EscapeDataString)) : Uri.EscapeDataString(value);
                });
                path = "/" + string.Join("/", segments);
            }
            if (!withQueryString)
                return path;
            var query = values.Where(x => !used.Contains(x.Property.Name))
                              .Select(x => Uri.EscapeDataString(x.Property.GetCustomAttribute<DataMemberAttribute>()?.Name ?? x.Property.Name)
                                           + "=" + Uri.EscapeDataString(ToText(x.Value)))
                              .ToList();
            return query.Count == 0 ? path : path + "?" + string.Join("&", query);
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case string s: return s;
                case Enum e: return e.ToString();
                case IFormattable f when value.GetType().IsPrimitive || value is decimal: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return TypeSerializer.SerializeToString(value, value.GetType());
            }
        }

        public static string Combine(string baseUri, string relative) => baseUri.TrimEnd('/') + relative;

        public static string BasicAuthHeader(string userName, string password) =>
            "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));

        public static TResponse Deserialize<TResponse>(string body) =>
            string.IsNullOrWhiteSpace(body) ? default : JsonSerializer.DeserializeFromString<TResponse>(body);
    }

    /// <summary>JSON client over HttpWebRequest (RequestFilter sees each HttpWebRequest).</summary>
    public class JsonServiceClient : IDisposable
    {
        public JsonServiceClient() { }

        public JsonServiceClient(string baseUri)
        {
            BaseUri = baseUri;
        }

        public string BaseUri { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool AlwaysSendBasicAuthHeader { get; set; }
        public TimeSpan? Timeout { get; set; }
        public IWebProxy Proxy { get; set; }
        public Action<HttpWebRequest> RequestFilter { get; set; }
        public CookieContainer CookieContainer { get; set; } = new CookieContainer();
        /// <summary>
        /// This property and HandleCallbackOnUiThread are stored but never read in this stub,
        /// unlike ServiceStack, where they decide whether async calls capture the caller's
        /// synchronization context and run their callbacks on the UI thread.
        /// </summary>
        public bool CaptureSynchronizationContext { get; set; }
        public bool HandleCallbackOnUiThread { get; set; }

        public TResponse Get<TResponse>(IReturn<TResponse> requestDto) => Send<TResponse>("GET", requestDto);
        public TResponse Delete<TResponse>(IReturn<TResponse> requestDto) => Send<TResponse>("DELETE", requestDto);
        public TResponse Post<TResponse>(IReturn<TResponse> requestDto) => Send<TResponse>("POST", requestDto);
        public TResponse Put<TResponse>(IReturn<TResponse> requestDto) => Send<TResponse>("PUT", requestDto);
        public TResponse Patch<TResponse>(IReturn<TResponse> requestDto) => Send<TResponse>("PATCH", requestDto);

        public Task<TResponse> GetAsync<TResponse>(IReturn<TResponse> requestDto) => Task.Run(() => Get(requestDto));
        public Task<TResponse> DeleteAsync<TResponse>(IReturn<TResponse> requestDto) => Task.Run(() => Delete(requestDto));
        public Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> requestDto) => Task.Run(() => Post(requestDto));
        public Task<TResponse> PutAsync<TResponse>(IReturn<TResponse> requestDto) => Task.Run(() => Put(requestDto));
        public Task<TResponse> PatchAsync<TResponse>(IReturn<TResponse> requestDto) => Task.Run(() => Patch(requestDto));

        public TResponse Send<TResponse>(string httpMethod, object requestDto)
        {
            bool hasBody = httpMethod != "GET" && httpMethod != "DELETE";
            var url = ClientUrl.Combine(BaseUri, ClientUrl.For(requestDto, httpMethod, !hasBody));
            try
            {
                return Send<TResponse>(httpMethod, url, hasBody ? JsonSerializer.SerializeToString(requestDto, requestDto.GetType()) : null,
                                       AlwaysSendBasicAuthHeader);
            }
            catch (WebException e) when (e.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.Unauthorized
                                         && !AlwaysSendBasicAuthHeader && UserName != null)
            {
                // Challenge answered: the same request again with the credentials.
                response.Dispose();
                return Send<TResponse>(httpMethod, url, hasBody ? JsonSerializer.SerializeToString(requestDto, requestDto.GetType()) : null, true);
            }
        }

        private TResponse Send<TResponse>(string httpMethod, string url, string body, bool sendCredentials)
        {
#pragma warning disable SYSLIB0014 // HttpWebRequest is what the callers' RequestFilter works on.
            var request = (HttpWebRequest)WebRequest.Create(url);
#pragma warning restore SYSLIB0014
            request.Method = httpMethod;
            request.Accept = "application/json";
            request.CookieContainer = CookieContainer;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (Proxy != null)
                request.Proxy = Proxy;
            if (Timeout.HasValue)
                request.Timeout = request.ReadWriteTimeout = (int)Timeout.Value.TotalMilliseconds;
            if (sendCredentials && UserName != null)
                request.Headers[HttpRequestHeader.Authorization] = ClientUrl.BasicAuthHeader(UserName, Password);
            RequestFilter?.Invoke(request);
            if (body != null)
            {
                request.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.Length;
                using var stream = request.GetRequestStream();
                stream.Write(bytes, 0, bytes.Length);
            }
            try
            {
                using var response = (HttpWebResponse)request.GetResponse();
                using var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                return ClientUrl.Deserialize<TResponse>(reader.ReadToEnd());
            }
            catch (WebException e) when (e.Response is HttpWebResponse response
                                         && !(response.StatusCode == HttpStatusCode.Unauthorized && !sendCredentials && UserName != null))
            {
                string errorBody;
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    errorBody = reader.ReadToEnd();
                throw WebServiceException.From((int)response.StatusCode, response.StatusDescription, errorBody, e);
            }
        }

        public void Dispose() { }
    }

    /// <summary>JSON client over HttpClient.</summary>
    public class JsonHttpClient : IDisposable
    {
        private HttpClient httpClient;
        private CancellationTokenSource cancellation = new CancellationTokenSource();

        public JsonHttpClient() { }

        public JsonHttpClient(string baseUri)
        {
            BaseUri = baseUri;
        }

        public string BaseUri { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool AlwaysSendBasicAuthHeader { get; set; }
        public TimeSpan? Timeout { get; set; }
        public HttpMessageHandler HttpMessageHandler { get; set; }
        public Action<HttpRequestMessage> RequestFilter { get; set; }

        public HttpClient GetHttpClient()
        {
            if (httpClient != null)
                return httpClient;
            var handler = HttpMessageHandler ?? new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
            httpClient = new HttpClient(handler, HttpMessageHandler == null) { BaseAddress = new Uri(BaseUri) };
            if (Timeout.HasValue)
                httpClient.Timeout = Timeout.Value;
            return httpClient;
        }

        public TResponse Get<TResponse>(IReturn<TResponse> requestDto) => GetAsync(requestDto).GetAwaiter().GetResult();
        public TResponse Delete<TResponse>(IReturn<TResponse> requestDto) => DeleteAsync(requestDto).GetAwaiter().GetResult();
        public TResponse Post<TResponse>(IReturn<TResponse> requestDto) => PostAsync(requestDto).GetAwaiter().GetResult();
        public TResponse Put<TResponse>(IReturn<TResponse> requestDto) => PutAsync(requestDto).GetAwaiter().GetResult();
        public TResponse Patch<TResponse>(IReturn<TResponse> requestDto) => PatchAsync(requestDto).GetAwaiter().GetResult();

        public Task<TResponse> GetAsync<TResponse>(IReturn<TResponse> requestDto) => SendAsync<TResponse>("GET", requestDto);
        public Task<TResponse> DeleteAsync<TResponse>(IReturn<TResponse> requestDto) => SendAsync<TResponse>("DELETE", requestDto);
        public Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> requestDto) => SendAsync<TResponse>("POST", requestDto);
        public Task<TResponse> PutAsync<TResponse>(IReturn<TResponse> requestDto) => SendAsync<TResponse>("PUT", requestDto);
        public Task<TResponse> PatchAsync<TResponse>(IReturn<TResponse> requestDto) => SendAsync<TResponse>("PATCH", requestDto);

        /// <summary>Cancels the requests under way.</summary>
        public void CancelAsync()
        {
            var old = Interlocked.Exchange(ref cancellation, new CancellationTokenSource());
            old.Cancel();
            old.Dispose();
        }

        public async Task<TResponse> SendAsync<TResponse>(string httpMethod, object requestDto)
        {
            bool hasBody = httpMethod != "GET" && httpMethod != "DELETE";
            var url = ClientUrl.For(requestDto, httpMethod, !hasBody).TrimStart('/');
            var body = hasBody ? JsonSerializer.SerializeToString(requestDto, requestDto.GetType()) : null;
            var response = await SendAsync(httpMethod, url, body, AlwaysSendBasicAuthHeader).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.Unauthorized && !AlwaysSendBasicAuthHeader && UserName != null)
            {
                response.Dispose();
                response = await SendAsync(httpMethod, url, body, true).ConfigureAwait(false);
            }
            using (response)
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw WebServiceException.From((int)response.StatusCode, response.ReasonPhrase, text, null);
                return ClientUrl.Deserialize<TResponse>(text);
            }
        }

        private Task<HttpResponseMessage> SendAsync(string httpMethod, string url, string body, bool sendCredentials)
        {
            var request = new HttpRequestMessage(new HttpMethod(httpMethod), url);
            request.Headers.Accept.ParseAdd("application/json");
            if (sendCredentials && UserName != null)
                request.Headers.TryAddWithoutValidation("Authorization", ClientUrl.BasicAuthHeader(UserName, Password));
            if (body != null)
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            RequestFilter?.Invoke(request);
            return GetHttpClient().SendAsync(request, cancellation.Token);
        }

        public void Dispose()
        {
            httpClient?.Dispose();
            httpClient = null;
            cancellation.Dispose();
        }
    }
}
