/*
 * Backs a form that creates or edits one saved address of the current user. ExposedAddress carries
 * a Location in and out. OnNavigatedTo reads it to pick edit or new mode and fills the fields
 * through InitProperites. OnBackNavigatedTo picks up an area chosen on the areas page or a pin
 * placed on the map page. Setters raise notifications for the field, its validity flag and
 * AddressValid, which gates saving. UpdateLocationCommand builds a Location, may re-geocode it,
 * then updates or adds it through the API and exposes the result before going back;
 * DeleteUserAddressCommand removes it on the server and from the cached user.
 */
using System;
using System.Linq;
using System.Net;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Models.Helpers;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using AppResources = Miretra.LocalizedResources.AppResources;

namespace Miretra.Shared.Customer.Vm
{
    /// <summary>
    /// Each bindable field mirrors one part of a Location, so the two commands that build a
    /// Location and InitProperites must be kept in step when a field is added.
    /// </summary>
    public class EditUserAddressVm: ViewModelBase
    {
        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly ICustomerValidator _validator;
        private readonly IAreasCache _areasCache;
        private readonly IApiManager _apiManager;
        private readonly ILanguageAdapter _languageAdapter;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly IUserAddressesHelper _userAddressesHelper;
        /// <summary>
        /// Only read when filling AreaLangAr in the Location snapshots built by ShowMapPinCommand
        /// and UpdateLocationCommand.
        /// </summary>
        private bool IsArabic => _languageAdapter.CurrentLanguage == Language.Ar;

        /// <summary>
        /// Stores the dependencies only; fields stay empty until OnNavigatedTo calls
        /// InitProperites.
        /// </summary>
        public EditUserAddressVm(ICustomerAppVariables appVariables, INavigationAdapter navigationAdapter, IApiManager apiManager, IDialogAdapter dialogAdapter, IUserAddressesHelper userAddressesHelper, ICustomerValidator validator, IAreasCache areasCache, ILanguageAdapter languageAdapter)
        {
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _validator = validator;
            _areasCache = areasCache;
            _dialogAdapter = dialogAdapter;
            _userAddressesHelper = userAddressesHelper;
            _apiManager = apiManager;
            _languageAdapter = languageAdapter;
        }

        private Location _exposedAddress;
        /// <summary>
        /// Read-once hand-off: the getter returns the stored address and clears it, so a second
        /// read gets null. A caller sets it before navigating here, and OnNavigatedTo consumes it.
        /// After a save it is set again for the previous page to take once.
        /// </summary>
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

        public void OnNavigatedTo()
        {
            var exposedAddress = ExposedAddress;
            // Edit mode depends only on whether an address was handed in, and it decides between
            // update and add in UpdateLocationCommand; with nothing handed in, InitProperites
            // resets every field to empty or default.
            EditMode = exposedAddress != null;
            // Cleared on each forward navigation so a pin chosen on an earlier visit does not make
            // InitProperites keep a stale reference address.
            _addressFromMapPin = false;

            InitProperites(exposedAddress);
        }

        /// <summary>
        /// Runs when returning from the areas or map pin page. Area is replaced only when the areas
        /// page exposes one, so backing out without a choice keeps the current area. A pin reloads
        /// every field from the map page's address.
        /// </summary>
        public void OnBackNavigatedTo()
        {
            var area = SimpleIoc.Default.GetInstance<AreasVm>().ExposedArea;
            if (area != null)
            {
                Area = area;
            }

            var exposedAddress = SimpleIoc.Default.GetInstance<MapPinVm>().ExposedAddress;
            if (exposedAddress != null)
            {
                AddressVerified = false;
                // Marks the reload as pin-sourced, so InitProperites stores this address as the
                // helper's reference address even when it is not verified.
                _addressFromMapPin = true;
                InitProperites(exposedAddress);
            }

            // Area is a plain auto-property with no notification, so a new area only reaches the
            // view and AddressValid through these explicit raises.
            RaisePropertyChanged(() => Area);
            RaisePropertyChanged(() => AddressValid);
        }

