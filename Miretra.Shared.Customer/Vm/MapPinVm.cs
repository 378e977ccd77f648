/*
 * Drives a map page where the customer places a pin or searches for an address, and keeps the pin,
 * the matched area and the address text in step. OnNavigatedTo reads one-shot values that the
 * calling page left in the Exposed properties, then sets the pin, area and address text. After
 * that, the geocoding and location-search managers push results back through event handlers, which
 * marshal UI updates onto the dispatcher. Commands move the pin, run a debounced text search, pick
 * a search result, or hand the chosen address back to the previous page or on to SpecifyAddressVm.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class MapPinVm : GalaSoft.MvvmLight.ViewModelBase
    {
        #region Protected Parameters For Injection

        /// <summary>
        /// All services are supplied through the constructor; the two search managers are also
        /// event sources that this view model subscribes to for its whole lifetime.
        /// </summary>
        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly ICachedGeoCodedAddressesManager _geoCodeManager;
        private readonly ICachedLocationsSearchManager _locationSearchManager;
        private readonly IMapHelper _mapHelper;
        private readonly IDispatcherAdapter _dispatcherAdapter;
        private readonly IAreasCache _areasCache;
        private readonly ICustomerValidator _validator;
        private readonly IApiManager _apiManager;
        private readonly IOrderCreator _orderCreator;
        private readonly IBottomBarPopupAdapter _bottomBarPopupAdapter;

        #endregion

        #region Public Parameters

        /// <summary>
        /// Current pin position. Commands and OnNavigatedTo replace it, but only CachedAreaFound,
        /// UpdateInputCommand's search results and the selection path raise change notifications
        /// for it.
        /// </summary>
        public LatLon PinLatLon { get; set; }
        /// <summary>
        /// Area under the pin; its Available flag is recomputed against _availableAreas each time
        /// Area is reassigned, and PinValid mirrors it.
        /// </summary>
        public Area Area { get; set; }
        /// <summary>
        /// Last resolved address for the pin. Its Id, Info and Contact are carried onto every
        /// replacement so that editing an existing saved address keeps them.
        /// </summary>
        public Location GeoCodedAddress { get; set; }
        public string InputAddress { get; set; }
        /// <summary>
        /// Set to true only by LoadMoreResultsCommand; every new forward navigation, text edit or
        /// clear resets it to false.
        /// </summary>
        public bool GetResultsFromGoogle { get; set; }
        private bool _loadingAddress;
        private bool _inputEditingEnabled;
        private bool _skipMapButtonVisibility;
        private bool _pinValid;
        private PageMode _pageMode;
        private SpecifyAddressVm.AddressType _addressType;
        private bool _loaderVisibility;
        private Location _exposedAddress;
        /// <summary>
        /// One-shot handoff slot: reading it returns the stored address and clears it to null, so a
        /// second read gets null. OnNavigatedTo and SkipMapCommand read the backing field directly,
        /// so they do not consume it.
        /// </summary>
        public Location ExposedAddress
        {
            get
            {
                var result = _exposedAddress;
                _exposedAddress = null;
                return result;
            }
            set => _exposedAddress = value;
        }

        private PageMode _exposedPageMode;

        /// <summary>
        /// One-shot handoff: reading returns the stored mode and resets it to EditPinOnly, so a
        /// caller that sets nothing gets the pin-only mode on the next forward navigation.
        /// </summary>
        public PageMode ExposedPageMode
        {
            get
            {
                var result = _exposedPageMode;
                _exposedPageMode = PageMode.EditPinOnly;
                return result;
            }
            set => _exposedPageMode = value;
        }

        private SpecifyAddressVm.AddressType _exposedAddressType;

        /// <summary>
        /// One-shot handoff that resets to Delivery after each read.
        /// </summary>
        public SpecifyAddressVm.AddressType ExposedAddressType
        {
            get
            {
                var result = _exposedAddressType;
                _exposedAddressType = SpecifyAddressVm.AddressType.Delivery;
                return result;
            }
            set => _exposedAddressType = value;
        }

        private List<Area> _exposedAvailableAreas;

        /// <summary>
        /// One-shot handoff that resets to null after each read; when it is null, OnNavigatedTo
        /// falls back to the areas cache.
        /// </summary>
        public List<Area> ExposedAvailableAreas
        {
            get
            {
                var result = _exposedAvailableAreas;
                _exposedAvailableAreas = null;
                return result;
            }
            set => _exposedAvailableAreas = value;
        }

        public bool LoaderVisibility
        {
            get => _loaderVisibility;
            set
            {
                _loaderVisibility = value;
                RaisePropertyChanged(() => LoaderVisibility);
            }
        }

        /// <summary>
        /// Areas the pin may be placed in. When null, LocationResultChanged marks every result
        /// available, while the area checks mark the pin unavailable.
        /// </summary>
        private List<Area> _availableAreas;
        /// <summary>
        /// Order saved before a partner selection replaces it with a new one; restored when this
        /// page is navigated back to, and cleared on every forward navigation.
        /// </summary>
        private Order _orderBackup;

        public ObservableCollection<VendorLocation> SearchResults { get; set; }

        public MapPinVm(
            ICustomerAppVariables appVariables,
            INavigationAdapter navigationAdapter,
            ICachedGeoCodedAddressesManager geoCodeManager,
            ICachedLocationsSearchManager locationSearchManager,
            IMapHelper mapHelper,
            IDispatcherAdapter dispatcherAdapter,
            IAreasCache areasCache,
            ICustomerValidator validator,
            IApiManager apiManager,
            IOrderCreator orderCreator,
            IBottomBarPopupAdapter bottomBarPopupAdapter)
        {
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _geoCodeManager = geoCodeManager;
            _locationSearchManager = locationSearchManager;
            _mapHelper = mapHelper;
            _dispatcherAdapter = dispatcherAdapter;
            _areasCache = areasCache;
            _validator = validator;
            _apiManager = apiManager;
            _orderCreator = orderCreator;
            _bottomBarPopupAdapter = bottomBarPopupAdapter;

            // Handlers are attached once here and never detached, so they fire for every search
            // started by either manager.
            _geoCodeManager.SearchInProgressStatusChanged += GeoCodeInProgressChanged;
            _geoCodeManager.SearchResultChanged += GeoCodeResultChanged;
            _locationSearchManager.SearchInProgressStatusChanged += LocationInProgressChanged;
            _locationSearchManager.SearchResultChanged += LocationResultChanged;
            _locationSearchManager.CachedAreaFound += CachedAreaFound;
        }

        /// <summary>
        /// Forward navigation fully resets the page from the Exposed handoffs. Backward navigation
        /// only restores an order that a partner selection replaced before leaving for the order
        /// summary.
        /// </summary>
        public void OnNavigatedTo(NavigationCase navigationCase)
        {
            if (navigationCase == NavigationCase.GoingForwards)
            {
                _pageMode = ExposedPageMode;
                _addressType = ExposedAddressType;
                // The skip button is hidden only in EditPinOnly mode.
                SkipMapButtonVisibility = _pageMode != PageMode.EditPinOnly;

                // Caches are cleared so that results from a previous visit are not reused for the
                // new pin.
                _geoCodeManager.ClearCache();
                _locationSearchManager.ClearCache();

                var exposedAddress = _exposedAddress;
                GeoCodedAddress = exposedAddress;
                var exposedLatLon = exposedAddress?.LocationPoint?.LatLon;
                // The pin starts at the handed-in address, copied into a new LatLon. Failing that,
                // it uses the user's current address, then KuwaitCityLocation.
                PinLatLon = exposedLatLon != null
                    ? new LatLon(exposedLatLon.Lat, exposedLatLon.Lon)
                    : _appVariables.User?.CurrentAddress?.LocationPoint?.LatLon ?? _appVariables.KuwaitCityLocation;

                var cachedAreas = _areasCache.GetCachedAreas();
                Area = cachedAreas != null ? _mapHelper.GetAreaFromLatLon(cachedAreas, PinLatLon) : null;
                // Reading ExposedAvailableAreas clears it, so the list applies to this visit only.
                _availableAreas = ExposedAvailableAreas ?? _areasCache.GetCachedAreas();

                if (Area != null)
                    Area.Available = _availableAreas?.FirstOrDefault(a => a.Id == Area?.Id) != null;

                PinValid = Area?.Available ?? false;

                // For a valid handed-in address, the text is its Name. Failing that, it is street
                // plus number (Street "Main", StreetNumber "5" gives "Main 5"), and with no street
                // it is the area name. Otherwise the text is cleared and a reverse geocode of the
                // pin fills it in later.
                if (_validator.IsValidAddress(exposedAddress))
                {
                    GeoCodedAddress.Address =
                        !string.IsNullOrEmpty(exposedAddress?.Name)
                            ? exposedAddress.Name
                            : (string.IsNullOrEmpty(exposedAddress?.DetailedAddress?.Street)
                                ? exposedAddress?.DetailedAddress?.AreaModel.Name
                                : exposedAddress?.DetailedAddress?.Street + " " + exposedAddress?.DetailedAddress?.StreetNumber);

                    InputAddress = GeoCodedAddress.Address;
                    RaisePropertyChanged(() => InputAddress);
                }
                else
                {
                    InputAddress = string.Empty;
                    RaisePropertyChanged(() => InputAddress);
                    _geoCodeManager.SetupNewSearch(PinLatLon);
                }


                // Search state is reset on every forward visit so that stale results from a
                // previous visit are not shown.
                GetResultsFromGoogle = false;
                SearchResults = null;
                RaisePropertyChanged(() => SearchResults);
                _orderBackup = null;
            }
            if (navigationCase == NavigationCase.GoingBack)
            {
                if (_orderBackup != null)
                    _orderCreator.Order = _orderBackup;
            }
        }

        /// <summary>
        /// Marks each result available when its area id appears in _availableAreas, or when no list
        /// is set. Results are published only while the input holds at least three characters,
        /// matching the threshold in UpdateInputCommand.
        /// </summary>
        private void LocationResultChanged(object sender, List<VendorLocation> e)
        {
            foreach (var vendorLocation in e)
            {
                if (vendorLocation.DetailedAddress != null)
                    vendorLocation.DetailedAddress.Available = _availableAreas == null || _availableAreas.Any(area => area?.Id == vendorLocation.DetailedAddress?.AreaModel?.Id);
            }

            SearchResults = e != null && InputAddress.Length >= 3
                ? new ObservableCollection<VendorLocation>(e)
                : null;

            // The results may arrive off the UI thread, so only the change notification is sent
            // through the dispatcher.
            _dispatcherAdapter.RunOnUiThread(() => RaisePropertyChanged(() => SearchResults));
        }

        /// <summary>
        /// Reacts to an area found by the search manager. When it differs from the current area and
        /// the user is typing a query of at least three characters, it moves the pin to that area's
        /// point and revalidates it.
        /// </summary>
        private void CachedAreaFound(object sender, Area area)
        {
            _dispatcherAdapter.RunOnUiThread(() =>
            {
                if (area.Id != Area?.Id)
                {
                    if (InputAddress.Length >= 3)
                    {
                        Area = area;

                        if (Area != null)
                            Area.Available = _availableAreas?.FirstOrDefault(a => a.Id == Area?.Id) != null;

                        PinValid = Area?.Available ?? false;
                        RaisePropertyChanged(() => Area);

                        PinLatLon = area.LocationPoint.LatLon;
                        RaisePropertyChanged(() => PinLatLon);
                    }
                }
            });
        }
        private void LocationInProgressChanged(object sender, bool inProgress)
        {
            // Shows the loading indicator while a text search runs.
            _dispatcherAdapter.RunOnUiThread(() => LoadingAddress = inProgress);
        }
        private void GeoCodeInProgressChanged(object sender, bool inProgress)
        {
            // While a reverse geocode runs, input editing is disabled so that typed text is not
            // overwritten when the result arrives.
            _dispatcherAdapter.RunOnUiThread(() =>
            {
                LoadingAddress = inProgress;
                InputEditingEnabled = !inProgress;
            });
        }
        /// <summary>
        /// Keeps the previous address's Id and fills Info and Contact from it only when the new
        /// result lacks them, then shows the result's Address as the input text.
        /// </summary>
        private void GeoCodeResultChanged(object sender, Location e)
        {
            e.Id = GeoCodedAddress?.Id;
            if (string.IsNullOrEmpty(e.Info))
                e.Info = GeoCodedAddress?.Info;

            if (string.IsNullOrEmpty(e.Contact))
                e.Contact = GeoCodedAddress?.Contact;

            GeoCodedAddress = e;
            InputAddress = e.Address;

            _dispatcherAdapter.RunOnUiThread(() => RaisePropertyChanged(() => InputAddress));
        }
        public bool LoadingAddress
        {
            get => _loadingAddress;
            set
            {
                _loadingAddress = value;
                RaisePropertyChanged(() => LoadingAddress);
            }
        }
        public bool PinValid
        {
            get => _pinValid;
            set
            {
                _pinValid = value;
                RaisePropertyChanged(() => PinValid);
            }
        }
        public bool InputEditingEnabled
        {
            get => _inputEditingEnabled;
            set
            {
                _inputEditingEnabled = value;
                RaisePropertyChanged(() => InputEditingEnabled);
            }
        }
        public bool SkipMapButtonVisibility
        {
            get => _skipMapButtonVisibility;
            set
            {
                _skipMapButtonVisibility = value;
                RaisePropertyChanged(() => SkipMapButtonVisibility);
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Command properties build a new RelayCommand on every read. This one branches three ways:
        /// an unavailable partner shows an error and stops; a partner from the Google source starts
        /// a new order for that vendor; any other partner is reverse-geocoded and returned to the
        /// previous page. Every other result just moves the pin.
        /// </summary>
        public RelayCommand<VendorLocation> SelectFromSearchResultsCommand =>
            new RelayCommand<VendorLocation>(async (location) =>
            {
                if (_pageMode == PageMode.SelectPartnerOrSpecifyFullAddress && location.Type == LocationSearchType.Partner)
                {
                    if (!location.DetailedAddress.Available)
                    {
                        _bottomBarPopupAdapter.ShowError(AppResources.CustomOrder_WeCanNotPickupYourParcelFromThisArea);
                        return;
                    }

                    // For a vendor, the current order is backed up and replaced with a new order.
                    // The category id and name are both set from the vendor's Category, and the
                    // delivery point comes from the vendor's first location, or an empty
                    // LocationPoint when that is null.
                    if (location.Source == LocationSearchSource.Google)
                    {
                        LoaderVisibility = true;
                        var response = await _apiManager.GetVendor(location.Id, true);
                        LoaderVisibility = false;

                        // On a failed vendor lookup the loader is already hidden and nothing else
                        // changes.
                        if (!response.Success)
                            return;

                        _orderBackup = _orderCreator.Order;
                        _orderCreator.Create();
                        _orderCreator.AddCategory(new Category()
                        {
                            Id = response.Content.Category,
                            Name = response.Content.Category
                        });

                        _orderCreator.AddVendor(response.Content);

                        _orderCreator.AddDeliveryAddress(new Location()
                        {
                            DetailedAddress = new AddressDetails(),
                            LocationPoint = response.Content.Locations.First().LocationPoint ?? new LocationPoint()
                        });

                        _navigationAdapter.Navigate(PageName.OrderSummary);

                    }
                    else
                    {
                        LoaderVisibility = true;
                        var response = await _apiManager.GetAddress(location.LocationPoint?.LatLon, true);
                        LoaderVisibility = false;

                        if (response.Success)
                        {
                            // The fetched address keeps the search result's name and exact point
                            // rather than those from the lookup.
                            response.Content.Name = location.Name;
                            response.Content.LocationPoint = location.LocationPoint;
                            ExposedAddress = response.Content;
                            _navigationAdapter.GoBack();
                        }
                    }
                }
                else
                {
                    // Copies the result's address fields into a new Location, using an empty Area
                    // when none is given, so that the pin data does not share the result's
                    // AddressDetails object.
                    var newLocation = new Location()
                    {
                        Name = location.Name,
                        LocationPoint = location.LocationPoint,
                        DetailedAddress = new AddressDetails()
                        {
                            AreaModel = location.DetailedAddress?.AreaModel ?? new Area(),
                            District = location.DetailedAddress?.District,
                            DistrictLangAr = location.DetailedAddress?.DistrictLangAr,
                            Avenue = location.DetailedAddress?.Avenue,
                            Block = location.DetailedAddress?.Block,
                            BuildingType = location.DetailedAddress?.BuildingType,
                            FlatNumber = location.DetailedAddress?.FlatNumber,
                            Floor = location.DetailedAddress?.Floor,
                            Street = location.DetailedAddress?.Street,
                            StreetNumber = location.DetailedAddress?.StreetNumber,
                        }
                    };

                    newLocation.Id = GeoCodedAddress?.Id;
                    if (string.IsNullOrEmpty(newLocation.Info))
                        newLocation.Info = GeoCodedAddress?.Info;

                    if (string.IsNullOrEmpty(newLocation.Contact))
                        newLocation.Contact = GeoCodedAddress?.Contact;

                    GeoCodedAddress = newLocation;
                    // The pin gets a fresh LatLon copy, and then the area and PinValid are
                    // recomputed the same way as in OnNavigatedTo.
                    PinLatLon = new LatLon(location.LocationPoint.LatLon.Lat, location.LocationPoint.LatLon.Lon);

                    var cachedAreas = _areasCache.GetCachedAreas();
                    Area = cachedAreas != null ? _mapHelper.GetAreaFromLatLon(cachedAreas, PinLatLon) : null;

                    if (Area != null)
                        Area.Available = _availableAreas?.FirstOrDefault(a => a.Id == Area?.Id) != null;

                    PinValid = Area?.Available ?? false;
                    RaisePropertyChanged(() => PinLatLon);
                    RaisePropertyChanged(() => Area);

                    // Same naming rule as OnNavigatedTo: Name, else "Street StreetNumber", else
                    // the area name. This is also saved as the address text.
                    InputAddress = string.IsNullOrEmpty(location.Name)
                        ? (string.IsNullOrEmpty(location.DetailedAddress?.Street)
                            ? location.DetailedAddress?.AreaModel?.Name
                            : $"{location.DetailedAddress?.Street} {location.DetailedAddress?.StreetNumber}")
                        : location.Name;
                    GeoCodedAddress.Address = InputAddress;

                    RaisePropertyChanged(() => InputAddress);
                    SearchResults = null;
                    RaisePropertyChanged(() => SearchResults);
                }
            });
        /// <summary>
        /// Reruns the location search for the current text and pin, passing true as the last
        /// argument where UpdateInputCommand passes false.
        /// </summary>
        public RelayCommand LoadMoreResultsCommand =>
            new RelayCommand(() =>
            {
                GetResultsFromGoogle = true;
                _locationSearchManager.SetupNewLocationsSearch(InputAddress, PinLatLon, true);
            });
        /// <summary>
        /// Called when the pin is moved: it starts a reverse geocode for the new point. The area
        /// and PinValid are updated only when cached areas exist; otherwise they keep their
        /// previous values.
        /// </summary>
        public RelayCommand<LatLon> UpdateLatLonCommand =>
            new RelayCommand<LatLon>((latLon) =>
            {
                PinLatLon = latLon;
                _geoCodeManager.SetupNewSearch(PinLatLon);

                var cachedAreas = _areasCache.GetCachedAreas();
                if (cachedAreas != null)
                {
                    Area = _mapHelper.GetAreaFromLatLon(cachedAreas, latLon);
                    if (Area != null)
                        Area.Available = _availableAreas?.FirstOrDefault(a => a.Id == Area?.Id) != null;

                    PinValid = Area?.Available ?? false;
                    RaisePropertyChanged(() => Area);
                }
                SearchResults = null;
                RaisePropertyChanged(() => SearchResults);
            });
        /// <summary>
        /// Debounces typing: each call stores its input, waits 1.3 seconds, and searches only if
        /// the input is still the same. Typing "abc" then "abcd" within that time drops the "abc"
        /// search. Below three characters, results are cleared and the loader is hidden instead.
        /// </summary>
        public RelayCommand<string> UpdateInputCommand =>
            new RelayCommand<string>(async (input) =>
            {
                GetResultsFromGoogle = false;
                InputAddress = input;

                if (input.Length >= 3)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1.3));

                    if (InputAddress != input)
                        return;

                    _locationSearchManager.SetupNewLocationsSearch(input, PinLatLon, false);
                }
                else
                {
                    LoadingAddress = false;
                    SearchResults = null;
                    RaisePropertyChanged(() => SearchResults);
                }
            });
        /// <summary>
        /// Drops search results and restores the input text to the last resolved address.
        /// </summary>
        public RelayCommand ClearSearchSesultsCommand =>
            new RelayCommand(() =>
            {
                SearchResults = null;
                GetResultsFromGoogle = false;
                RaisePropertyChanged(() => SearchResults);
                InputAddress = GeoCodedAddress?.Address;
                RaisePropertyChanged(() => InputAddress);
            });
        public RelayCommand GoBackCommand => new RelayCommand(() =>
        {
            // Clears the handoff so the previous page reads null and keeps its own address.
            ExposedAddress = null;
            _navigationAdapter.GoBack();
        });

        #region SkipMapPage
        /// <summary>
        /// Passes on the address type and the address this page was opened with, not the pin
        /// result, so the full address form can be filled in without the map.
        /// </summary>
        public RelayCommand SkipMapCommand =>
            new RelayCommand(() =>
            {
                SimpleIoc.Default.GetInstance<SpecifyAddressVm>().ExposedAddressType = _addressType;
                SimpleIoc.Default.GetInstance<SpecifyAddressVm>().ExposedAddress = _exposedAddress;
                _navigationAdapter.Navigate(PageName.SpecifyAddress);
            });

        #endregion

        #region SpecifyAddress
        public RelayCommand UpdateLocationCommand => new RelayCommand(() =>
        {
            // Cleared first so that, outside EditPinOnly, the previous page finds no address when
            // it is returned to later.
            ExposedAddress = null;
            if (_pageMode == PageMode.EditPinOnly)
            {
                // In pin-only mode, the resolved address goes back to the calling page through the
                // one-shot ExposedAddress slot.
                ExposedAddress = GeoCodedAddress;
                _navigationAdapter.GoBack();
                return;
            }
            SimpleIoc.Default.GetInstance<SpecifyAddressVm>().ExposedAddressType = _addressType;
            SimpleIoc.Default.GetInstance<SpecifyAddressVm>().ExposedAddress = GeoCodedAddress;
            _navigationAdapter.Navigate(PageName.SpecifyAddress);
        });

        #endregion

        #endregion
        /// <summary>
        /// Set by the calling page through ExposedPageMode. EditPinOnly returns straight to the
        /// caller, SpecifyFullAddress continues to the address form, and
        /// SelectPartnerOrSpecifyFullAddress also lets partner results start an order.
        /// </summary>
        public enum PageMode
        {
            EditPinOnly = 0,
            SpecifyFullAddress = 1,
            SelectPartnerOrSpecifyFullAddress = 2,
        }
    }
}
