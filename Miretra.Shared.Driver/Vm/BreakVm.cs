/*
 * View model for the break screen: ending a break asks for confirmation, logs the stored user in
 * again through the API, then returns to the previous page or, on failure, shows an error and
 * opens the login page. It records the break's end time in the shared app variables both when the
 * page is left and when the driver confirms ending the break. A successful login result replaces
 * the shared user.
 */
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Enums;
using Miretra.Shared.Driver.Interfaces;
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using DriverUser = Miretra.Models.Driver.User;

namespace Miretra.Shared.Driver.Vm
{
    public class BreakVm : ViewModelBase
    {
        private readonly IDialogAdapter _dialogAdapter;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IDriverAppVariables _appVariables;
        private readonly IApiManager _apiManager;
      
        public BreakVm(IDialogAdapter dialogAdapter, INavigationAdapter navigationAdapter, IDriverAppVariables appVariables, IApiManager apiManager)
        {
            _dialogAdapter = dialogAdapter;
            _navigationAdapter = navigationAdapter;
            _appVariables = appVariables;
            _apiManager = apiManager;
        }

        public void OnNavigatedFrom(NavigationCase navigationCase)
        {
            // This runs on every navigation away, whatever navigationCase is, so the time is
            // stamped again after GoBackCommand has already set it.
            _appVariables.LastBreakTime = DateTime.Now;
        }

        public RelayCommand GoBackCommand
        {
            get
            {
                // A new command instance is created on each read of the property.
                return new RelayCommand(async () =>
                {
                    if (await _dialogAdapter.Show(null, AppResources.Break_Dialog_EndBreak, AppResources.Yes, AppResources.Cancel))
                    {
                        _appVariables.LastBreakTime = DateTime.Now;
                        
                        var loginUser = await _apiManager.Login(null, _appVariables.User.Id, _appVariables.User.Password, _appVariables.User.PushDeviceId, false, true);
                        if (loginUser.Success)
                        {
                            // The stored password is copied onto the returned user before it
                            // replaces _appVariables.User, so the new user object still holds it.
                            loginUser.Content.LoggedIn = true;
                            loginUser.Content.Password = _appVariables.User.Password;
                            _appVariables.User = loginUser.Content;
                            _navigationAdapter.GoBack();
                        }
                        else
                        {
                            await _dialogAdapter.Show(null, AppResources.Break_Dialog_RelogError, AppResources.Ok);
                            // Navigation waits until the error dialog closes, because that Show
                            // call is awaited.
                            _navigationAdapter.Navigate(PageName.LOGIN);
                        }
                    }
                });
            }
        }
    }
}
