/*
 * View model for choosing a delivery area or one of the user's saved addresses. A caller sets the
 * one-shot inputs (category id, available areas, whether to show saved addresses, whether to go to
 * vendors) before OnNavigatedTo runs. OnNavigatedTo loads areas from IAreasCache or the API,
 * groups them into districts, marks each area's availability and publishes Districts;
 * SearchPattern then filters that grouped list. The selection commands write ExposedArea or
 * ExposedAddress and either navigate on or go back. Every Exposed getter clears its field, so each
 * input or result can be read only once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Models.Customer;
using System.Collections.ObjectModel;
using Miretra.Models.Helpers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.LocalizedResources;

namespace Miretra.Shared.Customer.Vm
{
    public class AreasVm : ViewModelBase
    {
        #region Parameters

        readonly INavigationAdapter _navigationAdapter;
        readonly IApiManager _apiManager;
        readonly ICustomerAppVariables _appVariables;
        readonly IAreasCache _areasCache;
		readonly IBottomBarPopupAdapter _bottomBarPopupAdapter;

        string _searchPattern;
        ObservableCollection<District> _districts;
        /// <summary>
        /// Full grouped list that SearchPattern filters from; it is null before the first load and
        /// after OnNavigatedFrom.
        /// </summary>
        List<District> _initialList;
        private ObservableCollection<Location> _savedPlaces = new ObservableCollection<Location>();
        /// <summary>
        /// Backing fields for the Exposed properties; each getter returns the stored value and
        /// resets it to null or false.
        /// </summary>
        Area _exposedArea;
        Location _exposedAddress;
        string _exposedCategoryId;
        bool _showSavedAddresses;
        List<Area> _exposedAvailableAreas;
        bool _exposedShowSavedAddresses;
        bool _exposedGoToVendorsAfterSelect;

        public AreasVm(INavigationAdapter navigationAdapter,
                        IApiManager apiManager,
                        ICustomerAppVariables appVariables,
                        IAreasCache areasCache,
                        IBottomBarPopupAdapter bottomBarPopupAdapter)
        {
            _navigationAdapter = navigationAdapter;
            _apiManager = apiManager;
            _appVariables = appVariables;
            _areasCache = areasCache;
			_bottomBarPopupAdapter = bottomBarPopupAdapter;
        }

        #endregion

        #region Input/Output

        /// <summary>
        /// Selected-area result; a second read returns null because the getter clears it.
        /// </summary>
        public Area ExposedArea
        {
            get
            {
                var area = _exposedArea;
                _exposedArea = null;
                return area;
            }
            set => _exposedArea = value;
        }

        public Location ExposedAddress
        {
            get
            {
                var address = _exposedAddress;
                _exposedAddress = null;
                return address;
            }
            set => _exposedAddress = value;
        }

        public string ExposedCategoryId
        {
            get
            {
                var categoryId = _exposedCategoryId;
                _exposedCategoryId = null;
                return categoryId;
            }
            set => _exposedCategoryId = value;
        }

        public List<Area> ExposedAvailableAreas
        {
            get
            {
                var areas = _exposedAvailableAreas;
                _exposedAvailableAreas = null;
                return areas;
            }
            set => _exposedAvailableAreas = value;
        }

        /// <summary>
        /// Reading returns the flag and resets it to false, so only the first reader sees true.
        /// </summary>
        public bool ExposedShowSavedAddresses
        {
            get
            {
                var show = _exposedShowSavedAddresses;
                _exposedShowSavedAddresses = false;
                return show;
            }
            set => _exposedShowSavedAddresses = value;
        }

        public bool ExposedGoToVendorsAfterSelect
        {
            get
            {
                var goToVendors = _exposedGoToVendorsAfterSelect;
                _exposedGoToVendorsAfterSelect = false;
                return goToVendors;
            }
            set => _exposedGoToVendorsAfterSelect = value;
        }

        public async Task OnNavigatedTo()
        {
            // Drops results left over from an earlier visit, so a caller never reads a stale
            // selection.
            ExposedArea = null;
            ExposedAddress = null;

            // Reading consumes the id; it is used both as the cache key and as the API argument,
            // and may be null.
            var categoryId = ExposedCategoryId;

            // A non-null result is a cache hit and skips the API call.
            var areas = _areasCache.GetCachedAreas(categoryId);

            if (areas != null)
            {
                _initialList = ConvertToDistrictsWithAreas(areas);
            }
            else
            {
                var result = await _apiManager.GetAreas(categoryId);

                // On failure only Districts is emptied; the method returns before availability,
                // saved addresses or ShowSavedAddresses are touched.
                if (!result.Success)
                {
                    Districts = new ObservableCollection<District>();
                    return;
                }
                else
                {
                    // Stores the raw list under this category id before grouping, so the next
                    // visit with the same id is served from the cache.
                    _areasCache.SaveAreas(result.Content, categoryId);

                    _initialList = ConvertToDistrictsWithAreas(result.Content);
                }
            }

            // When the caller set no list, every area keeps its current Available value.
            var availableAreas = ExposedAvailableAreas;

            if (availableAreas != null)
            {
                foreach (var item in _initialList)
                {
                    foreach (var area in item.Areas)
                    {
                        // Example: available ids {3, 5} make area 3 true and area 7 false; the
                        // null-conditional compare tolerates null entries.
                        area.Available = availableAreas.Any(deliveryArea => deliveryArea?.Id == area?.Id);
                    }
                }
            }

            if (ExposedShowSavedAddresses)
            {
                ShowSavedAddresses = true;

                if (_appVariables.User.SavedLocations != null)
                {
                    var addresses = _appVariables.User.SavedLocations;

                    foreach (var address in addresses)
                    {
                        if (address.DetailedAddress != null)
                        {
                            // Each saved address takes Available from the loaded area with the
                            // same id as its AreaModel and defaults to true when no area matches;
                            // the user's saved Location objects are changed in place.
                            address.DetailedAddress.Available = _initialList.SelectMany(d => d.Areas)?.FirstOrDefault(area => area.Id == address.DetailedAddress.AreaModel?.Id)?.Available ?? true;
                        }
                        else
                        {
                            // Addresses without details get a new AddressDetails marked available,
                            // so SelectSavedAddressCommand can read DetailedAddress.Available
                            // without a null check.
                            address.DetailedAddress = new AddressDetails()
                            {
                                Available = true
                            };
                        }
                    }

                    SavedPlaces = new ObservableCollection<Location>(addresses);
                }
                else
                    SavedPlaces = new ObservableCollection<Location>();
            }
            else
                ShowSavedAddresses = false;

            // Published last, as a new collection over the same District objects held in
            // _initialList.
            Districts = new ObservableCollection<District>(_initialList);
        }

        /// <summary>
        /// Clears state so the next visit reloads; with _initialList now null, the empty
        /// SearchPattern sets Districts to null.
        /// </summary>
        public void OnNavigatedFrom()
        {
            ExposedCategoryId = null;
            _initialList = null;

            SearchPattern = string.Empty;
        }

        #endregion

        #region Properties

        public bool ShowSavedAddresses
        {
            get => _showSavedAddresses;
            set
            {
                _showSavedAddresses = value;
                RaisePropertyChanged(() => ShowSavedAddresses);
            }
        }

        /// <summary>
        /// List of Districts that will be shown on the page
        /// </summary>
        public ObservableCollection<District> Districts
        {
            get => _districts;
            set
            {
                _districts = value;
                RaisePropertyChanged(() => Districts);
            }
        }

        /// <summary>
        /// List of Saved Places Addresses of the user
        /// </summary>
        public ObservableCollection<Location> SavedPlaces
        {
            get => _savedPlaces;
            set
            {
                _savedPlaces = value;
                RaisePropertyChanged(() => SavedPlaces);
            }
        }

        public string SearchPattern
        {
            get => _searchPattern;
            set
            {
                _searchPattern = value;

                // An empty pattern restores the full list as a fresh collection, or null when
                // nothing is loaded.
                if (string.IsNullOrEmpty(value))
                    Districts = _initialList == null ? null : new ObservableCollection<District>(_initialList);
                else
                {
                    if (_initialList == null)
                        return;

                    // Case-insensitive substring match on area names through ToLower. Matching
                    // areas go into new District copies, so _initialList is not altered, and
                    // districts left with no areas are dropped. Example: "no" keeps "North Bay"
                    // and drops a district whose area names lack it.
                    var filteredList = new List<District>(_initialList)
                                        .Select(d => new District
                                        {
                                            Areas = d.Areas.Where(a => a.Name.ToLower().Contains(value.ToLower())).ToList(),
                                            Name = d.Name,
                                            Id = d.Id
                                        })
                                        .Where(d => d.Areas.Count > 0);

                    Districts = new ObservableCollection<District>(filteredList);
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command property builds a new RelayCommand on every read.
        /// </summary>
        public RelayCommand GoBackCommand => new RelayCommand(() => _navigationAdapter.GoBack());

        public RelayCommand<Location> SelectSavedAddressCommand => new RelayCommand<Location>((a) =>
        {
            // An unavailable address is refused only when selecting leads to vendors. The field is
            // read directly here so the flag is not consumed before the check below.
            if (!a.DetailedAddress.Available && _exposedGoToVendorsAfterSelect)
            {
                _bottomBarPopupAdapter.ShowError(AppResources.Districts_NoVendorsForThisArea);
                return;
            }

            // Stores the result of DeepClone, not the list item itself.
            ExposedAddress = a.DeepClone();

            // Reading the property clears the flag, so a later selection on the same visit goes
            // back instead of to vendors.
            if (ExposedGoToVendorsAfterSelect)
                _navigationAdapter.Navigate(PageName.VendorsLandingPage);
            else
                _navigationAdapter.GoBack();
        });

        public RelayCommand<Area> SelectAreaCommand => new RelayCommand<Area>((area) =>
        {
            // Nothing is selected for an unavailable area; the error text depends on whether the
            // selection was meant to lead to vendors.
            if (!area.Available)
            {
                if(_exposedGoToVendorsAfterSelect)
                {
                    _bottomBarPopupAdapter.ShowError(AppResources.Districts_NoVendorsForThisArea);
                    return;
                }

				_bottomBarPopupAdapter.ShowError(AppResources.MapPin_SelectedVendorDoesNotDeliverToThisArea);
                return;
            }
            
            // Builds a new Area with only the listed fields; Available and any other fields keep
            // their defaults. A new LocationPoint is created, but it takes the same Coordinates
            // value, and area.LocationPoint must be non-null.
            ExposedArea = new Area()
            {
                Id = area.Id,
                Name = area.Name,
                NameLangAr = area.NameLangAr,
                Bound = area.Bound,
                LocationPoint = new LocationPoint()
                {
                    Coordinates = area.LocationPoint.Coordinates
                },
                District = area.District,
                DistrictLangAr = area.DistrictLangAr
            };

            if (ExposedGoToVendorsAfterSelect)
                _navigationAdapter.Navigate(PageName.VendorsLandingPage);
            else
                _navigationAdapter.GoBack();
        });

        #endregion

        #region Functions

        /// <summary>
        /// Groups areas by DistrictModel.Id in first-seen order, finding each district with a
        /// linear search. Example: A(d1), B(d2), C(d1) gives [d1: A, C; d2: B]. The Area objects
        /// themselves are reused, which is why the Available flags set later show through
        /// Districts.
        /// </summary>
        List<District> ConvertToDistrictsWithAreas(List<Area> areas)
        {
            var districts = new List<District>();

            foreach (var area in areas)
            {
                var district = districts.FirstOrDefault(d => d.Id == area?.DistrictModel?.Id);

                if (district == null)
                {
                    district = new District()
                    {
                        Id = area.DistrictModel.Id,
                        Name = area.DistrictModel.Name,
                        Areas = new List<Area>() { area }
                    };

                    districts.Add(district);
                }
                else
                {
                    district.Areas.Add(area);
                }
            }

            return districts;
        }

        #endregion
    }
}
