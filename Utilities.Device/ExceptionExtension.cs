/*
 * Converts exceptions from web calls into error AggregateResults, adding an LDAP
 * invalid-credentials detail when a 401 or 403 response carries the InvalidCredentials code, and
 * lets callers test for that case.
 */
using Solnerel.Types;
using ServiceStack;
using System;
using System.Diagnostics.Contracts;
using System.Net;
using System.Runtime.CompilerServices;

namespace Utilities.Device
{
    public static class ExceptionExtension
    {
        private const string InvalidCredentials = "49";
        private const string InvalidCredentialsString = "LDAP: Invalid credentials";

        /// <summary>
        /// Every path returns ResultValue.Error and only the detail text differs; callSite defaults
        /// to the caller's member name.
        /// </summary>
        public static AggregateResult WebExceptionToAggregateResult(this Exception exception, [CallerMemberName] string callSite = "")
        {
            // For HttpWebResponse errors the code is read from the status description, e.g. 403
            // with description "49" gets the detail.
            if (exception is WebException webException && webException.Response is HttpWebResponse response)
            {
                if (((response.StatusCode == HttpStatusCode.Unauthorized) || (response.StatusCode == HttpStatusCode.Forbidden)) &&
                    (response.StatusDescription == InvalidCredentials))
                {
                    return new AggregateResult(ResultValue.Error, callSite, InvalidCredentialsString);
                }
            }
            else if (exception is WebServiceException webServiceException)
            {
                // ServiceStack errors carry the code in ErrorMessage instead.
                if ((webServiceException.StatusCode == 401) || (webServiceException.StatusCode == 403))
                {
                    if (webServiceException.ErrorMessage == InvalidCredentials)
                    {
                        return new AggregateResult(ResultValue.Error, callSite, InvalidCredentialsString);
                    }
                }
            }

            // Reached for null, other exception types or any non-matching status or code.
            return new AggregateResult(ResultValue.Error, callSite);
        }

        public static bool AreLdapInvalidCredentialsException(this Exception exception, [CallerMemberName] string callSite = "")
        {
            // A null Details counts as false.
            return WebExceptionToAggregateResult(exception).Details?.Contains(InvalidCredentialsString) ?? false;
        }
    }
}