        /// <summary>
        /// Copies every field from the address. The null-conditional chains make a null address or
        /// missing DetailedAddress yield nulls. Area is deep-cloned only when its Id is non-empty,
        /// so later edits do not touch the caller's object, and an empty Id gives null, which keeps
        /// AddressValid false. The last step sets DefaultDataLocationAddress to the address when it
        /// is verified or came from a pin, else null. UpdateLocationCommand's change checks go
        /// through that helper.
        /// </summary>
        private void InitProperites(Location exposedAddress)
        {
            Id = exposedAddress?.Id;
            AddressName = exposedAddress?.Name;
            
            //Area properties
            Area = string.IsNullOrEmpty(exposedAddress?.DetailedAddress?.AreaModel?.Id)
                ? null :
                exposedAddress?.DetailedAddress?.AreaModel?.DeepClone();

            // Block, Street and the others go through their setters, which raise their own
            // notifications.
            Block = exposedAddress?.DetailedAddress?.Block;
            Street = exposedAddress?.DetailedAddress?.Street;
            BuildingNumberOrName = exposedAddress?.DetailedAddress?.StreetNumber;
            Avenue = exposedAddress?.DetailedAddress?.Avenue;

            //Building properites
            BuildingType = exposedAddress?.DetailedAddress?.BuildingTypeEnum ?? BuildingType.Villa;
            FlatNumber = exposedAddress?.DetailedAddress?.FlatNumber;
            Floor = exposedAddress?.DetailedAddress?.Floor;

            LatLon = exposedAddress?.LocationPoint?.LatLon;
            // Missing values default to BuildingType.Villa (set just above) and
            // ExtraInstructions.AvoidRingingDoorBell, so a new address never starts with
            // NotApplicable, which AddressValid rejects.
            ExtraInstructions = exposedAddress?.ExtraInstructionsEnum ?? ExtraInstructions.AvoidRingingDoorBell;

            Name = exposedAddress?.Info;
            Phone = exposedAddress?.Contact;
            // A null address or a null Verified counts as unverified.
            AddressVerified = exposedAddress?.Verified ?? false;

            // Area, BuildingType and ExtraInstructions have no notifying setters, so these raises
            // are what refresh them; the rest repeat what the setters already raised.
            RaisePropertyChanged(() => AddressName);

            RaisePropertyChanged(() => Area);
            RaisePropertyChanged(() => Block);
            RaisePropertyChanged(() => Street);
            RaisePropertyChanged(() => BuildingNumberOrName);
            RaisePropertyChanged(() => BuildingType);
            RaisePropertyChanged(() => FlatNumber);
            RaisePropertyChanged(() => Floor);
            RaisePropertyChanged(() => AddressValid);
            RaisePropertyChanged(() => ExtraInstructions);

            if (AddressVerified || _addressFromMapPin)
                _userAddressesHelper.DefaultDataLocationAddress = exposedAddress;
            else
                _userAddressesHelper.DefaultDataLocationAddress = null;
        }

        //Properties
        private bool _editMode;
        public bool EditMode
        {
            get => _editMode;
            set
            {
                _editMode = value;
                RaisePropertyChanged(() => EditMode);
            }
        }

