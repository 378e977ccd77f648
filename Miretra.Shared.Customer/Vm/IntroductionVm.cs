/*
 * Shows the introduction once configuration data is available, and otherwise shows a downloading
 * or connection-problem state. The config state is evaluated both on arrival and on each
 * `StateChanged` event from the config helper. When downloaded, the page skips itself through
 * `NextCommand` if there is no introduction, or if it is scheduled and the date check fails.
 * `NextCommand` goes to Welcome when location permission is held and to the permission page
 * otherwise. The `State` and `Introduction` setters raise their notifications through the
 * dispatcher, so the event handler can set them from any thread.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using System.Threading.Tasks;

namespace Miretra.Shared.Customer.Vm
{
    public class IntroductionVm : ViewModelBase
    {
        private readonly ILocationAdapter _locationAdapter;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IDispatcherAdapter _dispatcherAdapter;

        private readonly ICustomerAppVariables _appVariables;
        private readonly IConfigDataStateHelper _configDataStateHelper;
        private readonly IHttpHelper _httpHelper;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly ILanguageAdapter _languageAdapter;

        private ConfigDownloadState _state;
        private Introduction _introduction;
        private Language _currentLanguage;

        public IntroductionVm(ILocationAdapter locationAdapter,
            INavigationAdapter navigationAdapter,
            IDispatcherAdapter dispatcherAdapter,
            IApiManager apiManager,
            ICustomerAppVariables appVariables,
            IConfigDataStateHelper configDataStateHelper,
            IHttpHelper httpHelper,
            IDateTimeHelper dateTimeHelper,
            ILanguageAdapter languageAdapter)
        {
            _locationAdapter = locationAdapter;
            _navigationAdapter = navigationAdapter;
            _dispatcherAdapter = dispatcherAdapter;
            _appVariables = appVariables;
            _configDataStateHelper = configDataStateHelper;
            _httpHelper = httpHelper;
            _dateTimeHelper = dateTimeHelper;
            _languageAdapter = languageAdapter;

            // Subscribed once here, so later config updates, including those started by a retry,
            // reach this instance.
            _configDataStateHelper.StateChanged += ConfigDataStateChanged;
        }

        private void ConfigDataStateChanged(object sender, ConfigDataState e)
        {
            // Mirrors the logic of `OnNavigatedTo`, but never starts a download, and calls
            // `HandleBasicFailures` without awaiting it.
            if (e.ConfigEmpty)
            {
                if (e.DuringDownload)
                {
                    State = ConfigDownloadState.Downloading;
                }
                else if (e.LastApiResponse != null)
                {
                    State = ConfigDownloadState.ConnectionProblem;
                    _httpHelper.HandleBasicFailures(e.LastApiResponse);
                    // Clearing the response keeps the same failure from being handled again on the
                    // next check.
                    _configDataStateHelper.ClearLastApiResponse();
                }
            }
            else
            {
                State = ConfigDownloadState.Downloaded;
                Introduction = _appVariables.Introduction;

                // With no introduction configured, the page is skipped at once.
                if (_appVariables.Introduction == null)
                {
                    NextCommand.Execute(null);
                }
                else if (_appVariables.Introduction.ScheduledVisibility && !_dateTimeHelper.ScheduledIntroMessageDateCheck())
                {
                    NextCommand.Execute(null);
                }
            }
        }

        public async Task OnNavigatedTo()
        {
            CurrentLanguage = _languageAdapter.CurrentLanguage;

            // Three cases while config is empty: downloading, a stored failure, or neither. Only
            // in the last does this method start `UpdateConfig`. `State` is left unchanged there
            // until the helper reports.
            if (_configDataStateHelper.ConfigDataState.ConfigEmpty)
            {
                if (_configDataStateHelper.ConfigDataState.DuringDownload)
                {
                    State = ConfigDownloadState.Downloading;
                    return;
                }
                else if (_configDataStateHelper.ConfigDataState.LastApiResponse != null)
                {
                    State = ConfigDownloadState.ConnectionProblem;
                    await _httpHelper.HandleBasicFailures(_configDataStateHelper.ConfigDataState.LastApiResponse);
                    _configDataStateHelper.ClearLastApiResponse();
                }
                else
                {
                    _configDataStateHelper.UpdateConfig();
                }
            }
            else
            {
                // Same outcome as the handler's downloaded branch, for when the config was already
                // present before arrival.
                State = ConfigDownloadState.Downloaded;
                Introduction = _appVariables.Introduction;

                if (_appVariables.Introduction == null)
                {
                    NextCommand.Execute(null);
                }
                else if (_appVariables.Introduction.ScheduledVisibility && !_dateTimeHelper.ScheduledIntroMessageDateCheck())
                {
                    NextCommand.Execute(null);
                }
            }
        }

        public Language CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                _currentLanguage = value;
                RaisePropertyChanged(() => CurrentLanguage);
            }
        }

        public ConfigDownloadState State
        {
            get => _state;
            set
            {
                _state = value;
                // The field is set at once, but the change notification runs on the UI thread.
                _dispatcherAdapter.RunOnUiThread(() =>
                {
                    RaisePropertyChanged(() => State);
                });
            }
        }

        public Introduction Introduction
        {
            get => _introduction;
            set
            {
                _introduction = value;
                _dispatcherAdapter.RunOnUiThread(() =>
                {
                    RaisePropertyChanged(() => Introduction);
                });
            }
        }

        /// <summary>
        /// Restarts the download; progress comes back through `ConfigDataStateChanged`.
        /// </summary>
        public RelayCommand RetryConfigDownloadCommand
            => new RelayCommand(() => _configDataStateHelper.UpdateConfig());

        public RelayCommand NextCommand
            => new RelayCommand(() =>
            {
                // Chooses the next page by the current location permission.
                _navigationAdapter.Navigate(_locationAdapter.HasLocationPermissions ? PageName.Welcome : PageName.LocationPermission);
            });

        public enum ConfigDownloadState
        {
            Downloading,
            ConnectionProblem,
            Downloaded
        }
    }
}
