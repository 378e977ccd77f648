/*
 * Collects name, email and phone for a new account. Validation errors stay hidden until the first
 * submit attempt fails. A successful RegisterUser call stores the entered phone and name in
 * CredentialsCandidates and opens WaitForSmsCode, where RegisterVerifyCodeVm reads them.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using System;

namespace Miretra.Shared.Customer.Vm
{
    public class RegisterVm : ViewModelBase
    {
        private readonly IApiManager _apiManager;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly IHttpHelper _httpHelper;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IValidator _validator;
        private readonly IAnalytics _analytics;
        private string _name;
        private string _email;
        private string _phone;
        private bool _loaderVisible;
        /// <summary>
        /// While false, every *Valid property reports true so a fresh form shows no errors. The
        /// first failed submit sets it to true, and only OnNavigatedTo resets it.
        /// </summary>
        private bool _validationEnabled;

        public RegisterVm(
            IApiManager apiManager,
            IDialogAdapter dialogAdapter,
            IHttpHelper httpHelper,
            INavigationAdapter navigationAdapter,
            ICustomerAppVariables appVariables,
            IValidator validator,
            IAnalytics analytics)
        {
            _apiManager = apiManager;
            _dialogAdapter = dialogAdapter;
            _httpHelper = httpHelper;
            _navigationAdapter = navigationAdapter;
            _appVariables = appVariables;
            _validator = validator;
            _analytics = analytics;
        }

        public void OnNavigatedTo()
        {
            // The chained assignment runs each setter, so all three fields and their validity
            // flags notify the view. The flag is reset afterwards, so the form returns to its
            // no-error state.
            Name = Phone = Email = string.Empty;
            _validationEnabled = false;
        }

        #region Bindings

        public bool NameValid => _validator.IsNotEmpty(_name) || !_validationEnabled;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => NameValid);
            }
        }

        public bool EmailValid => _validator.IsNotEmptyEmail(_email) || !_validationEnabled;

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
                RaisePropertyChanged(() => EmailValid);
            }
        }

        /// <summary>
        /// Spaces are removed before the phone check, so "123 456" is validated as "123456"; a null
        /// phone is passed through as null.
        /// </summary>
        public bool PhoneValid => _validator.IsNotEmptyPhoneNumber(_phone?.Replace(" ", string.Empty)) || !_validationEnabled;

        public string Phone
        {
            get => _phone;
            set
            {
                _phone = value;
                RaisePropertyChanged(() => Phone);
                RaisePropertyChanged(() => PhoneValid);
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
                return new RelayCommand(() => _navigationAdapter.GoBack());
            }
        }

        public RelayCommand RegisterUserCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    // The same three checks as the *Valid properties, but without the
                    // _validationEnabled bypass, so an empty form is always stopped here.
                    if (!_validator.IsNotEmpty(_name) || !_validator.IsNotEmptyPhoneNumber(_phone?.Replace(" ", string.Empty)) || !_validator.IsNotEmptyEmail(_email))
                    {
                        // The *Valid properties are computed from a field, so turning on
                        // validation needs these explicit notifications to show the errors.
                        _validationEnabled = true;
                        RaisePropertyChanged(() => NameValid);
                        RaisePropertyChanged(() => EmailValid);
                        RaisePropertyChanged(() => PhoneValid);
                        return;
                    }

                    // Spaces are removed for the API call, while the tuple below keeps Phone as
                    // typed. RegisterVerifyCodeVm strips spaces and "+" again before logging in.
                    string phone = Phone.Replace(" ", string.Empty);
                    LoaderVisible = true;
                    var response = await _apiManager.RegisterUser(Name, Email, phone, false);
                    LoaderVisible = false;

                    if (response.Success)
                    {
                        try
                        {
                            _analytics.TrackSignupFormSubmission();
                        }
                        catch (Exception)
                        { }

                        // Item2 is set to an empty string; only Item1 and Item3 are read by the
                        // verification page.
                        _appVariables.CredentialsCandidates =
                            new Tuple<string, string, string>(Phone, string.Empty, Name);
                        _navigationAdapter.Navigate(PageName.WaitForSmsCode);
                    }
                    else
                    {
                        // A duplicate phone number is recognised by this exact server message and
                        // gets its own dialog. Anything else goes to the shared failure handler.
                        if (response.RawContent != null && response.RawContent.Contains("User with this phone number already exist in Miretra."))
                        {
                            await _dialogAdapter.Show(AppResources.Register_Dialog_RegistrationFailedTitle,
                                AppResources.Register_Dialog_RegistrationFailedMessage, AppResources.Ok);
                        }
                        else
                            await _httpHelper.HandleBasicFailures(response);
                    }
                });
            }
        }

        #endregion Commands
    }
}