        private string _id;
        public string Id
        {
            get => _id;
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        /// <summary>
        /// Block has no validity flag and does not take part in AddressValid, yet its setter still
        /// raises AddressValid.
        /// </summary>
        private string _block;
        public string Block
        {
            get => _block;
            set
            {
                _block = value;
                RaisePropertyChanged(() => Block);
                RaisePropertyChanged(() => AddressValid);
            }
        }

        /// <summary>
        /// Street is required; the emptiness rule is whatever the validator's IsNotEmpty applies.
        /// </summary>
        public bool StreetValid => _validator.IsNotEmpty(_street);
        private string _street;
        public string Street
        {
            get => _street;
            set
            {
                _street = value;
                RaisePropertyChanged(() => Street);
                RaisePropertyChanged(() => StreetValid);
                RaisePropertyChanged(() => AddressValid);
            }
        }

        public bool BuildingNumberOrNameValid => _validator.IsNotEmpty(_buildingNumberOrName);
        private string _buildingNumberOrName;
        public string BuildingNumberOrName
        {
            get => _buildingNumberOrName;
            set
            {
                _buildingNumberOrName = value;
                RaisePropertyChanged(() => BuildingNumberOrName);
                RaisePropertyChanged(() => BuildingNumberOrNameValid);
                RaisePropertyChanged(() => AddressValid);
            }
        }

        /// <summary>
        /// Falls back to KuwaitCityLocation when there is no user, no current address or no
        /// location point.
        /// </summary>
        public LatLon DefaultLatLon => _appVariables.User?.CurrentAddress?.LocationPoint?.LatLon ??
                                       _appVariables.KuwaitCityLocation;

        private LatLon _latLon;
        public LatLon LatLon
        {
            get => _latLon;
            set
            {
                _latLon = value;
                RaisePropertyChanged(() => LatLon);
            }
        }

        private string _addressName;
        public string AddressName
        {
            get => _addressName;
            set
            {
                _addressName = value;
                RaisePropertyChanged(() => AddressName);
            }
        }

        private string _avenue;
        public string Avenue
        {
            get => _avenue;
            set
            {
                _avenue = value;
                RaisePropertyChanged(() => Avenue);
            }
        }

        /// <summary>
        /// A flat number is required only for ApartmentAlone; for example a Villa with an empty
        /// flat number is valid.
        /// </summary>
        public bool FlatNumberValid => BuildingType != BuildingType.ApartmentAlone || _validator.IsNotEmpty(_flatNumber);
        private string _flatNumber;
        public string FlatNumber
        {
            get => _flatNumber;
            set
            {
                _flatNumber = value;
                RaisePropertyChanged(() => FlatNumber);
                RaisePropertyChanged(() => FlatNumberValid);
                RaisePropertyChanged(() => AddressValid);
            }
        }

        /// <summary>
        /// A floor is required for ApartmentAlone and ApartmentBase, and optional for every other
        /// building type.
        /// </summary>
        public bool FloorValid => (BuildingType != BuildingType.ApartmentAlone && BuildingType != BuildingType.ApartmentBase) || _validator.IsNotEmpty(_floor);
        private string _floor;
        public string Floor
        {
            get => _floor;
            set
            {
                _floor = value;
                RaisePropertyChanged(() => Floor);
                RaisePropertyChanged(() => FloorValid);
                RaisePropertyChanged(() => AddressValid);
            }
        }

        public bool NameValid => _validator.IsNotEmpty(_name);
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => NameValid);
                RaisePropertyChanged(() => AddressValid);
            }
        }

        /// <summary>
        /// Strips plus signs and spaces before validating, so "+12 345" is checked as "12345".
        /// </summary>
        public bool PhoneValid => _validator.IsNotEmptyPhoneNumber(_phone?.Replace("+", "")?.Replace(" ", ""));
        private string _phone;
        public string Phone
        {
            get => _phone;
            set
            {
                // Spaces are removed on store, so Phone never holds spaces, but a leading plus is
                // kept and sent as Contact.
                _phone = value?.Replace(" ", string.Empty);
                RaisePropertyChanged(() => Phone);
                RaisePropertyChanged(() => PhoneValid);
                RaisePropertyChanged(() => AddressValid);
            }
        }

        /// <summary>
        /// True only when an area with an Id, street, building, flat and floor (by building type),
        /// name, phone and LatLon are all present, and the building type is not NotApplicable.
        /// AddressName, Block, Avenue and ExtraInstructions do not affect it. LatLon comes only
        /// from a handed-in address or a pin, so a new address stays invalid until a pin is placed.
        /// </summary>
        public bool AddressValid => !string.IsNullOrEmpty(Area?.Id) && StreetValid && BuildingNumberOrNameValid && BuildingType != BuildingType.NotApplicable && 
                                    FlatNumberValid && FloorValid && NameValid && PhoneValid && LatLon != null;

        /// <summary>
        /// These four auto-properties raise nothing when set; callers raise notifications
        /// themselves.
        /// </summary>
        public Area Area { get; set; }
        public BuildingType BuildingType { get; set; }
        public ExtraInstructions ExtraInstructions { get; set; }
        public bool AddressVerified { get; set; }

        private bool _loaderVisibility;
        public bool LoaderVisibility
        {
            get => _loaderVisibility;
            set
            {
                _loaderVisibility = value;
                RaisePropertyChanged(() => LoaderVisibility);
            }
        }

        //Commands
        public RelayCommand ChangeAreaManuallyCommand => new RelayCommand(() =>
        {
            // The chosen area comes back through AreasVm.ExposedArea in OnBackNavigatedTo.
            _navigationAdapter.Navigate(PageName.Areas);
        });

        public RelayCommand<BuildingType> ChangeBuildingTypeCommand => new RelayCommand<BuildingType>(b =>
        {
            // Flat number and floor are cleared on every type change so values entered for another
            // type do not linger; their setters re-raise FlatNumberValid, FloorValid and
            // AddressValid.
            BuildingType = b;
            FlatNumber = null;
            Floor = null;
            RaisePropertyChanged(() => BuildingType);
            RaisePropertyChanged(() => AddressValid);
        });

        public RelayCommand<ExtraInstructions> ChangeExtraInstructionsCommand => new RelayCommand<ExtraInstructions>(i =>
        {
            // Stored through a plain auto-property, hence the manual notifications.
            ExtraInstructions = i;
            RaisePropertyChanged(() => ExtraInstructions);
            RaisePropertyChanged(() => AddressValid);
        });

        /// <summary>
        /// Builds a snapshot of the current form without AreaId or Verified and hands it to
        /// MapPinVm in EditPinOnly mode. The edited pin returns through OnBackNavigatedTo, which
        /// reloads all fields from it.
        /// </summary>
        public RelayCommand ShowMapPinCommand => new RelayCommand(() =>
        {
            var address = new Location
            {
                Id = Id,
                Name = AddressName,
                DetailedAddress = new AddressDetails
                {
                    Area = Area?.Id,
                    AreaLangAr = IsArabic ? Area?.Name : Area?.NameLangAr,
                    District = Area?.District,
                    DistrictLangAr = Area?.DistrictLangAr,
                    Block = Block,
                    Street = Street,
                    StreetNumber = BuildingNumberOrName,
                    Avenue = Avenue,
                    BuildingType = BuildingType.ToString(),
                    FlatNumber = FlatNumber,
                    Floor = Floor
                },
                LocationPoint = new LocationPoint
                {
                    LatLon = LatLon
                },
                ExtraInstructions = ExtraInstructions.ToString(),
                Info = Name,
                Contact = Phone
            };

            SimpleIoc.Default.GetInstance<MapPinVm>().ExposedAddress = address;
            SimpleIoc.Default.GetInstance<MapPinVm>().ExposedPageMode = MapPinVm.PageMode.EditPinOnly;
            _navigationAdapter.Navigate(PageName.MapPin);
        });

        /// <summary>
        /// Saves the form as a Location with AreaId and Area both set to the area Id, so the Area
        /// field holds an Id, not a display name.
        /// </summary>
        public RelayCommand UpdateLocationCommand => new RelayCommand(async() =>
        {
            var address = new Location
            {
                Id = Id,
                Name = AddressName,
                DetailedAddress = new AddressDetails
                {
                    AreaId = Area?.Id,
                    Area = Area?.Id,
                    AreaLangAr = IsArabic ? Area?.Name : Area?.NameLangAr,
                    District = Area?.District,
                    DistrictLangAr = Area?.DistrictLangAr,
                    Block = Block,
                    Street = Street,
                    StreetNumber = BuildingNumberOrName,
                    Avenue = Avenue,
                    BuildingType = BuildingType.ToString(),
                    FlatNumber = FlatNumber,
                    Floor = Floor
                },
                LocationPoint = new LocationPoint{LatLon = LatLon},
                ExtraInstructions = ExtraInstructions.ToString(),
                Info = Name,
                Contact = Phone,
                Verified = AddressVerified
            };

            // When the helper reports that key data changed from the pin reference, the address is
            // geocoded with a query "StreetNumber,+Street,+Area". For example building "12",
            // street "5" and area Id "A1" give "12,+5,+A1".
            LoaderVisibility = true; 
            //update location latlon
            if (_userAddressesHelper.CheckIfImportantDataLocationAddressChangedFromMapPin(address))
            {
                //check if address manual name is correct or not
                var response = await _apiManager.GetLocationFromAddress($"{address.DetailedAddress.StreetNumber},+{address.DetailedAddress.Street},+{address.DetailedAddress.Area}", false);
                // A NotFound reply replaces the point with the point of the cached area matching
                // AreaId. Any other failure keeps the form's LatLon. Success takes the geocoded
                // point.
                if (!response.Success)
                {
                    if (response.Code == HttpStatusCode.NotFound)
                    {
                        //wrong address manual name, set lat lon to area lat lon
                        var area = _areasCache.GetCachedAreas("").Where(x => x.Id == address.DetailedAddress.AreaId).FirstOrDefault();
                        address.LocationPoint = new LocationPoint { LatLon = area.LocationPoint.LatLon };
                    }
                }
                else
                {
                    //assign new fetched lat lon
                    address.LocationPoint = new LocationPoint { LatLon = response.Content.LocationPoint.LatLon };
                }
            }

            //update saved address
            if (_editMode)
            {
                //if address still verified check if important data changed
                if(AddressVerified && _userAddressesHelper.CheckIfImportantDataLocationAddressChanged(address))
                {
                    // A verified address whose key data changed is saved as unverified.
                    address.Verified = false;
                }


                LoaderVisibility = true;
                // On a failed update the loader is hidden and the page stays open with no message.
                var response = await _apiManager.UpdateUserSavedAddress(_appVariables.User.Id, address, true);
                LoaderVisibility = false;
                if (response.Success)
                {
                    await _dialogAdapter.Show(string.Empty, AppResources.Address_AddressUpdated, AppResources.Ok);
                    // Exposes the locally built address, not a server reply, for the previous page
                    // to read once.
                    ExposedAddress = address;
                    _navigationAdapter.GoBack();
                }
            }
            //save address
            else
            {
                // New addresses the helper reports as already saved are rejected before any API
                // call.
                if (_userAddressesHelper.CheckIfAddressAlreadySaved(address))
                {
                    LoaderVisibility = false;
                    await _dialogAdapter.Show(AppResources.Address_AddressExistsTitle,AppResources.Address_AddressExistsContent, AppResources.Ok);
                    return;
                }

                LoaderVisibility = true;
                var response =await _apiManager.AddUserAddress(address, _appVariables.User.Id, true);
                LoaderVisibility = false;
                if (response.Success)
                {
                    await _dialogAdapter.Show(string.Empty, AppResources.Address_AddressSaved, AppResources.Ok);
                    // Exposes the Location returned by the server rather than the local snapshot.
                    ExposedAddress = response.Content;
                    _navigationAdapter.GoBack();
                }
            }
        });

        public RelayCommand DeleteUserAddressCommand => new RelayCommand(async () =>
        {
            // Only a confirmed dialog proceeds; cancelling changes nothing.
            var result = await _dialogAdapter.Show(AppResources.UserAddresses_DeleteAddress.ToUpper(), AppResources.UserAddresses_DeleteAddressQuestion, AppResources.Delete, AppResources.Cancel);
            if (result)
            {
                LoaderVisibility = true;

                var response = await _apiManager.DeleteUserAddress(_appVariables.User.Id, Id, true);

                if (response.Success)
                {
                    // The cached list is updated locally after a successful delete. Reassigning
                    // User to itself runs its setter again with the shortened list.
                    var remAdd = _appVariables.User.SavedLocations.FirstOrDefault(a => a.Id == Id);
                    _appVariables.User.SavedLocations.Remove(remAdd);
                    _appVariables.User = _appVariables.User;
                    await _dialogAdapter.Show(string.Empty, AppResources.UserAddress_AddressDeleted, AppResources.Ok);
                    _navigationAdapter.GoBack();
                }
                // The loader is hidden on both outcomes; after a failed delete the page stays
                // open.
                LoaderVisibility = false;
            }
        });
        /// <summary>
        /// Set only after a pin is picked up in OnBackNavigatedTo and cleared in OnNavigatedTo;
        /// read only by InitProperites.
        /// </summary>
        private bool _addressFromMapPin;

        /// <summary>
        /// Leaves without saving; ExposedAddress is not set on this path.
        /// </summary>
        public RelayCommand GoBackCommand => new RelayCommand(() => _navigationAdapter.GoBack());
    }
}
