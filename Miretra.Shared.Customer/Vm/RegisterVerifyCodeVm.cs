/*
 * Second step of registration: the user types the four-digit SMS code, and the combined digits are
 * sent with the stored phone number to Login. On success, the returned user is merged with several
 * local fields and stored as the app user. Any pending order is then linked to that user, and the
 * app navigates to the Ready page. Phone and name come from CredentialsCandidates, which
 * RegisterVm fills, so OnNavigatedTo has to run before LoginCommand.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models.Customer;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using System;
using System.Linq;
using Miretra.Models.Enums;

namespace Miretra.Shared.Customer.Vm
{
    public class RegisterVerifyCodeVm : ViewModelBase
    {
        private readonly IApiManager _apiManager;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly IHttpHelper _httpHelper;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IValidator _validator;
        private readonly IOrderCreator _orderCreator;
        private readonly IUserPromoCodesHelper _userPromoCodesHelper;
        private readonly IAnalytics _analytics;
        private bool _loaderVisible;
        private string _digit1;
        private string _digit2;
        private string _digit3;
        private string _digit4;
        private string _userName;
        private string _phone;

        public RegisterVerifyCodeVm(
            IApiManager apiManager,
            IDialogAdapter dialogAdapter,
            IHttpHelper httpHelper,
            INavigationAdapter navigationAdapter,
            ICustomerAppVariables appVariables,
            IValidator validator,
            IOrderCreator orderCreator,
            IUserPromoCodesHelper userPromoCodesHelper,
            IAnalytics analytics)
        {
            _apiManager = apiManager;
            _dialogAdapter = dialogAdapter;
            _httpHelper = httpHelper;
            _navigationAdapter = navigationAdapter;
            _appVariables = appVariables;
            _validator = validator;
            _orderCreator = orderCreator;
            _userPromoCodesHelper = userPromoCodesHelper;
            _analytics = analytics;
        }

        public void OnNavigatedTo()
        {

            // When OrderPlacement is on the back stack, entries are popped until only one remains.
            // Otherwise, if Login is present, just the top entry is popped, whatever page it is.
            if (_navigationAdapter.Backstack.Contains(PageName.OrderPlacement))
            {
                while (_navigationAdapter.Backstack.Count != 1)
                    _navigationAdapter.PopTopFromBackstack();
            }
            else if (_navigationAdapter.Backstack.Contains(PageName.Login))
                _navigationAdapter.PopTopFromBackstack();

            // The tuple follows RegisterVm's layout of (Phone, empty string, Name), so Item1 is
            // the phone and Item3 is the name.
            Phone = _appVariables.CredentialsCandidates.Item1;
            UserName = _appVariables.CredentialsCandidates.Item3;
            Digit1 = Digit2 = Digit3 = Digit4 = string.Empty;

            // The digit setters raise only InputsValid, so the view learns of the cleared boxes
            // through these explicit notifications.
            RaisePropertyChanged(() => Digit1);
            RaisePropertyChanged(() => Digit2);
            RaisePropertyChanged(() => Digit3);
            RaisePropertyChanged(() => Digit4);
        }

        #region Bindings

        /// <summary>
        /// True only when all four digit fields pass IsNotEmpty. The length or content of each
        /// digit is not checked here.
        /// </summary>
        public bool InputsValid => _validator.IsNotEmpty(_digit1) && _validator.IsNotEmpty(_digit2) && _validator.IsNotEmpty(_digit3) && _validator.IsNotEmpty(_digit4);

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        public string Phone
        {
            get => _phone;
            set
            {
                _phone = value;
                RaisePropertyChanged(() => Phone);
            }
        }

        /// <summary>
        /// Notifies InputsValid rather than Digit1 itself, so the submit state tracks each
        /// keystroke.
        /// </summary>
        public string Digit1
        {
            get => _digit1;
            set
            {
                _digit1 = value;
                RaisePropertyChanged(() => InputsValid);
            }
        }

        public string Digit2
        {
            get => _digit2;
            set
            {
                _digit2 = value;
                RaisePropertyChanged(() => InputsValid);
            }
        }

        public string Digit3
        {
            get => _digit3;
            set
            {
                _digit3 = value;
                RaisePropertyChanged(() => InputsValid);
            }
        }

        public string Digit4
        {
            get => _digit4;
            set
            {
                _digit4 = value;
                RaisePropertyChanged(() => InputsValid);
            }
        }

        public bool LoaderVisible
        {
            get => _loaderVisible;
            set
            {
                _loaderVisible = value;
                RaisePropertyChanged(() => LoaderVisible);
            }
        }

        #endregion Bindings

        #region Commands

        public RelayCommand GoBackCommand
        {
            get
            {
                return new RelayCommand(() => { _navigationAdapter.GoBack(); });
            }
        }

        public RelayCommand<string> LoginCommand
        {
            get
            {
                // hwId is supplied by the view as the command parameter and passed straight to
                // Login.
                return new RelayCommand<string>(async (hwId) =>
                {
                    if (!InputsValid)
                        return;

                    LoaderVisible = true;

                    // "+" and spaces are stripped from the phone, so "+1 234 567" is sent as
                    // "1234567". The password argument is null, and digits "1","2","3","4" are
                    // sent as the code "1234".
                    var response = await _apiManager.Login(
                        Phone.Replace("+", string.Empty).Replace(" ", string.Empty),
                        null,
                        Digit1 + Digit2 + Digit3 + Digit4,
                        hwId,
                        false
                    );
                    // The loader is hidden before the result is examined, on both the success and
                    // failure paths.
                    LoaderVisible = false;

                    if (response.Success)
                    {
                        // The server's user replaces the stored one, but Password, PushDeviceId
                        // and CurrentAddress are carried over from the previous local user. Order
                        // ids become Order objects with only Id set, and a null Orders list leaves
                        // OrderList null.
                        response.Content.LoggedIn = true;
                        response.Content.Password = _appVariables.User.Password;
                        response.Content.OrderList = response.Content.Orders?.Select(oId => new Order() {
                            Id = oId
                        }).ToList();
                        response.Content.PushDeviceId = _appVariables.User.PushDeviceId;
                        response.Content.AvailablePromoCodes =
                            _userPromoCodesHelper.GetProperActiveAndOrderedList(response.Content
                                .AvailablePromoCodes);
                        response.Content.CurrentAddress = _appVariables.User.CurrentAddress;
                        _appVariables.User = response.Content;

                        // Any exception from analytics is swallowed, so tracking cannot stop the
                        // rest of the login flow.
                        try
                        {
                            _analytics.TrackVerificationComplete();
                        }
                        catch (Exception)
                        { }

                        // A pending order created before login is linked to the new user's id and
                        // phone.
                        if (_orderCreator.Order != null)
                        {
                            _orderCreator.Order.UserId = _appVariables.User.Id;
                            _orderCreator.Order.Phone = _appVariables.User.Phone;
                        }

                        // One entry is popped when WaitForSmsCode is on the stack. The code then
                        // returns to an existing Ready page, or clears the stack and opens Ready
                        // fresh.
                        if (_navigationAdapter.Backstack != null && _navigationAdapter.Backstack.Contains(PageName.WaitForSmsCode))
                            _navigationAdapter.PopTopFromBackstack();

                        if (_navigationAdapter.Backstack.Contains(PageName.Ready))
                            _navigationAdapter.GoBack();
                        else
                        {
                            _navigationAdapter.ClearBackStack();
                            _navigationAdapter.Navigate(PageName.Ready);
                        }
                    }
                    else
                    {
                        if (response.RawContent != null)
                        {
                            // Credential errors are recognised only by these three phrases in the
                            // raw response. They show a dialog, and every other failure goes to
                            // the shared handler.
                            if (response.RawContent.Contains("Invalid login or password") ||
                                response.RawContent.Contains("Wrong authentication data") ||
                                response.RawContent.Contains("User not found"))
                            {
                                await _dialogAdapter.Show(AppResources.Login_Dialog_WrongCretentialsTitle,
                                    AppResources.Login_Dialog_WrongCretentialsMessage, AppResources.Ok);
                                return;
                            }
                        }

                        await _httpHelper.HandleBasicFailures(response);
                    }
                });
            }
        }

        #endregion Commands
    }
}
