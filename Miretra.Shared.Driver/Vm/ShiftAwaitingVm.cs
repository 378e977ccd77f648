/*
 * Keeps retrying a login request every five seconds while its page is shown, and navigates back
 * once a login succeeds. OnNavigatedTo starts the loop on a background task and tags it with a
 * newly incremented generation number. OnNavigatedFrom and the quit command clear
 * _loginLoopStarted, and every pass checks both that flag and the generation, so a loop that is no
 * longer current stops. A successful response replaces the stored user, and AwaitingForShift tells
 * the view whether waiting is in progress.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.Models.Driver;
using Miretra.Models.Enums;
using System;
using System.Threading.Tasks;
using Miretra.Shared.Driver.Interfaces;

namespace Miretra.Shared.Driver.Vm
{
    public class ShiftAwaitingVm : ViewModelBase
    {
        readonly IDialogAdapter _dialogAdapter;
        readonly INavigationAdapter _navigationAdapter;
        readonly IDriverAppVariables _appVariables;
        readonly ILocationAdapter _locationAdapter;
        readonly IApiManager _apiManager;
        readonly IOrdersRefreshProvider _ordersRefreshProvider;
        readonly IDispatcherAdapter _dispatcherAdapter;
        bool _loginLoopStarted = false;
        /// <summary>
        /// Generation of the current retry loop. If the page is left and entered again, the number
        /// moves on (1 to 2), so the old loop sees a mismatch at its next check and ends instead of
        /// running alongside the new one.
        /// </summary>
        int _loginLoop = 0;
        bool _awaitingForShift = false;

        public ShiftAwaitingVm(
            IDialogAdapter dialogAdapter,
            INavigationAdapter navigationAdapter,
            IDriverAppVariables appVariables,
            ILocationAdapter locationAdapter,
            IApiManager apiManager,
            IOrdersRefreshProvider ordersRefreshProvider,
            IDispatcherAdapter dispatcherAdapter)
        {
            _dialogAdapter = dialogAdapter;
            _navigationAdapter = navigationAdapter;
            _appVariables = appVariables;
            _locationAdapter = locationAdapter;
            _apiManager = apiManager;
            _ordersRefreshProvider = ordersRefreshProvider;
            _dispatcherAdapter = dispatcherAdapter;
        }

        public void OnNavigatedTo(NavigationCase navigationCase)
        {
            if (navigationCase == NavigationCase.Forward)
            {
                _locationAdapter.StopSearchingForLocation();
                _ordersRefreshProvider.StopUpdates();
                // Pops pages until one entry is left in the backstack, so going back from here
                // lands on that remaining page.
                while (_navigationAdapter.Backstack.Count > 1)
                    _navigationAdapter.PopTopFromBackstack();
            }


            // Skips starting a loop when one is already marked as running, so a repeated arrival
            // does not start a second loop.
            if (!_loginLoopStarted)
            {
                AwaitingForShift = true;
                _loginLoopStarted = true;
                var loop = ++_loginLoop;
                Task.Run(async () =>
                {
                    await LoopLoginRequest(loop);
                });
            }
        }

        public void OnNavigatedFrom(NavigationCase navigationCase)
        {
            _loginLoopStarted = false;
        }

        public bool AwaitingForShift
        {
            get => _awaitingForShift;
            set
            {
                _awaitingForShift = value;
                RaisePropertyChanged(() => AwaitingForShift);
            }
        }

        async Task LoopLoginRequest(int loop)
        {
            var response = await _apiManager.Login(null, _appVariables.User.Id, _appVariables.User.Password, _appVariables.User.PushDeviceId, false, true);

            // Checked after the awaited call because the page may have been left, or a newer loop
            // started, while the request was pending. For example, loop 1 returning after loop 2
            // began is dropped here.
            if (!_loginLoopStarted || loop != _loginLoop)
                return;
            if (response.Success)
            {
                response.Content.LoggedIn = true;
                // Password and push id are copied from the stored user onto the response before it
                // replaces that user, so they carry over.
                response.Content.Password = _appVariables.User.Password;
                response.Content.PushDeviceId = _appVariables.User.PushDeviceId;

                _appVariables.User = response.Content;
                _loginLoopStarted = false;

                AwaitingForShift = false;

                // The loop runs on a thread-pool task, so navigation is handed to the UI thread.
                _dispatcherAdapter.RunOnUiThread(() =>
                {
                    _navigationAdapter.GoBack();
                });
                return;
            }
            // On failure, waits five seconds and retries only if this loop is still the current
            // one.
            await Task.Delay(TimeSpan.FromSeconds(5));

            if (_loginLoopStarted && loop == _loginLoop)
                LoopLoginRequest(loop);
        }

        public RelayCommand GoBackCommand => new RelayCommand(async () =>
        {
            // Nothing changes unless the user confirms the quit dialog.
            if (!await _dialogAdapter.Show(null, AppResources.ShiftAwaiting_Dialog_QuitMessage, AppResources.Yes, AppResources.Cancel))
                return;
            _loginLoopStarted = false;

            AwaitingForShift = false;
            // Clears the back stack before going back.
            _navigationAdapter.ClearBackStack();
            _navigationAdapter.GoBack();
        });
    }
}
