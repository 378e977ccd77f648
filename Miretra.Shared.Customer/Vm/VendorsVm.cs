/*
 * Lists vendors for the current order's category and delivery area, ordered with open vendors
 * first, then those whose keywords contain "Featured Offers", then by estimated delivery time.
 * There are two sources. _initialVendorList is loaded from IApiManager in OnNavigatedTo.
 * _searchResults is pushed by ICachedProductsSearchManager events once SearchPattern has at least
 * three characters. The Vendors getter picks one source and filters it by AppliedFilters. Values
 * come back from the Areas and Filters pages through the Exposed properties of AreasVm and
 * FilterVendorsVm. OnBackNavigatedFrom resets the search state and clears the search cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class VendorsVm : ViewModelBase
    {
        readonly IApiManager _apiManager;
        readonly ICustomerAppVariables _appVariables;
        readonly INavigationAdapter _navigationAdapter;
        readonly IDistanceManager _distanceManager;
        readonly ICachedProductsSearchManager _cachedProductsSearchManager;
        readonly IOrderCreator _orderCreator;
        readonly IDispatcherAdapter _dispatcherAdapter;
        readonly IAnalytics _analytics;

        Order _newOrder;
        string _searchPattern;
        bool _showLoader;
        bool _searchingInProgress;
        List<Vendor> _initialVendorList = new List<Vendor>();
        List<Vendor> _searchResults = new List<Vendor>();

        public VendorsVm(
            IApiManager apiManager,
            ICustomerAppVariables appVariables,
            INavigationAdapter navigationAdapter,
            IDistanceManager distanceManager,
            ICachedProductsSearchManager cachedProductsSearchManager,
            IOrderCreator orderCreator,
            IDispatcherAdapter dispatcherAdapter,
            IAnalytics analytics)
        {
            _apiManager = apiManager;
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _distanceManager = distanceManager;
            _cachedProductsSearchManager = cachedProductsSearchManager;
            _orderCreator = orderCreator;
            _dispatcherAdapter = dispatcherAdapter;
            _analytics = analytics;

            // The handlers send their property changes through IDispatcherAdapter.RunOnUiThread,
            // so these events may be raised from any thread.
            _cachedProductsSearchManager.SearchInProgressStatusChanged += OnSearchInProgressStatusChanged;
            _cachedProductsSearchManager.SearchResultChanged += OnSearchResultChanged;
        }

        void OnSearchResultChanged(object sender, List<Vendor> searchResults)
        {
            // Each result gets a delivery estimate from the vendor's first location to the order's
            // destination, using the vendor's average preparation time.
            foreach (var searchResult in searchResults)
            {
                var vendorLocation = searchResult.Locations?.FirstOrDefault()?.LocationPoint?.LatLon;
                searchResult.EstimatedTime = _distanceManager.GetEstimatedDeliveryTime(vendorLocation, 
                    _orderCreator.Order?.To?.LocationPoint?.LatLon, searchResult.AveragePreparationTime);
            }

            // Closed sorts after open. In the descending step, true comes before false, and a null
            // from missing Keywords comes last. For example, an open "Featured Offers" vendor at
            // 30 minutes lists ahead of an open plain vendor at 10 minutes.
            _searchResults = searchResults.OrderBy(s => s.IsClosed).ThenByDescending(s => s.Keywords?.Contains("Featured Offers")).ThenBy(s => s.EstimatedTime).ToList();

            _dispatcherAdapter.RunOnUiThread(() =>
            {
                RaisePropertyChanged(() => Vendors);
            });
        }

        void OnSearchInProgressStatusChanged(object sender, bool inProgress)
        {
            _dispatcherAdapter.RunOnUiThread(() =>
            {
                SearchingInProgress = inProgress;
            });
        }

        public async Task OnNavigatedTo()
        {
            NewOrder = _orderCreator.Order;

            // With the Areas page in the backstack, a full address picked there takes priority
            // over a bare area. A bare area becomes a Location holding only its AreaModel and
            // point. The Areas entry is then popped.
            if (_navigationAdapter.Backstack.Contains(PageName.Areas))
            {
                var newAddress = SimpleIoc.Default.GetInstance<AreasVm>().ExposedAddress;
                var newArea = SimpleIoc.Default.GetInstance<AreasVm>().ExposedArea;

                if (newAddress != null)
                {
                    _orderCreator.Order.To = newAddress;
                }
                else if (newArea != null)
                {
                    _orderCreator.Order.To = new Location
                    {
                        DetailedAddress = new AddressDetails
                        {
                            AreaModel = newArea
                        },
                        LocationPoint = newArea.LocationPoint
                    };
                }

                _navigationAdapter.PopTopFromBackstack();
            }

            ShowLoader = true;

            // On the first load, keywords are awaited, and a failure leaves the page. Otherwise
            // the cached keywords are shown at once and refreshed in a background task that is not
            // awaited, so the refresh only affects later visits.
            if (_appVariables.VendorKeywords == null)
            {
                var keywordsResponse = await _apiManager.GetVendorKeywords(true);

                if (!keywordsResponse.Success)
                {
                    _navigationAdapter.GoBack();
                    return;
                }

                QuickFilters = keywordsResponse.Content.Where(f => f.Featured).ToList();

                _appVariables.VendorKeywords = keywordsResponse.Content;
            }
            else
            {
                QuickFilters = _appVariables.VendorKeywords.Where(f => f.Featured).ToList();

                Task.Run(async () =>
                {
                    var keywordsResponse = await _apiManager.GetVendorKeywords(true);

                    if (keywordsResponse.Success)
                    {
                        _appVariables.VendorKeywords = keywordsResponse.Content;
                    }
                });
            }
            RaisePropertyChanged(() => QuickFilters);

            // Applied filters start empty on every forward navigation, and a new list replaces any
            // earlier one.
            AppliedFilters = new List<Keyword>();
            RaisePropertyChanged(() => AppliedFilters);

            // The area id is null when the destination has no AreaModel.
            var vendorsResponse = await _apiManager.GetVendors(_orderCreator.Order.CategoryId, _orderCreator.Order.To?.DetailedAddress?.AreaModel?.Id, true);

            if (vendorsResponse.Success)
            {
                foreach (var vendor in vendorsResponse.Content)
                {
                    var vendorLocation = vendor.Locations?.FirstOrDefault()?.LocationPoint?.LatLon;
                    vendor.EstimatedTime = _distanceManager.GetEstimatedDeliveryTime(vendorLocation, 
                        _orderCreator.Order?.To?.LocationPoint?.LatLon, vendor.AveragePreparationTime);
                }    

                // Same estimate and ordering as the search results. If the request fails,
                // _initialVendorList keeps its previous value, which is null after
                // OnBackNavigatedFrom, and Vendors then returns null.
                _initialVendorList = vendorsResponse.Content.OrderBy(s => s.IsClosed).ThenByDescending(s => s.Keywords?.Contains("Featured Offers")).ThenBy(s => s.EstimatedTime).ToList();
            }

            RaisePropertyChanged(() => Vendors);

            ShowLoader = false;
        }

        public void OnBackNavigatedTo()
        {
            // A null result from the filter page keeps the current filters. Otherwise the returned
            // list replaces them and the vendor list is re-filtered.
            var newFilters = SimpleIoc.Default.GetInstance<FilterVendorsVm>().ExposedSelectedFilters;
            if (newFilters != null)
            {
                AppliedFilters = newFilters;
                RaisePropertyChanged(() => Vendors);
            }

            RaisePropertyChanged(() => AppliedFilters);

            // Coming back to this page empties the products of the first cart entry, so an earlier
            // vendor's selection does not carry over.
            if (_orderCreator.Order.Cart?.FirstOrDefault()?.Products?.Count > 0)
            {
                _orderCreator.Order.Cart?.FirstOrDefault()?.Products?.Clear();
            }
        }

        public void OnBackNavigatedFrom()
        {
            // The fields are reset directly, without change notifications. Vendors returns null
            // until the next successful load.
            _initialVendorList = null;
            _searchPattern = null;
            _searchingInProgress = false;
            _searchResults.Clear();
            _cachedProductsSearchManager.ClearCache();
        }

        public List<Keyword> QuickFilters { get; set; }

        public List<Keyword> AppliedFilters { get; set; }

        public Order NewOrder
        {
            get => _newOrder;
            set
            {
                _newOrder = value;
                RaisePropertyChanged(() => NewOrder);
            }
        }

        /// <summary>
        /// Each read builds a new collection. A pattern of three or more characters selects the
        /// search results, and anything shorter selects the initial list. Filters combine with OR.
        /// For example, with filters A and B applied, a vendor whose keywords hold only B is kept,
        /// and one with neither is dropped.
        /// </summary>
        public ObservableCollection<Vendor> Vendors
        {
            get
            {
                if(_initialVendorList == null)
                    return null;

                if (!string.IsNullOrEmpty(_searchPattern) && _searchPattern.Length >= 3)
                {
                    var filteredSearchResults = AppliedFilters != null && AppliedFilters.Count > 0 ? _searchResults.Where(v => AppliedFilters.Any(f => v.Keywords?.Contains(f.Id) == true)) : _searchResults;
                    return new ObservableCollection<Vendor>(filteredSearchResults);
                }

                var filteredVendors = AppliedFilters != null && AppliedFilters.Count > 0 ? _initialVendorList.Where(v => AppliedFilters.Any(f => v.Keywords?.Contains(f.Id) == true)) : _initialVendorList;
                return new ObservableCollection<Vendor>(filteredVendors);
            }
        }

        public bool SearchingInProgress
        {
            get => _searchingInProgress;
            set
            {
                _searchingInProgress = value;
                RaisePropertyChanged(() => SearchingInProgress);
            }
        }

        public string SearchPattern
        {
            get => _searchPattern;
            set
            {
                _searchPattern = value;

                // Under three characters no search starts, and Vendors is refreshed so it falls
                // back to the initial list. Longer patterns return their results later through
                // OnSearchResultChanged.
                if (string.IsNullOrEmpty(value) || value.Length < 3)
                {
                    RaisePropertyChanged(() => Vendors);
                    return;
                }

                // NewOrder, set in OnNavigatedTo, must be non-null before a search pattern is
                // entered.
                _cachedProductsSearchManager.SetupNewSearch(value, NewOrder.CategoryName, NewOrder.To?.DetailedAddress?.AreaModel?.Id);
            }
        }

        public bool ShowLoader
        {
            get => _showLoader;
            set
            {
                _showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
            }
        }

        /// <summary>
        /// Logged-out users go to login and others to the custom order page. The backstack is then
        /// trimmed to a single entry, so going back skips the pages in between.
        /// </summary>
        public RelayCommand GoToCustomOrderCommand => new RelayCommand(async () =>
        {
            if (!_appVariables.User.LoggedIn)
            {
                _navigationAdapter.Navigate(PageName.LoginRegister);
            }
            else
            {
                _navigationAdapter.Navigate(PageName.CustomOrder);
            }

            while (_navigationAdapter.Backstack.Count > 1)
            {
                _navigationAdapter.PopTopFromBackstack();
            }
        });

        public RelayCommand<Vendor> ScheduleDeliveryCommand => new RelayCommand<Vendor>((vendor) =>
        {
            _orderCreator.Order.Vendor = vendor;
            _navigationAdapter.Navigate(PageName.ChooseTime);
        });
        
        public RelayCommand<Tuple<int, string>> SendDepthScrollEventCommand => new RelayCommand<Tuple<int, string>>((scrollParameters) =>
        {
            _analytics.TrackScrollDepth(scrollParameters);
        });

        public RelayCommand<Vendor> SelectVendorCommand => new RelayCommand<Vendor>((vendor) =>
        {
            // Unlike ScheduleDeliveryCommand, this command tolerates a missing order and still
            // opens Categories.
            if (_orderCreator.Order != null)
            {
                _orderCreator.Order.Vendor = vendor;
            }
            _navigationAdapter.Navigate(PageName.Categories);
        });

        public RelayCommand<Keyword> SelectFilterCommand => new RelayCommand<Keyword>((filter) =>
        {
            // Toggles by Id: a filter already applied is removed, including any duplicates, and
            // otherwise it is added. The list is changed in place, so both notifications are
            // raised by hand. This needs AppliedFilters to be non-null, which OnNavigatedTo
            // ensures.
            if (AppliedFilters.Any(f => f.Id == filter.Id))
            {
                AppliedFilters.RemoveAll(f => f.Id == filter.Id);
            }
            else
            {
                AppliedFilters.Add(filter);
            }

            RaisePropertyChanged(() => AppliedFilters);
            RaisePropertyChanged(() => Vendors);

        });

        public RelayCommand GoToFiltersCommand => new RelayCommand(() =>
        {
            // Hands over the current list instance so the filter page starts from the filters
            // already applied.
            SimpleIoc.Default.GetInstance<FilterVendorsVm>().ExposedSelectedFilters = AppliedFilters;
            _navigationAdapter.Navigate(PageName.Filters);
        });

        public RelayCommand GoBackCommand => new RelayCommand(() =>
        {
            _navigationAdapter.GoBack();
        });
    }
}
