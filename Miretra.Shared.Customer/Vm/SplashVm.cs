/*
 * Runs the splash screen's startup work: it refreshes remote config, the cached area list and two
 * special vendors, logs a saved user in again, and picks the first page. StartUp has two paths.
 * With no config yet, one background task does everything in order and stops if config is still
 * empty after the update. With config present, each job runs as its own unawaited task, so they
 * run in parallel and StartUp returns before any of them finishes. GetStartPage uses none of their
 * results.
 */
using GalaSoft.MvvmLight;
using Miretra.IAdapters;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using System.Threading.Tasks;
using Miretra.Models;
using Miretra.Models.Api;
using Miretra.Models.Customer;
using System.Linq;
using Order = Miretra.Models.Customer.Order;

namespace Miretra.Shared.Customer.Vm
{
    public class SplashVm : ViewModelBase
    {
        private readonly ILocationAdapter _locationAdapter;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IApiManager _apiManager;
        private readonly IAreasCache _areasCache;
        private readonly IConfigDataStateHelper _configDataStateHelper;
        private readonly IUserPromoCodesHelper _userPromoCodesHelper;
        private readonly ISpecialVendorsCache _specialVendorsCache;
        private readonly IAppVersionAdapter _appVersionAdapter;

        public SplashVm(ILocationAdapter locationAdapter, ICustomerAppVariables appVariables, IApiManager apiManager, IAreasCache areasCache, IConfigDataStateHelper configDataStateHelper, IUserPromoCodesHelper userPromoCodesHelper, 
            ISpecialVendorsCache specialVendorsCache, IAppVersionAdapter appVersionAdapter)
        {
            _locationAdapter = locationAdapter;
            _appVariables = appVariables;
            _apiManager = apiManager;
            _areasCache = areasCache;
            _configDataStateHelper = configDataStateHelper;
            _userPromoCodesHelper = userPromoCodesHelper;
            _specialVendorsCache = specialVendorsCache;
            _appVersionAdapter = appVersionAdapter;
        }

        public void StartUp()
        {
            // Here the areas and vendor requests are chained after UpdateConfig and skipped if
            // config is still empty afterwards.
            if (_configDataStateHelper.ConfigDataState.ConfigEmpty)
            {
                Task.Run(async () =>
                {
                    await _configDataStateHelper.UpdateConfig(); // wait until remote config updated or already existing configs loaded from cache
                    if (_configDataStateHelper.ConfigDataState.ConfigEmpty) return;
                    var areasResponse = await _apiManager.GetAreas();
                    if (areasResponse.Success)
                    {
                        _areasCache.SaveAreas(areasResponse.Content);
                    }

                    // Each vendor is fetched by the Id the cache holds for it and saved only on
                    // success; a failed call saves nothing.
                    var pharmacyResponse = await _apiManager.GetVendor(_specialVendorsCache.GetId(CachedVendor.Pharmacy));
                    if (pharmacyResponse.Success)
                    {
                        _specialVendorsCache.Save(CachedVendor.Pharmacy, pharmacyResponse.Content);
                    }
                    var miretraResponse = await _apiManager.GetVendor(_specialVendorsCache.GetId(CachedVendor.Miretra));
                    if (miretraResponse.Success)
                    {
                        _specialVendorsCache.Save(CachedVendor.Miretra, miretraResponse.Content);
                    }

                });
            }
            else
            {
                // With config already present, the other requests start without waiting for this
                // refresh.
                Task.Run(async () =>
                {
                    await _configDataStateHelper.UpdateConfig(); // wait until remote config updated or already existing configs loaded from cache
                });

                // Only a user marked LoggedIn is authenticated again, using the stored Id,
                // Password and PushDeviceId; a null User counts as not logged in.
                if (_appVariables.User?.LoggedIn ?? false)
                {
                    Task.Run(async () =>
                    {
                        var loginResponse = await _apiManager.Login(null, _appVariables.User.Id, _appVariables.User.Password, _appVariables.User.PushDeviceId);
                        if (loginResponse.Success)
                        {
                            // The returned user replaces the stored one, so the locally held
                            // password, push id and current address are copied onto it first.
                            // Order Ids become Order stubs that carry only an Id, and OrdersCount
                            // is 0 when Orders is null. Promo codes pass through the helper's
                            // filtering and ordering. On failure the stored user is kept.
                            loginResponse.Content.LoggedIn = true;
                            loginResponse.Content.Password = _appVariables.User.Password;
                            loginResponse.Content.OrderList = loginResponse.Content.Orders?.Select(orderId => new Order { Id = orderId }).ToList();
                            loginResponse.Content.OrdersCount = loginResponse.Content.Orders != null ? loginResponse.Content.Orders.Count : 0;
                            loginResponse.Content.PushDeviceId = _appVariables.User.PushDeviceId;
                            loginResponse.Content.AvailablePromoCodes = _userPromoCodesHelper.GetProperActiveAndOrderedList(loginResponse.Content.AvailablePromoCodes);
                            loginResponse.Content.CurrentAddress = _appVariables.User.CurrentAddress;
                            _appVariables.User = loginResponse.Content;
                        }
                    });
                }

                Task.Run(async () =>
                {
                    var areasResponse = await _apiManager.GetAreas();
                    if(areasResponse.Success)
                    {
                        _areasCache.SaveAreas(areasResponse.Content);
                    }
                });

                Task.Run(async () =>
                {
                    var pharmacyResponse = await _apiManager.GetVendor(_specialVendorsCache.GetId(CachedVendor.Pharmacy));
                    if (pharmacyResponse.Success)
                    {
                        _specialVendorsCache.Save(CachedVendor.Pharmacy, pharmacyResponse.Content);
                    }
                });

                Task.Run(async () =>
                {
                    var miretraResponse = await _apiManager.GetVendor(_specialVendorsCache.GetId(CachedVendor.Miretra));
                    if (miretraResponse.Success)
                    {
                        _specialVendorsCache.Save(CachedVendor.Miretra, miretraResponse.Content);
                    }
                });
            }
        }

        public PageName GetStartPage()
        {
            // Checks run in priority order: a first run goes to onboarding even without location
            // permission, then missing permission leads to its page, and anything else goes to the
            // home page.
            if (_appVariables.FirstRun)
            {
                return PageName.OnboardingPage;
            }
            else if (!_locationAdapter.HasLocationPermissions)
            {
                return PageName.LocationNotGrantedPage;
            }

            return PageName.HomePage;
        }

        public string VersionNumber => _appVersionAdapter.AppVersion;
    }
}
