/*
 * View model for the change-password form. The three validity properties report true until a
 * submit attempt fails and sets _validationEnabled, so a freshly opened form shows no errors while
 * the user types. A valid submit shows a loader during the API call, updates the stored user,
 * confirms with a dialog and navigates back. OnNavigatedTo clears both fields and turns validation
 * display off again.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class ChangePasswordVm : ViewModelBase
    {
        #region Parameters

        readonly INavigationAdapter _navigationAdapter;
        readonly ICustomerAppVariables _appVariables;
        readonly IApiManager _apiManager;
        readonly IDialogAdapter _dialogAdapter;

        string _password;
        string _reenteredPassword;

        bool _loaderVisible;

        /// <summary>
        /// Off until a submit attempt fails. While off, every validity property returns true
        /// whatever the inputs.
        /// </summary>
        bool _validationEnabled;

        public ChangePasswordVm(IApiManager apiManager,
                                IDialogAdapter dialogAdapter,
                                INavigationAdapter navigationAdapter,
                                ICustomerAppVariables appVariables)
        {
            _navigationAdapter = navigationAdapter;
            _appVariables = appVariables;
            _apiManager = apiManager;
            _dialogAdapter = dialogAdapter;
        }

        #endregion

        #region Input/Output

        public void OnNavigatedTo()
        {
            Password = ReenteredPassword = string.Empty;

            _validationEnabled = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns true if the password inserted is valid
        /// </summary>
        public bool PasswordValid => _password?.Length >= 4 || !_validationEnabled;

        /// <summary>
        /// The inserted password
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                _password = value;

                RaisePropertyChanged(() => Password);
                RaisePropertyChanged(() => PasswordValid);
                RaisePropertyChanged(() => PasswordsMatch);
                RaisePropertyChanged(() => InputsValid);
            }
        }

        /// <summary>
        /// Returns true if reentered password is reentered correctly
        /// </summary>
        public bool PasswordsMatch => _reenteredPassword == _password || !_validationEnabled;

        /// <summary>
        /// The reentered user's password
        /// </summary>
        public string ReenteredPassword
        {
            get => _reenteredPassword;
            set
            {
                _reenteredPassword = value;

                RaisePropertyChanged(() => ReenteredPassword);
                RaisePropertyChanged(() => PasswordsMatch);
                RaisePropertyChanged(() => InputsValid);
            }
        }

        /// <summary>
        /// Returns true if all inputs are entered correctly
        /// and the user can hit on Submit button
        /// </summary>
        public bool InputsValid => (PasswordValid && PasswordsMatch) || !_validationEnabled;

        /// <summary>
        /// Activates loader until the request terminates
        /// </summary>
        public bool LoaderVisible
        {
            get => _loaderVisible;
            set
            {
                _loaderVisible = value;
                RaisePropertyChanged(() => LoaderVisible);
            }
        }

        #endregion

        #region Commands

        public RelayCommand GoBackCommand => new RelayCommand(() => _navigationAdapter.GoBack());

        public RelayCommand ChangePasswordCommand => new RelayCommand(async () =>
        {
            // Applies the same length and match rules without the validation bypass, so submitting
            // always enforces them.
            if (_password?.Length >= 4 && _password == _reenteredPassword)
            {
                LoaderVisible = true;

                var response = await _apiManager.ChangePassword(_appVariables.User.Id, _password);

                // The loader is hidden before the result is checked; a failed response shows
                // nothing and leaves the page open.
                LoaderVisible = false;

                if (response.Success)
                {
                    _appVariables.User.Password = _password;
                    // Assigns the same User back through the setter after changing its password,
                    // so any logic in that setter runs with the updated object.
                    _appVariables.User = _appVariables.User;

                    await _dialogAdapter.Show(string.Empty, AppResources.ChangePassword_PasswordChanged, AppResources.Ok);

                    _navigationAdapter.GoBack();
                }
            }
            else
            {
                // Turns validation on and re-raises the flags so the form now shows which rule
                // failed.
                _validationEnabled = true;

                RaisePropertyChanged(() => InputsValid);
                RaisePropertyChanged(() => PasswordValid);
                RaisePropertyChanged(() => PasswordsMatch);
            }
        });

        #endregion
    }
}
