/*
 * Base for REST clients that talk to one server through ServiceStack request DTOs. The public Get,
 * Put, Post, Patch and Delete methods, both sync and async, only choose the HTTP verb. They pass
 * the DTO and timeout to the abstract Send and SendAsync that subclasses implement.
 * HandleWebServiceException logs failures using the server address kept in UriString, and
 * AwaitAndCatcheException runs a task so that any exception is logged instead of thrown.
 * ValidateRemoteCertificate is a static callback shaped like RemoteCertificateValidationCallback
 * that decides which TLS certificates are accepted.
 */
using System;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;

using ServiceStack;

namespace KVMClient.Internal
{
    internal abstract class RestWebServiceClientBase : IRestWebServiceClient
    {
        /// <summary>
        /// Process-wide switch. Once the chain inspection below throws NotImplementedException, it
        /// is cleared for good and every later chain error goes through the subject check instead.
        /// </summary>
        private static bool remoteCertificateChainErrorsImplemented = true;
        protected string UriString { get; private set; } = string.Empty;

        public RestWebServiceClientBase(Uri uri, System.Net.IWebProxy proxy)
        {
            this.UriString = uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);
            this.Proxy = proxy;
        }

        protected abstract ILogger Logger { get; }

        /// <inheritdoc/>
        public string UserName { get; set; }

        /// <inheritdoc/>
        public virtual string Password { get; set; }

        /// <inheritdoc/>
        public virtual System.Net.IWebProxy Proxy { get; set; }

        protected abstract Task<TResponse> SendAsync<TResponse>(
            string method,
            IReturn<TResponse> requestDto,
            CancellationToken cancellationToken,
            TimeSpan? timeout);

        protected abstract TResponse Send<TResponse>(
            string method,
            IReturn<TResponse> requestDto,
            TimeSpan? timeout);

