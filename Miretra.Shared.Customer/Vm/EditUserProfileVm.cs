/*
 * Loads the current user's name, email and phone into editable properties, reports whether each is
 * valid and whether any differs from the stored user, and submits the edit. Validation errors stay
 * hidden until a submit fails the check, which sets `_validationEnabled`. After a successful
 * update with the same phone, the new name and email are written back to the shared user and the
 * page returns. If the phone changed, a new password is requested for the new number, the user is
 * logged out and replaced by a logged-out user, and navigation moves to SMS confirmation.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class EditUserProfileVm : ViewModelBase
    {
        private readonly IApiManager _apiManager;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly IHttpHelper _httpHelper;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IValidator _validator;

        private string _name;
        private string _email;
        private string _phone;

        private bool _loaderVisible;
        /// <summary>
        /// While false, every *Valid property reports true whatever the field holds. Only a failed
        /// submit sets it, and `OnNavigatedTo` resets it.
        /// </summary>
        private bool _validationEnabled = false;

        public EditUserProfileVm(
            IApiManager apiManager,
            IDialogAdapter dialogAdapter,
            IHttpHelper httpHelper,
            INavigationAdapter navigationAdapter,
            ICustomerAppVariables appVariables,
            IValidator validator)
        {
            _apiManager = apiManager;
            _dialogAdapter = dialogAdapter;
            _httpHelper = httpHelper;
            _navigationAdapter = navigationAdapter;
            _appVariables = appVariables;
            _validator = validator;
        }

        public void OnNavigatedTo()
        {
            // With no user, all three fields become null.
            Name = _appVariables.User?.Name;
            Email = _appVariables.User?.Email;
            Phone = _appVariables.User?.Phone;

            // Reset on each arrival so the form opens without error highlighting.
            _validationEnabled = false;
        }

        /// <summary>
        /// Example: an empty name reads as valid while validation is off, and as invalid after a
        /// failed submit.
        /// </summary>
        public bool NameValid => _validator.IsNotEmpty(_name) || !_validationEnabled;
        public string Name
        {
            get => _name;
            set
            {
                // Computed properties have no backing field, so every dependent one is raised by
                // hand whenever a field changes.
                _name = value;
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => NameValid);
                RaisePropertyChanged(() => DataChanged);
                RaisePropertyChanged(() => DataValid);
                RaisePropertyChanged(() => DataValidAndChanged);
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
                RaisePropertyChanged(() => DataChanged);
                RaisePropertyChanged(() => DataValid);
                RaisePropertyChanged(() => DataValidAndChanged);
            }
        }

        /// <summary>
        /// All spaces are removed before checking, so "12 34 56" is checked as "123456".
        /// </summary>
        public bool PhoneValid => _validator.IsNotEmptyPhoneNumber(_phone?.Replace(" ", "")) || !_validationEnabled;
        public string Phone
        {
            get => _phone;
            set
            {
                _phone = value;
                RaisePropertyChanged(() => Phone);
                // Only the phone setter raises `PhoneChanged`, because only the phone feeds it.
                RaisePropertyChanged(() => PhoneChanged);
                RaisePropertyChanged(() => PhoneValid);
                RaisePropertyChanged(() => DataChanged);
                RaisePropertyChanged(() => DataValid);
                RaisePropertyChanged(() => DataValidAndChanged);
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

        /// <summary>
        /// Compares the raw text, spaces included. "123 456" against a stored "123456" counts as
        /// changed.
        /// </summary>
        public bool PhoneChanged => Phone != _appVariables.User.Phone;

        public bool DataValid => NameValid && EmailValid && PhoneValid;

        /// <summary>
        /// True when any field differs from the stored user, compared as exact strings.
        /// </summary>
        public bool DataChanged => Name != _appVariables.User.Name || Email != _appVariables.User.Email || PhoneChanged;

        public bool DataValidAndChanged => DataValid && DataChanged;

        /// <summary>
        /// Each command property builds a new `RelayCommand` on every read.
        /// </summary>
        public RelayCommand GoBackCommand
            => new RelayCommand(() => _navigationAdapter.GoBack());

        public RelayCommand ChangePasswordCommand
            => new RelayCommand(() => _navigationAdapter.Navigate(PageName.ChangePassword));

        public RelayCommand UpdateProfileCommand
            => new RelayCommand(async () =>
            {
                // Checks the validator directly rather than the *Valid properties, which return
                // true while validation is off.
                if (!_validator.IsNotEmpty(_name)
                    || !_validator.IsNotEmptyPhoneNumber(_phone?.Replace(" ", ""))
                    || !_validator.IsNotEmptyEmail(_email))
                {
                    // Turning validation on and raising the three flags makes the view show which
                    // fields failed.
                    _validationEnabled = true;

                    RaisePropertyChanged(() => NameValid);
                    RaisePropertyChanged(() => EmailValid);
                    RaisePropertyChanged(() => PhoneValid);

                    return;
                }

                // The phone is sent with its spaces removed.
                string phone = Phone.Replace(" ", "");

                LoaderVisible = true;

                // The call is awaited, and only its `Success` flag is used.
                bool success = (await _apiManager.UpdateUserProfile(_appVariables.User.Id,
                    Name,
                    Email,
                    phone,
                    shouldLogout: true)).Success;

                if (success)
                {
                    // `PhoneChanged` still compares against the stored phone, which has not been
                    // updated yet, so it reflects the edit.
                    if (!PhoneChanged)
                    {
                        LoaderVisible = false;

                        // Only the name and email are copied locally. The phone-change path
                        // replaces the user instead.
                        _appVariables.User.Name = Name;
                        _appVariables.User.Email = Email;
                        // property changed invoke
                        _appVariables.User = _appVariables.User;

                        await _dialogAdapter.Show(string.Empty,
                            AppResources.EditUserProfile_ProfileUpdated,
                            AppResources.Ok);

                        _navigationAdapter.GoBack();
                    }
                    else
                    {
                        // remove +
                        phone = phone?.Replace("+", "");

                        // Here the phone has neither spaces nor "+", e.g. "+123456" becomes
                        // "123456".
                        var newPasswordResponse = await _apiManager.NewPassword(phone, true);

                        LoaderVisible = false;

                        // On failure the loader hides and the user stays logged in, with no
                        // message shown here.
                        if (!newPasswordResponse.Success)
                        {
                            return;
                        }

                        _apiManager.Logout(_appVariables.User, removeCreds: false);

                        // The address is read before the user object is replaced, so it carries
                        // over to the logged-out user.
                        var currentAddress = _appVariables.User.CurrentAddress;
                        _appVariables.User = new Models.Customer.User
                        {
                            LoggedIn = false,
                            CurrentAddress = currentAddress
                        };

                        // Stores the stripped phone, an empty string and the name in shared state
                        // before moving to `ConfirmSms`.
                        _appVariables.CredentialsCandidates = new System.Tuple<string, string, string>(phone, string.Empty, Name);
                        _navigationAdapter.Navigate(PageName.ConfirmSms);
                    }
                }
                else
                {
                    // A failed update only hides the loader and keeps the entered values.
                    LoaderVisible = false;
                }
            });
    }
}
