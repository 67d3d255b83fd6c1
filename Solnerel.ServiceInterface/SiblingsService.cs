/*
 * Handles requests exchanged between sibling devices: replacing or clearing the stored siblings
 * list, logging a user in or out from Basic authentication credentials, and putting attached
 * monitors into or out of power saving. The same request DTO serves two verbs, with Post setting a
 * state and Delete clearing or reversing it. Every handler passes its work to the shared
 * ServicesHelper. The siblings and monitor handlers log unexpected exceptions and return null,
 * while the login and logout handlers have no catch, so their exceptions go to ServiceStack's own
 * error handling.
 */
using System;
using System.Linq;
using AppAndDevice;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using ServiceStack;
using ServiceStack.Host;
using Utilities.Device;
using Utilities.Internal.Shared;
using Log = AppAndDevice.LoggerExt;

namespace Solnerel.ServiceInterface
{
    public class SiblingsService : Service
    {
        private static readonly Log Log = new Log(NLog.LogManager.GetCurrentClassLogger());
        /// <summary>
        /// Shared helper instance used by every handler for sibling lists, remote login and monitor
        /// power state.
        /// </summary>
        private static readonly ServicesHelper ServicesHelper = ServicesHelper.Instance;

        /// <summary>
        /// Replaces the list of siblings in OobeSettings or in VisionViewerSettings
        /// </summary>
        /// <param name="request"> The request containing the siblings list to be replaced</param>
        /// <returns> New siblings list,
        ///  Result.Success when operation successful, Result.Error otherwise</returns>
        [Authenticate]
        [RequiredRole("Admin")]
        public object Post(UpdateSiblingsRequest request)
        {
            try
            {
                // The request's siblings list is passed as given, together with SiblingsType to
                // select which stored list is replaced.
                return new ResultResponse
                {
                    Result = ServicesHelper.ReplaceSiblings(request.SiblingsType, request.Siblings)
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Removes the list of siblings in OobeSettings or in VisionViewerSettings
        /// </summary>
        /// <param name="request"> The request containing the siblings to remove</param>
        /// <returns> Result.Success when operation successful, Result.Error otherwise</returns>
        [Authenticate]
        [RequiredRole("Admin")]
        public object Delete(UpdateSiblingsRequest request)
        {
            try
            {
                // Clearing reuses the replace call with a null list for the given SiblingsType.
                return new ResultResponse
                {
                    Result = ServicesHelper.ReplaceSiblings(request.SiblingsType, null)
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Attempts to authenticate the user in the request (using base authentication header).
        /// Success means that the user is logged in on the address 
        /// described with the host name flaged (request: "Host: host name").
        /// Subscribe for log out notification (middle of Authorized header: 
        /// "Authorized: Basic http://host name/ base64(user name:password))
        /// The success of the operation determine whether the new client 
        /// will be able to login with a different user by passing the current password.
        /// </summary>
        /// <param name="request">The request to execute. Must specify the name of the host who tries to login.</param>
        /// <returns>Remote login response object</returns>
        [Authenticate]
        public object Post(RemoteLoginFromSiblingRequest request)
        {
            // Credentials come from the Basic authentication header of the current request, not
            // from the request DTO.
            var userNamePassword = HttpRequestAuthentication.GetBasicAuthUserAndPassword(Request);
            var response = new RemoteLoginResponse();

            // A missing header yields an UnAuthorized result in a normal reply rather than an HTTP
            // error.
            if (!userNamePassword.HasValue)
            {
                response.Result = new Result(ResultValue.UnAuthorized, "RemoteLogin",
                    "Basic authentication headers is null");
                return response;
            }

            var username = userNamePassword.Value.Key;
            var password = userNamePassword.Value.Value;
            // Stays empty unless the user name is recognised as a domain user.
            var domain = string.Empty;

            // Handle both type of user name fragment
            if (ADUtils.IsDomainUser(username))
            {
                domain = ADUtils.DomainNameFragment(username);
                username = ADUtils.UserNameFragment(username);
            }

            // The password goes to the helper with CredentialsDetails.Crypted.
            response.Result =
                ServicesHelper.RemoteLoginUser(domain, username, password, CredentialsDetails.Crypted);

            return response;
        }

        /// <summary>
        /// Logs the specified remote user - implemented logout on supporting slave devices (tx)
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns> Result is Success if operation successful, Unauthorized otherwise
        /// and in case of error error rawdata is also filled</returns>
        [Authenticate]
        public object Delete(RemoteLoginFromSiblingRequest request)
        {
            // Same header parsing as login; only the user name is used, so the password in the
            // header is ignored.
            var userNamePassword = HttpRequestAuthentication.GetBasicAuthUserAndPassword(Request);
            var response = new RemoteLoginResponse();

            if (!userNamePassword.HasValue)
            {
                // The reply carries RemoteLogout as its operation name, so the two verbs can be
                // told apart in the result.
                response.Result = new Result(ResultValue.UnAuthorized, "RemoteLogout",
                    "Basic authentication headers is null");
                return response;
            }

            var username = userNamePassword.Value.Key;
            var domain = string.Empty;

            // Handle both type of user name fragment
            if (ADUtils.IsDomainUser(username))
            {
                domain = ADUtils.DomainNameFragment(username);
                username = ADUtils.UserNameFragment(username);
            }

            // Logout passes CredentialsDetails.NoPassword, since no password is handed to the
            // helper.
            response.Result = ServicesHelper.RemoteUserLogout(domain, username, CredentialsDetails.NoPassword);

            return response;
        }

        /// <summary>
        /// Remotely sleeps/wakes all the monitors that are attached to this device.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The result response</returns>
        [Authenticate]
        public object Post(RemoteMonitorsPowerSavingsFromSiblingsRequest request)
        {
            try
            {
                // Post passes true and Delete below passes false to the same helper call; the HTTP
                // verb alone picks the monitor state.
                return new ResultResponse
                {
                    Result = ServicesHelper.SetMonitorsPowerSavingState(true)
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Remotely sleeps/wakes all the monitors that are attached to this device.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The result response</returns>
        [Authenticate]
        public object Delete(RemoteMonitorsPowerSavingsFromSiblingsRequest request)
        {
            try
            {
                // The false value reverses the state set by the Post handler.
                return new ResultResponse
                {
                    Result = ServicesHelper.SetMonitorsPowerSavingState(false)
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }
    }
}