        public static bool ValidateRemoteCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // With no policy errors the certificate is accepted without further checks.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // The chain path is taken only when chain errors are flagged; a name mismatch alone
            // skips it.
            if (remoteCertificateChainErrorsImplemented && sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
            {
                try
                {
                    if (chain?.ChainStatus != null)
                    {
                        // These are the only chain problems tolerated: a certificate outside its
                        // validity period and a root not in the trust store.
                        var allowedStatus = X509ChainStatusFlags.NotTimeValid
                                            | X509ChainStatusFlags.UntrustedRoot;

                        foreach (var chainStatus in chain.ChainStatus)
                        {
                            // Any status entry rejects the certificate unless the certificate is
                            // its own issuer and the entry has no flags beyond the two allowed
                            // ones. With an empty ChainStatus the loop never runs and the
                            // certificate is accepted.
                            if (certificate.Subject != certificate.Issuer || (chainStatus.Status & ~allowedStatus) != 0)
                            {
                                return false;
                            }
                        }

                        // Accepting here returns before the name-mismatch check below, even when
                        // that flag is also set.
                        return true;
                    }
                }
                catch (NotImplementedException)
                {
                    remoteCertificateChainErrorsImplemented = false;
                }
            }

            // Reached with a name mismatch, or with chain errors once the switch is off. A null
            // ChainStatus with the switch still on passes only if a name mismatch is also flagged.
            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch)
                || (!remoteCertificateChainErrorsImplemented && sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors)))
            {
                return ValidateCertificateSubject(certificate);
            }

            // Any other combination, such as RemoteCertificateNotAvailable alone, is rejected.
            return false;
        }

        public TResponse Put<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout)
        {
            // The five synchronous verbs differ only in the method string handed to Send.
            return this.Send("PUT", requestDto, timeout);
        }

        public TResponse Post<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout)
        {
            return this.Send("POST", requestDto, timeout);
        }

        public TResponse Patch<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout)
        {
            return this.Send("PATCH", requestDto, timeout);
        }

        public TResponse Delete<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout)
        {
            return this.Send("DELETE", requestDto, timeout);
        }

        public TResponse Get<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout)
        {
            return this.Send("GET", requestDto, timeout);
        }

        public async Task<TResponse> PutAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout)
        {
            // The async verbs do the same through SendAsync, passing the cancellation token and
            // timeout straight through.
            return await this.SendAsync("PUT", requestDto, cancellationToken, timeout).ConfigureAwait(false);
        }

        public async Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout)
        {
            return await this.SendAsync("POST", requestDto, cancellationToken, timeout).ConfigureAwait(false);
        }

        public async Task<TResponse> PatchAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout)
        {
            return await this.SendAsync("PATCH", requestDto, cancellationToken, timeout).ConfigureAwait(false);
        }

        public async Task<TResponse> DeleteAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout)
        {
            return await this.SendAsync("DELETE", requestDto, cancellationToken, timeout).ConfigureAwait(false);
        }

        public async Task<TResponse> GetAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout)
        {
            return await this.SendAsync("GET", requestDto, cancellationToken, timeout).ConfigureAwait(false);
        }

        /// <summary>
        /// Only logs: it always returns true and never rethrows. A SerializationException is
        /// skipped entirely, and exceptions that are neither WebException nor WebServiceException
        /// log nothing here.
        /// </summary>
        protected bool HandleWebServiceException(string operation, Exception ex)
        {
            var webEx = ex as System.Net.WebException;
            var serviceEx = ex as WebServiceException;

            if (!(ex is System.Runtime.Serialization.SerializationException))
            {
                if (webEx != null)
                {
                    // Null when the failure produced no HTTP response, so a ProtocolError without
                    // one logs nothing.
                    var webResponse = webEx.Response as System.Net.HttpWebResponse;

                    switch (webEx.Status)
                    {
                        case System.Net.WebExceptionStatus.ConnectFailure:
                            Logger.WarnFormat("{0}{1}[Web-Request] HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, this.UriString, "Connect failure");
                            break;
                        case System.Net.WebExceptionStatus.NameResolutionFailure:
                            Logger.WarnFormat("{0}{1}[Web-Request] HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, this.UriString, "Name resolution failure");
                            break;
                        case System.Net.WebExceptionStatus.Timeout:
                            Logger.WarnFormat("{0}{1}[Web-Request] HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, this.UriString, "Timeout");
                            break;
                        case System.Net.WebExceptionStatus.RequestCanceled:
                            Logger.WarnFormat("{0}{1}[Web-Request] HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, this.UriString, "Request Canceled");
                            break;
                        case System.Net.WebExceptionStatus.ProtocolError:
                            if (webResponse != null)
                            {
                                if (webResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                                {
                                    Logger.WarnFormat("{0}{1}[Web-Request] HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, this.UriString, "Protocol error: Access denied (HTTP status 401)");
                                }
                                else
                                {
                                    // For statuses other than 401, the whole response object is
                                    // passed as the format argument.
                                    Logger.WarnFormat("{0}{1}[Web-Request] HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, this.UriString, webResponse);
                                }
                            }

                            break;
                        default:
                            Logger.WarnFormat("{0}{1}[Web-Request] HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, this.UriString, webEx.Status);
                            break;
                    }
                }
                else if (serviceEx != null)
                {
                    // The status is an int here. 401 and 503 get fixed texts, and any other code
                    // is logged with its description, e.g. "404 (Not Found)".
                    switch (serviceEx.StatusCode)
                    {
                        case 401:
                            Logger.WarnFormat("{0}{1}[Web-Request] HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, this.UriString, "Access denied (HTTP status 401)");
                            break;
                        case 503:
                            Logger.WarnFormat("{0}{1}[Web-Request] HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, this.UriString, "Service unavailable (HTTP status 503)");
                            break;
                        default:
                            Logger.WarnFormat("{0}{1}[Web-Request] HTTP {2} at {3} caused {4}", Logger.GetCallSite("HandleWebServiceException"), Logger.Separator, operation, this.UriString, $"{serviceEx.StatusCode} ({serviceEx.StatusDescription})");
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Swallows every exception from the task, including cancellation, so the returned task
        /// always completes normally.
        /// </summary>
        protected async Task AwaitAndCatcheException(string method, Task taskToWrap)
        {
            try
            {
                await taskToWrap.ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                this.HandleWebServiceException(method, ex);
                // Exceptions the handler does not describe, including SerializationException, are
                // logged in full here.
                if (!(ex is System.Net.WebException) && !(ex is WebServiceException))
                {
                    this.Logger.Warn(ex);
                }
            }
        }

        private static bool ValidateCertificateSubject(X509Certificate certificate)
        {
            // A null certificate or subject becomes an empty string and is rejected.
            var certSubject = certificate?.Subject?.ToUpperInvariant() ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(certSubject))
            {
                // Contains is ordinal and the subject is upper-cased, so the fixed marker text
                // matches whatever case the certificate used.
                var validMatroxSelfCertificate = certSubject.Contains("MATROX");
                // The configured alternate string is compared as given against the upper-cased
                // subject, so it matches only where its letters are upper case. An empty or blank
                // setting is ignored.
                var alternateValidCertificate = !string.IsNullOrWhiteSpace(UnitAccess.Instance.AlternateCertificateValidationString) &&
                                                certSubject.Contains(UnitAccess.Instance.AlternateCertificateValidationString);

                return validMatroxSelfCertificate || alternateValidCertificate;
            }

            return false;
        }
    }
}
