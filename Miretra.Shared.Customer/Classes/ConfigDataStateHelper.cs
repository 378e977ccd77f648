using System;
using System.Threading.Tasks;
using Miretra.Models.Customer;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Classes
{
    /// <summary>
    /// Downloads the remote config and keeps its parts in the app variables, so that the last good
    /// config is there on the next start too. The state tells whether any config is there yet
    /// (ConfigEmpty), whether a download is running, and the last answer of the API.
    /// </summary>
    public class ConfigDataStateHelper : IConfigDataStateHelper
    {
        private readonly IApiManager _apiManager;
        private readonly ICustomerAppVariables _appVariables;
        private readonly object _lock = new object();
        private Task _update;

        public ConfigDataStateHelper(IApiManager apiManager, ICustomerAppVariables appVariables)
        {
            _apiManager = apiManager;
            _appVariables = appVariables;

            // a config kept from an earlier start counts as a config
            ConfigDataState = new ConfigDataState { ConfigEmpty = _appVariables.Categories == null };
        }

        /// <summary>
        /// One instance for the helper's life, changed in place and passed with every StateChanged.
        /// </summary>
        public ConfigDataState ConfigDataState { get; }

        public event EventHandler<ConfigDataState> StateChanged;

        public Task UpdateConfig()
        {
            // a caller that comes while the config is downloading waits for that download
            lock (_lock)
            {
                // A finished task, failed or not, is replaced, so the next call downloads again.
                if (_update == null || _update.IsCompleted)
                {
                    // Download runs up to its first await here, inside the lock, so the
                    // DuringDownload event is raised while the lock is held.
                    _update = Download();
                }

                return _update;
            }
        }

        /// <summary>
        /// Raises no StateChanged.
        /// </summary>
        public void ClearLastApiResponse()
        {
            ConfigDataState.LastApiResponse = null;
        }

        private async Task Download()
        {
            ConfigDataState.DuringDownload = true;
            StateChanged?.Invoke(this, ConfigDataState);

            // the callers show the failure themselves (IntroductionVm), so none is shown here
            var response = await _apiManager.GetConfigData(false);

            // On failure the values already kept stay as they are and ConfigEmpty does not change.
            if (response.Success && response.Content != null)
            {
                var config = response.Content;

                // Every field but the Kuwait City location is overwritten, even with null.
                _appVariables.Categories = config.Categories;
                _appVariables.PaymentGateways = config.PaymentGateways;
                _appVariables.Introduction = config.Introduction;
                _appVariables.MandatoryVersion = config.MandatoryVersion;
                _appVariables.MiretraSupportPhone = config.MiretraSupportPhone;
                _appVariables.CustomOrderCategoryName = config.CustomOrderCategoryName;
                _appVariables.CustomOrderCloseMessageEN = config.CustomOrderCloseMessageEN;
                _appVariables.CustomOrderCloseMessageAR = config.CustomOrderCloseMessageAR;
                _appVariables.CustomOrderInactiveTitleEN = config.CustomOrderInactiveTitleEN;
                _appVariables.CustomOrderInactiveTitleAR = config.CustomOrderInactiveTitleAR;
                _appVariables.CustomOrderInactiveMessageEN = config.CustomOrderInactiveMessageEN;
                _appVariables.CustomOrderInactiveMessageAR = config.CustomOrderInactiveMessageAR;
                if (config.KuwaitCityLocation != null)
                {
                    _appVariables.KuwaitCityLocation = config.KuwaitCityLocationLatLon;
                }

                // A config without categories still counts as empty.
                ConfigDataState.ConfigEmpty = _appVariables.Categories == null;
            }

            // Set on success and failure alike, after the app variables, so a handler sees both
            // together.
            ConfigDataState.LastApiResponse = response;
            ConfigDataState.DuringDownload = false;
            StateChanged?.Invoke(this, ConfigDataState);
        }
    }
}
