/*
 * Turns failed API responses into user dialogs, and recovers from unauthorized responses by
 * logging in again with the stored credentials and retrying the original call. ShowDialogOnError
 * picks a no-connection dialog or a server-problem dialog, and uses the server's own message when
 * the raw content parses as a ResponseMessage. HandleUnauthorized does one of three things. It
 * refreshes the stored user and replays baseFunction, or it signs the user out and returns to
 * sign-in when the server rejects the credentials, or it copies the login failure onto the
 * response.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using Newtonsoft.Json;

namespace Miretra.Shared.Customer.Classes
{
	public class AuthenticationProblemsHandler : IAuthenticationProblemsHandler
	{
        private readonly IDialogAdapter dialogAdapter;
        private readonly ICustomerAppVariables appVariables;
        private readonly INavigationAdapter navigationAdapter;
	    private readonly IUserPromoCodesHelper userPromoCodesHelper;
        /// <summary>
        /// Both factories are invoked at each use, so each call works with whatever instance the
        /// factory returns at that moment.
        /// </summary>
        private readonly Func<IApiManager> apiManagerGetFunction;
        private readonly Func<IHttpHelper> httpHelperGetFunction;

        public AuthenticationProblemsHandler(IDialogAdapter dialogAdapter, ICustomerAppVariables appVariables, INavigationAdapter navigationAdapter, IUserPromoCodesHelper userPromoCodesHelper, Func<IApiManager> apiManagerGetFunction, Func<IHttpHelper> httpHelperGetFunction)
		{
			this.dialogAdapter = dialogAdapter;
            this.appVariables = appVariables;
            this.navigationAdapter = navigationAdapter;
	        this.userPromoCodesHelper = userPromoCodesHelper;
            this.apiManagerGetFunction = apiManagerGetFunction;
            this.httpHelperGetFunction = httpHelperGetFunction;
        }

		/// <summary>
		/// Failure reasons other than the three handled below show no dialog at all.
		/// </summary>
		public async Task ShowDialogOnError(ApiResponse apiResponse)
		{
            if(apiResponse.FailureReason == RequestFailureReason.NetworkUnreachable)
            {
                await dialogAdapter.Show
                    (
                        AppResources.Dialog_NoInternetConnectionTitle,
                        AppResources.Dialog_NoInternetConnectionMessage,
                        AppResources.Ok
                    );
            }
            else if(apiResponse.FailureReason == RequestFailureReason.ServerNotReachable || apiResponse.FailureReason == RequestFailureReason.OperationTimedOut)
            {
                // A timeout or unreachable server whose code is NetworkProblem is reported as lost
                // connectivity rather than as a server problem.
                if(apiResponse.Code == ResponseCode.NetworkProblem)
                {
                    await dialogAdapter.Show
                        (
                            AppResources.Dialog_NoInternetConnectionTitle,
                            AppResources.Dialog_NoInternetConnectionMessage,
                            AppResources.Ok
                        );
                }
                else
                {
                    // Any exception in this block falls back to the generic server-problem text.
                    // That includes content that isn't valid ResponseMessage JSON, or content that
                    // deserializes to null.
                    try
                    {
                        var responseMessage = JsonConvert.DeserializeObject<ResponseMessage>(apiResponse.RawContent);
                        await dialogAdapter.Show
                            (
                                AppResources.Dialog_ServerCommunicationProblemTitle,
                                responseMessage.Response,
                                AppResources.Ok
                            );
                    }
                    catch
                    {
                        await dialogAdapter.Show
                            (
                                AppResources.Dialog_ServerCommunicationProblemTitle,
                                AppResources.Dialog_ServerCommunicationProblemMessage,
                                AppResources.Ok
                            );
                    }
                }
            }
        }

        /// <summary>
        /// Same mapping as the overload above, but there is no response body, so the server-problem
        /// case shows only the generic message.
        /// </summary>
        public async Task ShowDialogOnError(RequestFailureReason reason)
        {
            if (reason == RequestFailureReason.NetworkUnreachable)
            {
                await dialogAdapter.Show
                    (
                        AppResources.Dialog_NoInternetConnectionTitle,
                        AppResources.Dialog_NoInternetConnectionMessage,
                        AppResources.Ok
                    );
            }
            else if (reason == RequestFailureReason.ServerNotReachable || reason == RequestFailureReason.OperationTimedOut)
            {
                await dialogAdapter.Show
                    (
                        AppResources.Dialog_ServerCommunicationProblemTitle,
                        AppResources.Dialog_ServerCommunicationProblemMessage,
                        AppResources.Ok
                    );
            }
        }

	    /// <summary>
	    /// Returns the retried call's response after a successful login. Otherwise it returns the
	    /// original response, either unchanged when the credentials are rejected or overwritten
	    /// with the login's failure details.
	    /// </summary>
	    public async Task<ApiResponse<T>> HandleUnauthorized<T>(ApiResponse<T> response, Func<Task<ApiResponse<T>>> baseFunction, bool handleBasicFailures)
		{
            // This call sits outside the try, so an exception from Login reaches the caller. It
            // also requires appVariables.User to be non-null.
            var loginResult = await apiManagerGetFunction.Invoke().Login(null, appVariables.User.Id, appVariables.User.Password, appVariables.User.PushDeviceId, false);

			try
			{
				if(loginResult.Success)
				{
                    // Fields the client holds locally are copied onto the returned user before it
                    // replaces the stored one. These are the password, push device id and current
                    // address. Order ids are also wrapped into Order objects carrying only their
                    // Id.
                    loginResult.Content.LoggedIn = true;
					loginResult.Content.Password = appVariables.User.Password;
					loginResult.Content.OrderList = loginResult.Content.Orders?.Select(oId => new Order { Id = oId }).ToList();
				    loginResult.Content.PushDeviceId = appVariables.User.PushDeviceId;
				    loginResult.Content.AvailablePromoCodes = userPromoCodesHelper.GetProperActiveAndOrderedList(loginResult.Content.AvailablePromoCodes);

                    loginResult.Content.CurrentAddress = appVariables.User.CurrentAddress;
					appVariables.User = loginResult.Content;

					// The retry runs after the refreshed user has been stored, and its response
					// replaces the one passed in.
					response = await baseFunction.Invoke();
				}
				else if(!string.IsNullOrEmpty(loginResult.RawContent) && (loginResult.RawContent.Contains("Invalid login or password") || loginResult.RawContent.Contains("Wrong authentication data") || loginResult.RawContent.Contains("User not found")))
				{
					// If the user isn't marked as logged in, nothing is done here and the original
					// response is returned unchanged.
					if(appVariables.User.LoggedIn)
					{
					    var currentAddress = appVariables.User.CurrentAddress;
					    // The stored user becomes an empty, logged-out user that keeps only the
					    // current address.
					    appVariables.User = new User
					    {
					        LoggedIn = false,
					        CurrentAddress = currentAddress
					    };
						// The error code shown is that of the original unauthorized response, not
						// the login response.
						await dialogAdapter.Show(AppResources.Dialog_CredentialsChangedTitle, $"{AppResources.Dialog_CredentialsChangedMessage}\nError code: {response.Code}", AppResources.Ok);
						navigationAdapter.ClearBackStack();
						navigationAdapter.Navigate (PageName.SignIn);
					}
				}
				else
				{
					// Any other login failure is reported through the original response, so the
					// caller sees the login's code, content, failure reason and success flag.
					response.Code = loginResult.Code;
					response.RawContent = loginResult.RawContent;
				    response.FailureReason = loginResult.FailureReason;
				    response.Success = loginResult.Success;
					if (handleBasicFailures)
					{
						await httpHelperGetFunction.Invoke().HandleBasicFailures(response);
					}
				}
			}
			catch
			{
				// Exceptions from the block above end here, and the response is returned as it
				// stood at that point.
				Debugger.Break ();
			}

			return response;
		}
	}
}
