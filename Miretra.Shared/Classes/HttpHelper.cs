/*
 * Builds the preconfigured HttpClient for API calls and turns each request's outcome into an
 * ApiResponse with a success flag and a failure reason. CheckForFailures awaits the request,
 * classifies the status code or the exception, and logs unexpected cases through the events
 * adapter. InvokeAdditionalActionsIfNeeeded then applies follow-up steps in order. It passes 401
 * responses to the authentication handler, retries a LocallyCached failure once after two seconds,
 * and otherwise shows an error dialog through HandleBasicFailures. The instance fields for dialog
 * and retry state are shared by every call on the same instance.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Enums;
using Miretra.Shared.Interfaces;
using ModernHttpClient;
using Newtonsoft.Json;

namespace Miretra.Shared.Classes
{
    public class HttpHelper : IHttpHelper
    {
        private readonly IAppCenterEventAdapter _eventsAdapter;
        private readonly ILanguageAdapter _languageAdapter;
        private readonly IAppVariables _appVariables;
        private readonly IDeviceInfoAdapter _deviceInfoAdapter;
        private readonly IAuthenticationProblemsHandler _authenticationProblemsHandler;

        /// <summary>
        /// True while an error dialog is being awaited; failures arriving meanwhile are returned
        /// without opening a second dialog.
        /// </summary>
        private bool _presentingFailure;
        /// <summary>
        /// Counts a retry in progress; the check against 1 allows one automatic retry, and the
        /// count goes back to 0 once that retry returns.
        /// </summary>
        private int _retryAmmount;

        public HttpHelper(IAppCenterEventAdapter eventsAdapter, ILanguageAdapter languageAdapter, IAppVariables appVariables,
            IDeviceInfoAdapter deviceInfoAdapter, IAuthenticationProblemsHandler authenticationProblemsHandler)
        {
            _eventsAdapter = eventsAdapter;
            _languageAdapter = languageAdapter;
            _appVariables = appVariables;
            _deviceInfoAdapter = deviceInfoAdapter;
            _authenticationProblemsHandler = authenticationProblemsHandler;
        }

        /// <summary>
        /// Creates a new handler and client on every call. The session and deviceId headers are
        /// added only when their values are non-empty.
        /// </summary>
        public HttpClient GetConfiguredClient(string session, string pushDeviceId)
        {
            // Redirects are followed and no proxy is used.
            var handler = new NativeMessageHandler
            {
                AllowAutoRedirect = true,
                Proxy = null,
                UseProxy = false
            };

            var configuredClient = new HttpClient(handler);

            // TryAddWithoutValidation adds headers without format checks and does not throw on
            // unusual values.
            configuredClient.DefaultRequestHeaders.TryAddWithoutValidation("Ocp-Apim-Subscription-Key", _appVariables.ApiSubscriptionKey);
            // Sends the current language enum's name in lower case.
            configuredClient.DefaultRequestHeaders.TryAddWithoutValidation("language", _languageAdapter.CurrentLanguage.ToString().ToLower());
            configuredClient.DefaultRequestHeaders.TryAddWithoutValidation("platform", _deviceInfoAdapter.Os);
            if (!string.IsNullOrEmpty(session))
            {
                configuredClient.DefaultRequestHeaders.TryAddWithoutValidation("session", session);
            }

            if (!string.IsNullOrEmpty(pushDeviceId))
            {
                configuredClient.DefaultRequestHeaders.TryAddWithoutValidation("deviceId", pushDeviceId);
            }

            // Relative request URIs resolve against this base; new Uri throws if ApiUrl is not an
            // absolute URI.
            configuredClient.BaseAddress = new Uri(_appVariables.ApiUrl);

            // When this expires, HttpClient throws TaskCanceledException, which CheckForFailures
            // reports as LocallyCached.
            configuredClient.Timeout = TimeSpan.FromSeconds(30);

            return configuredClient;
        }

        /// <summary>
        /// Reports outcomes through the returned object instead of throwing, because each exception
        /// type is caught below. The caller parameter is filled in by the compiler with the calling
        /// member's name.
        /// </summary>
        public async Task<ApiResponse<T>> CheckForFailures<T>(Task<HttpResponseMessage> requestTask, HttpStatusCode expectedSuccessStatusCode = HttpStatusCode.OK, [System.Runtime.CompilerServices.CallerMemberName]string caller = null)
        {
            // Starts as a failure so that only the expected-status branch can set Success.
            var apiResponse = new ApiResponse<T>() { Success = false };

            try
            {
                var result = await requestTask;

                // The body is read before the status check so RawContent is kept for failed
                // responses too.
                var strResult = await result.Content.ReadAsStringAsync();

                apiResponse.Code = result.StatusCode;
                apiResponse.RawContent = strResult;

                // Only the exact expected code counts as success; with the default OK, a 201
                // Created falls to the last branch and becomes LocallyCached.
                if (result.StatusCode == expectedSuccessStatusCode)
                {
                    // A body that does not fit T throws JsonSerializationException, caught below
                    // as UnexpectedResponse. Malformed JSON throws JsonReaderException instead,
                    // which falls to the general catch.
                    apiResponse.Content = JsonConvert.DeserializeObject<T>(strResult);
                    apiResponse.Success = true;

                }
                else if (new HttpStatusCode[] { HttpStatusCode.NotFound, HttpStatusCode.InternalServerError, HttpStatusCode.BadRequest, HttpStatusCode.ServiceUnavailable, HttpStatusCode.BadGateway}.Contains(result.StatusCode))
                {
                    // Covers 404, 500, 400, 503 and 502; they are logged under the ShowAlert
                    // category and marked LocallyCached, which makes them eligible for the single
                    // retry.
                    apiResponse.FailureReason = RequestFailureReason.LocallyCached;
                    _eventsAdapter?.SendError(LogEventCategory.ShowAlert + "\nApiResponse: " + apiResponse +"\n[HttpHelper.CheckForFailures] " +
                                              "\nStatusCode: " + result.StatusCode + "\n\nMessage:" + result.RequestMessage);
                }
                else if (result.StatusCode == HttpStatusCode.Found)
                {
                    // A 302 Found response is treated as having no internet connection.
                    apiResponse.FailureReason = RequestFailureReason.NoInternet;
                }
                else if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // InvokeAdditionalActionsIfNeeeded checks Code for 401 and hands these to the
                    // authentication handler.
                    apiResponse.FailureReason = RequestFailureReason.NotAuthenticated;
                }
                else
                {
                    // Any other unexpected status is also LocallyCached but logged under NoAction.
                    apiResponse.FailureReason = RequestFailureReason.LocallyCached;
                    _eventsAdapter?.SendError(LogEventCategory.NoAction + "\nApiResponse: " + apiResponse + "\n[HttpHelper.CheckForFailures] " +
                                              "\nStatusCode: " + result.StatusCode + "\n\nMessage:" + result.RequestMessage);
                }
            }
            catch (TaskCanceledException ex)
            {
                // A fresh object replaces the partial one, so Code and RawContent stay at their
                // defaults after a timeout.
                apiResponse = new ApiResponse<T>() { Success = false, FailureReason = RequestFailureReason.LocallyCached };

                _eventsAdapter?.SendError(LogEventCategory.ShowAlert + "\nApiResponse: " + apiResponse + "\n[HttpHelper.CheckForFailures] "
                    + "\nException: " + ex + "\n\nInnerException:" + ex.InnerException);
            }
            catch (HttpRequestException ex)
            {
                // No-connection cases are recognised only by exception message text: the outer
                // message and one of three inner messages must match. Other wording falls to the
                // else branch.
                if (ex.Message.Contains("An error occurred while sending the request") && ex.InnerException != null &&
                                   (ex.InnerException.Message.Contains("Error: NameResolutionFailure") ||
                                    ex.InnerException.Message.Contains("Error: ConnectFailure (Network is unreachable)") ||
                                    ex.InnerException.Message.Contains("Error: ConnectFailure (Network subsystem is down)")))
                {
                    apiResponse = new ApiResponse<T>() { Success = false, FailureReason = RequestFailureReason.NoInternet };
                }
                else
                {
                    System.Diagnostics.Debugger.Break();

                    apiResponse = new ApiResponse<T>() { Success = false, FailureReason = RequestFailureReason.LocallyCached };
                    _eventsAdapter?.SendError(LogEventCategory.NoAction + "\nApiResponse: " + apiResponse + "\n[HttpHelper.CheckForFailures] "
                                              + "\nException: " + ex + "\n\nInnerException:" + ex.InnerException);
                }
            }
            catch (JsonSerializationException ex)
            {
                // The error is logged before the object is replaced, so the logged response still
                // carries the status code and raw body.
                _eventsAdapter?.SendError(LogEventCategory.ShowAlert + "\nApiResponse: " + apiResponse + "\n[HttpHelper.CheckForFailures] "
                                                                    + "\nException: " + ex + "\n\nInnerException:" + ex.InnerException);
                apiResponse = new ApiResponse<T>() { Success = false, FailureReason = RequestFailureReason.UnexpectedResponse };
            }
            catch (Exception e)
            {
                System.Diagnostics.Debugger.Break();

                // Any other exception becomes LocallyCached, so it can also be retried once.
                apiResponse = new ApiResponse<T>() { Success = false, FailureReason = RequestFailureReason.LocallyCached };
                _eventsAdapter?.SendError(LogEventCategory.NoAction + "\nApiResponse: " + apiResponse + "\n[HttpHelper.CheckForFailures] "
                                          + "\nException: " + e + "\n\nInnerException:" + e.InnerException);
            }

            return apiResponse;
        }

        /// <summary>
        /// Runs the generic version with object and copies everything except Content into a
        /// non-generic response.
        /// </summary>
        public async Task<ApiResponse> CheckForFailures(Task<HttpResponseMessage> requestTask, HttpStatusCode expectedSuccessStatusCode = HttpStatusCode.OK, [System.Runtime.CompilerServices.CallerMemberName]string caller = null)
        {
            var apiResponse = await CheckForFailures<object>(requestTask, expectedSuccessStatusCode, caller);

            return new ApiResponse() { Code = apiResponse.Code, RawContent = apiResponse.RawContent, Success = apiResponse.Success, FailureReason = apiResponse.FailureReason };
        }

        /// <summary>
        /// Opens a dialog only for a failed response while no other dialog is pending, and returns
        /// the same response either way.
        /// </summary>
        public async Task<ApiResponse> HandleBasicFailures(ApiResponse apiResponse)
        {
            if (apiResponse.Success || _presentingFailure)
            {
                return apiResponse;
            }

            _presentingFailure = true;

            await _authenticationProblemsHandler.ShowDialogOnError(apiResponse);

            _presentingFailure = false;

            return apiResponse;
        }

        /// <summary>
        /// Applies the steps in a fixed order: 401 handling first, then the single retry, then the
        /// dialog. A retried response is returned before the dialog step.
        /// </summary>
        public async Task<ApiResponse<T>> InvokeAdditionalActionsIfNeeeded<T>(ApiResponse<T> response, Func<Task<ApiResponse<T>>> baseFunction, bool handleBasicFailures)
        {
            if(response.Code == System.Net.HttpStatusCode.Unauthorized)
            {
                // The handler receives baseFunction and the flag so it can reissue the request
                // itself.
                response = await _authenticationProblemsHandler.HandleUnauthorized(response, baseFunction, handleBasicFailures);
            }

            // Example: the first LocallyCached failure moves the count from 0 to 1, waits two
            // seconds and calls baseFunction again. If that call's result comes back through this
            // method and fails again, the count is 1, so no further retry happens and the dialog
            // path runs there.
            if (response.FailureReason == RequestFailureReason.LocallyCached && _retryAmmount < 1 && handleBasicFailures)
            {
                _retryAmmount++;

                await Task.Delay(TimeSpan.FromSeconds(2));

                response = await baseFunction();
                _retryAmmount = 0;

                // The retried response is returned as is; this call does not open a dialog for it.
                return response;
            }

            // The dialog's outcome is not used; the response is returned unchanged.
            if (handleBasicFailures)
                await this.HandleBasicFailures(response);

            return response;
        }

        /// <summary>
        /// Wraps the non-generic response and baseFunction as ApiResponse&lt;object&gt; so the
        /// generic logic applies, then returns the result as the non-generic type.
        /// </summary>
        public async Task<ApiResponse> InvokeAdditionalActionsIfNeeeded(ApiResponse response, Func<Task<ApiResponse>> baseFunction, bool handleBasicFailures)
        {

            var apiResponse = new ApiResponse<object>() { Code = response.Code, Success = response.Success, FailureReason = response.FailureReason, RawContent = response.RawContent };

            Func<Task<ApiResponse<object>>> resFunction = async () =>
             {
                 var res = await baseFunction();

                 return new ApiResponse<object>() { Code = res.Code, Success = res.Success, FailureReason = res.FailureReason, RawContent = res.RawContent };
             };

            return await InvokeAdditionalActionsIfNeeeded(apiResponse, resFunction, handleBasicFailures);
        }
    }
}
