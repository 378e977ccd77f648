/*
 * Recovers from an expired session and turns request failures into dialogs for the driver.
 * HandleUnauthorized clears the stored session and logs in again with the credentials kept in the
 * app variables. If that works, it replaces the user and reruns the failed request once. If it
 * fails, the login response text decides whether the driver is sent to the login page or the
 * shift-awaiting page, or whether the failure is copied into the original response. The two
 * ShowDialogOnError overloads map a failure reason to a dialog and show nothing for any other
 * reason.
 */
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Driver;
using Miretra.Models.Enums;
using Miretra.Shared.Driver.Interfaces;
using Miretra.Shared.Driver.Vm;
using Miretra.Shared.Interfaces;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Miretra.Shared.Driver.Classes
{
    public class AuthenticationProblemsHandler : IAuthenticationProblemsHandler
    {
        private readonly IDialogAdapter _dialogAdapter;
        private readonly IDriverAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        /// <summary>
        /// Both factories are invoked inside HandleUnauthorized, so the API manager and HTTP helper
        /// are resolved at call time, not when this handler is constructed.
        /// </summary>
        private readonly Func<IApiManager> _apiManagerGetFunction;
        private readonly Func<IHttpHelper> _httpHelperGetFunction;

        public AuthenticationProblemsHandler(IDialogAdapter dialogAdapter,
            IDriverAppVariables appVariables, INavigationAdapter navigationAdapter,
            Func<IApiManager> apiManagerGetFunction, Func<IHttpHelper>  httpHelperGetFunction)
        {
            _dialogAdapter = dialogAdapter;
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _apiManagerGetFunction = apiManagerGetFunction;
            _httpHelperGetFunction = httpHelperGetFunction;
        }

        /// <summary>
        /// Only the no-internet, request-failed and unknown reasons raise a dialog. The last two
        /// append the reason name and HTTP code to the message, e.g. "Failure reason:
        /// FailureUnknown" and "Code: 500" on separate lines.
        /// </summary>
        public async Task ShowDialogOnError(ApiResponse apiResponse)
        {
            if (apiResponse.FailureReason == RequestFailureReason.FailureNoInternet)
            {
                await _dialogAdapter.Show(AppResources.Dialog_NoInternetConnectionTitle,
                    AppResources.Dialog_NoInternetConnectionMessage, AppResources.Ok);
            }
            else if (apiResponse.FailureReason == RequestFailureReason.FailureRequestFailed ||
                     apiResponse.FailureReason == RequestFailureReason.FailureUnknown)
            {
                await _dialogAdapter.Show(AppResources.Dialog_ServerCommunicationProblemTitle,
                    AppResources.Dialog_ServerCommunicationProblemMessage + "\nFailure reason: " +
                    apiResponse.FailureReason + "\nCode: " + apiResponse.Code, AppResources.Ok);
            }
        }

        /// <summary>
        /// Same mapping as the ApiResponse overload, for callers that have only the reason, so no
        /// status code is appended.
        /// </summary>
        public async Task ShowDialogOnError(RequestFailureReason reason)
        {
            if (reason == RequestFailureReason.FailureNoInternet)
            {
                await _dialogAdapter.Show(AppResources.Dialog_NoInternetConnectionTitle,
                    AppResources.Dialog_NoInternetConnectionMessage, AppResources.Ok);
            }
            else if (reason == RequestFailureReason.FailureRequestFailed ||
                     reason == RequestFailureReason.FailureUnknown)
            {
                await _dialogAdapter.Show(AppResources.Dialog_ServerCommunicationProblemTitle,
                    AppResources.Dialog_ServerCommunicationProblemMessage + "\nFailure reason: " +
                    reason, AppResources.Ok);
            }
        }

        public async Task<ApiResponse<T>> HandleUnauthorized<T>(ApiResponse<T> response, Func<Task<ApiResponse<T>>> baseFunction, 
            bool handleBasicFailures)
        {
            _appVariables.User.Session = null;
            var loginResult = await _apiManagerGetFunction.Invoke().Login(null, _appVariables.User.Id, _appVariables.User.Password, _appVariables.User.PushDeviceId, false, true);
            if (loginResult.Success)
            {
                // The stored password and push id are copied onto the login result, so the user
                // that replaces the old one still carries them for later relogins.
                loginResult.Content.LoggedIn = true;
                loginResult.Content.Password = _appVariables.User.Password;
                loginResult.Content.PushDeviceId = _appVariables.User.PushDeviceId;
                _appVariables.User = loginResult.Content;

                // The original call is retried exactly once; if it comes back unauthorized again,
                // that response is returned as is.
                response = await baseFunction.Invoke();
            }
            else
            {
                // Any of these server messages is treated as a sign that the stored credentials
                // are no longer valid.
                var isCredentialsChangedResponse = loginResult.RawContent != null &&
                                                   (loginResult.RawContent.Contains("Access denied for non-logged users") ||
                                                    loginResult.RawContent.Contains("Invalid login or password") ||
                                                    loginResult.RawContent.Contains("Wrong authentication data") ||
                                                    loginResult.RawContent.Contains("User not found"));
                if (isCredentialsChangedResponse)
                {
                    // Because of the LoggedIn check, only the first failing request after the
                    // credentials change shows the dialog and navigates. The reset user has
                    // LoggedIn false, so later failures pass through silently.
                    if (_appVariables.User.LoggedIn)
                    {
                        _appVariables.User = new User {LoggedIn = false};
                        await _dialogAdapter.Show(AppResources.Dialog_CredentialsChangedTitle,
                            AppResources.Dialog_CredentialsChangedMessage, AppResources.Ok);
                        _navigationAdapter.ClearBackStack();
                        _navigationAdapter.Navigate(PageName.LoginPage);
                    }
                }
                else if (loginResult.Code == HttpStatusCode.Unauthorized && loginResult.RawContent != null && loginResult.RawContent.Contains("User account is not activated."))
                {
                    // Navigation is skipped when the shift-awaiting view model already reports
                    // waiting, so repeated failures don't push the page again.
                    if (!SimpleIoc.Default.GetInstance<ShiftAwaitingVm>().AwaitingForShift)
                    {
                        _navigationAdapter.Navigate(PageName.ShiftAwaitingPage);
                    }
                }
                else
                {
                    // For any other login failure, the login outcome overwrites the original
                    // response so the caller sees why recovery failed. In the two branches above,
                    // the original response is returned unchanged.
                    response.Code = loginResult.Code;
                    response.RawContent = loginResult.RawContent;
                    response.FailureReason = loginResult.FailureReason;
                    response.Success = loginResult.Success;

                    if (handleBasicFailures)
                    {
                        await _httpHelperGetFunction.Invoke().HandleBasicFailures(response);
                    }
                }
            }

            return response;
        }
    }
}
