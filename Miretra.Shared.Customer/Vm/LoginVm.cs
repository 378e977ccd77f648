/*
 * View model for the customer login screen, where the user signs in by phone number and password
 * or asks for a new password. The phone is normalized by removing "+" and spaces before it is
 * validated and before every API call. OnNavigatedTo resets the fields on arrival. LoginCommand
 * stores the returned user in the shared app variables, links any pending order to that user, and
 * then navigates to the main menu. Both commands choose their dialogs by matching text in the raw
 * server response.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Enums;
using Miretra.Models.Customer;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class LoginVm : ViewModelBase
    {
        private readonly IApiManager _apiManager;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IHttpHelper _httpHelper;
        private readonly IUserPromoCodesHelper _userPromoCodesHelper;
        private readonly IOrderCreator _orderCreator;
        private readonly IValidator _validator;
        private readonly IAnalytics _analytics;

        private string _password;
        private string _phone;
        private bool _loaderVisible;

        public LoginVm(IApiManager apiManager, IDialogAdapter dialogAdapter, ICustomerAppVariables appVariables, INavigationAdapter navigationAdapter,
            IHttpHelper httpHelper, IUserPromoCodesHelper userPromoCodesHelper, IOrderCreator orderCreator,
            IValidator validator, IAnalytics analytics)
        {
            _apiManager = apiManager;
            _dialogAdapter = dialogAdapter;
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _httpHelper = httpHelper;
            _userPromoCodesHelper = userPromoCodesHelper;
            _orderCreator = orderCreator;
            _validator = validator;
            _analytics = analytics;
        }

        public void OnNavigatedTo()
        {
            // The check looks for LoginRegisterChoice anywhere in the back stack, but only the top
            // entry is popped. A null back stack skips this step.
            if (_navigationAdapter.Backstack != null && _navigationAdapter.Backstack.Contains(PageName.LoginRegisterChoice))
            {
                _navigationAdapter.PopTopFromBackstack();
            }

            // Assigning through the setters also raises InputsValid, so a bound login button sees
            // the empty fields at once.
            Phone = Password = string.Empty;
        }

        #region Properties

        public string Phone
        {
            get => _phone;
            set
            {
                _phone = value;
                RaisePropertyChanged(() => Phone);
                RaisePropertyChanged(() => InputsValid);
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
                RaisePropertyChanged(() => InputsValid);
            }
        }

        /// <summary>
        /// For example, "+48 600 100" is checked as "48600100". A null phone passes null to the
        /// validator because of the ?. operator.
        /// </summary>
        public bool InputsValid => _validator.IsNotEmptyPhoneNumber(_phone?.Replace("+", "").Replace(" ", "")) && _validator.IsNotEmpty(_password);

        /// <summary>
        /// Checks only the phone. The forgot-password flow needs no password.
        /// </summary>
        public bool LoginValid => _validator.IsNotEmptyPhoneNumber(_phone?.Replace("+", "").Replace(" ", ""));

        public bool LoaderVisible
        {
            get => _loaderVisible;
            set
            {
                _loaderVisible = value;
                RaisePropertyChanged(() => LoaderVisible);
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// The expression body builds a new RelayCommand each time the property is read.
        /// </summary>
        public RelayCommand GoBackCommand => new RelayCommand(() =>
        {
            _navigationAdapter.GoBack();
        });

        /// <summary>
        /// Without a valid phone, this shows a prompt and makes no API call.
        /// </summary>
        public RelayCommand NewPasswordCommand => new RelayCommand(async () =>
        {
            _analytics.TrackForgotPasswordClick();
            if (!LoginValid)
            {
                await _dialogAdapter.Show(AppResources.Login_ProvidePhoneForPasswordTitle,
                                          AppResources.Login_ProvidePhoneForPasswordContent,
                                          AppResources.Ok);
                return;
            }

            LoaderVisible = true;
            string phone = Phone?.Replace("+", "").Replace(" ", "");
            ApiResponse resp = await _apiManager.NewPassword(phone, false);
            LoaderVisible = false;

            // && binds tighter than ||, so a "not found" message for this exact normalized phone
            // shows the same "new password generated" dialog as a success. The message text must
            // match the server's wording exactly.
            if (resp.Success || resp.RawContent != null && resp.RawContent.Contains("User " + phone + " not found."))
            {
                await _dialogAdapter.Show(AppResources.Login_PasswordHint, AppResources.Login_NewPasswordGenerated, AppResources.Ok);
            }
            else if (resp.RawContent != null && resp.RawContent.Contains("Please wait for SMS or wait at least 3 minutes for new password request"))
            {
                // Matched on the server's rate-limit wording, which asks the user to wait for the
                // SMS or retry after some minutes.
                await _dialogAdapter.Show(AppResources.Login_PasswordAlreadySentTitle, AppResources.Login_PasswordAlreadySentContent, AppResources.Ok);
            }
            else
            {
                // Any other failure goes to the shared HTTP failure handler.
                await _httpHelper.HandleBasicFailures(resp);
            }
        });

        /// <summary>
        /// The command parameter is a hardware id, which is passed through to Login.
        /// </summary>
        public RelayCommand<string> LoginCommand => new RelayCommand<string>(async hwId =>
        {
            // An analytics exception is swallowed so that it cannot stop the login.
            try
            {
                _analytics.TrackLoginButtonClick();
            }
            catch (Exception)
            {
            }

            LoaderVisible = true;
            // The phone is normalized, but the password is sent as typed.
            var resp = await _apiManager.Login(_phone?.Replace("+", "").Replace(" ", ""), null, _password, hwId, false);
            LoaderVisible = false;
            if (resp.Success)
            {
                // The server user is completed locally. The password comes from the input field.
                // Order ids become Order objects that carry only their Id. The count falls back to
                // 0 when Orders is null. The push device id and current address are taken from the
                // user held before login.
                resp.Content.LoggedIn = true;
                resp.Content.Password = Password;
                resp.Content.OrderList = resp.Content.Orders?.Select(oId => new Order {Id = oId}).ToList();
                resp.Content.OrdersCount = resp.Content.Orders != null ? resp.Content.Orders.Count : 0;
                resp.Content.PushDeviceId = _appVariables.User.PushDeviceId;
                // Promo codes are filtered and ordered by the helper before the user object is
                // stored.
                resp.Content.AvailablePromoCodes = _userPromoCodesHelper.GetProperActiveAndOrderedList(resp.Content.AvailablePromoCodes);
                resp.Content.CurrentAddress = _appVariables.User.CurrentAddress;
                _appVariables.User = resp.Content;
                // Links a pending order to the logged-in user's id and phone.
                if (_orderCreator.Order != null)
                {
                    _orderCreator.Order.UserId = _appVariables.User.Id;
                    _orderCreator.Order.Phone = _appVariables.User.Phone;
                }

                //clear unnecessary pages from backstack on login
                if (_navigationAdapter.Backstack != null && _navigationAdapter.Backstack.Contains(PageName.PromoSelection))
                {
                    // Pops only the top entry, even when PromoSelection sits deeper in the stack.
                    _navigationAdapter.PopTopFromBackstack();
                }

                // If the main menu is already in the back stack, going back returns to it.
                // Otherwise the stack is cleared so that Back cannot lead to the login page.
                if (_navigationAdapter.Backstack != null && _navigationAdapter.Backstack.Contains(PageName.MainMenuChoice))
                {
                    _navigationAdapter.GoBack();
                }
                else
                {
                    _navigationAdapter.ClearBackStack();
                    _navigationAdapter.Navigate(PageName.MainMenuChoice);
                }
            }
            else if (resp.RawContent != null && (resp.RawContent.Contains(@"Invalid login or password") || resp.RawContent.Contains(@"Wrong authentication data") || resp.RawContent.Contains(@"User not found")))
            {
                // Any of the three server phrases is treated as wrong credentials rather than a
                // generic failure.
                await _dialogAdapter.Show(AppResources.Login_Dialog_WrongCretentialsTitle, AppResources.Login_Dialog_WrongCretentialsMessage, AppResources.Ok);

            }
            else
            {
                // Other failures go to the same shared handler as the password request.
                await _httpHelper.HandleBasicFailures(resp);
            }
        });

        #endregion Commands
    }
}
