/*
 * Driver login screen: OnNavigatedTo prefills phone and password from the stored user, and the two
 * setters keep InputsValid current. LoginCommand sends the normalised phone and the password to
 * the API. A successful login stores the returned user, completed with push device id, password
 * and login number, and opens the orders list. A failure is matched against known server messages
 * to pick a dialog, falling back to the shared HTTP failure handler.
 */
using System;
using System.Net;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.Models.Driver;
using Miretra.Models.Enums;
using Miretra.Shared.Driver.Interfaces;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Driver.Vm
{
    public class LoginVm : ViewModelBase
    {
        private readonly IApiManager apiManager;
        private readonly IDialogAdapter dialogAdapter;
        private readonly IDriverAppVariables appVariables;
        private readonly INavigationAdapter navigationAdapter;
        private readonly IHttpHelper httpHelper;
        private readonly IValidator validator;

        public LoginVm(IApiManager apiManager, IDialogAdapter dialogAdapter, IDriverAppVariables appVariables, INavigationAdapter navigationAdapter, IHttpHelper httpHelper, IValidator validator)
        {
            this.apiManager = apiManager;
            this.dialogAdapter = dialogAdapter;
            this.appVariables = appVariables;
            this.navigationAdapter = navigationAdapter;
            this.httpHelper = httpHelper;
            this.validator = validator;
        }

        public void OnNavigatedTo (NavigationCase navigationCase)
        {
            // Only when the page opens itself: the top back-stack entry is popped and the fields
            // are refilled from the stored user, with empty strings where nothing is stored.
            if (navigationCase == NavigationCase.OpenBySelf)
            {
                navigationAdapter.PopTopFromBackstack();

                if (appVariables.User != null)
                {
                    Phone = appVariables.User.LoginNumber ?? string.Empty;
                    Password = appVariables.User.Password ?? string.Empty;
                }
                else
                {
                    Phone = Password= string.Empty;
                }
            }
        }

        private string _password;
        private string _phone;
        private bool _loaderVisible;

        public string Phone
        {
            get
            {
                return _phone ;
            }
            set
            {
                _phone = value;
                RaisePropertyChanged(() => Phone);
                RaisePropertyChanged(() => InputsValid);
            }
        }
        public string Password
        {
            get
            {
                return _password ;
            }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
                RaisePropertyChanged(() => InputsValid);
            }
        }
        /// <summary>
        /// Both checks strip "+" and spaces from the phone before validating, so "+12 345" is
        /// checked as "12345". InputsValid also needs a non-empty password, while LoginValid checks
        /// the phone alone.
        /// </summary>
        public bool InputsValid => validator.IsNotEmptyPhoneNumber(_phone?.Replace("+", "").Replace(" ", "")) && validator.IsNotEmpty(_password);
		public bool LoginValid => validator.IsNotEmptyPhoneNumber(_phone?.Replace("+","").Replace(" ",""));

		public bool LoaderVisible 
		{
            get 
            {
                return _loaderVisible;
            }
		    set 
            {
                _loaderVisible = value;
				RaisePropertyChanged(() => LoaderVisible);
            }
        }

        public RelayCommand GoBackCommand => new RelayCommand(
            () =>
            {
                navigationAdapter.GoBack();
            });
        public RelayCommand LoginCommand => new RelayCommand(
            async () =>
            {
                // The loader is hidden as soon as the call returns, before the result is handled.
                LoaderVisible = true;

                // Reads PushDeviceId from appVariables.User, so a stored user must exist before
                // this command runs.
                var result = await apiManager.Login(Phone?.Replace("+", "").Replace(" ", ""), null, Password, appVariables.User.PushDeviceId, true, false);

                LoaderVisible = false;

                if (result.Success)
                {
                    // The returned user gets the login flag, push device id and password before it
                    // replaces the stored user. The normalised phone is then stored as
                    // LoginNumber, which OnNavigatedTo uses to prefill the form.
                    result.Content.LoggedIn = true;
                    result.Content.PushDeviceId = appVariables.User.PushDeviceId;
                    result.Content.Password = Password;
                    appVariables.User = result.Content;
                    appVariables.User.LoginNumber = Phone?.Replace("+", "").Replace(" " , "");
                    navigationAdapter.Navigate(PageName.OrdersList);
                }
                else
                {
                    // Credential errors are recognised from the raw response text at any status
                    // code and are checked first; they end the command after one dialog.
                    if (result.RawContent != null && (result.RawContent.Contains("Invalid login or password") || result.RawContent.Contains("Wrong authentication data") || result.RawContent.Contains("User not found")))
                    {
                        await dialogAdapter.Show(AppResources.Login_Dialog_WrongCretentialsTitle, AppResources.Login_Dialog_WrongCretentialsMessage, AppResources.Ok);
                        return;
                    }

                    // The not-activated message counts only with a 401 status, and the version
                    // message is matched at any status. Everything else goes to the shared
                    // handler.
                    if (result.Code == HttpStatusCode.Unauthorized && result.RawContent != null && result.RawContent.Contains("User account is not activated."))
                    {
                        await dialogAdapter.Show(AppResources.Login_Dialog_NoyWorkingHoursTitle, AppResources.Login_Dialog_NoyWorkingHoursMessage, AppResources.Ok);
                    }
                    else if (result.RawContent != null && result.RawContent.Contains("Version of application is lower than mandatory version."))
                    {
                        await dialogAdapter.Show(AppResources.Login_Dialog_VersionDeprecatedTitle, AppResources.Login_Dialog_VersionDeprecatedMessage, AppResources.Ok);
                    }
                    else
                    {
                        await httpHelper.HandleBasicFailures(result);
                    }
                }
            });
    }
}
