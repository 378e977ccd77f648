/*
 * Drives the address form a customer fills in for a delivery or pickup location. Another screen
 * passes the address in through the one-shot ExposedAddress and ExposedAddressType properties
 * before navigating here. OnNavigatedTo reads them, snapshots the incoming address into a separate
 * order held as _backUpOrder, and copies the fields into bindable properties. The *Valid
 * properties and AddressValid combine the field rules, and setters and commands raise them again
 * after each change. UpdateLocationCommand rebuilds a Location, checks or resolves its coordinates
 * through the API, and hands it back through ExposedAddress; GoBackCommand hands back the snapshot
 * instead.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Api;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Models.Helpers;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using System;
using System.Linq;
using System.Net;
using Order = Miretra.Models.Customer.Order;
using Location = Miretra.Models.Customer.Location;
using Area = Miretra.Models.Customer.Area;
using AddressDetails = Miretra.Models.Customer.AddressDetails;
using LocationPoint = Miretra.Models.Customer.LocationPoint;

namespace Miretra.Shared.Customer.Vm
{
    public class SpecifyAddressVm : ViewModelBase
    {
        /// <summary>
        /// Chosen by the caller through ExposedAddressType. Pickup lifts the name and phone
        /// requirements and leaves the order description untouched on save.
        /// </summary>
        public enum AddressType
        {
            Delivery, Pickup
        }
        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IValidator _validator;
        private readonly IApiManager _apiManager;
        private readonly IDistanceManager _distanceManager;
        private readonly IAreasCache _areasCache;
        private readonly IOrderCreator _orderCreator;
        private readonly IUserAddressesHelper _userAddressesHelper;

        private string _block;
        private string _street;
        private string _avenue;
        private string _flatNumber;
        private LatLon _latLon;
        private string _floor;
        private string _name;
        private string _phone;
        private string _driverExtraInstruction;
        /// <summary>
        /// Order built in OnNavigatedTo around a clone of the incoming address; GoBackCommand hands
        /// back its To and Description when the user leaves without saving.
        /// </summary>
        private Order _backUpOrder;
        private bool _loaderVisibility;
        private string _addressName;
        private bool _isPickupAddress;
        private string _buildingNumberOrName;
        private Location _exposedAddress;
        private AddressType _exposedAddressType;

        public SpecifyAddressVm(ICustomerAppVariables appVariables,
            INavigationAdapter navigationAdapter,
            IValidator validator,
            IApiManager apiManager,
            IDistanceManager distanceManager,
            IAreasCache areasCache,
            IOrderCreator orderCreator,
            IUserAddressesHelper userAddressHelper)
        {
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _validator = validator;
            _apiManager = apiManager;
            _distanceManager = distanceManager;
            _areasCache = areasCache;
            _orderCreator = orderCreator;
            _userAddressesHelper = userAddressHelper;
        }

        /// <summary>
        /// Reading returns the stored address and clears it to null, so each value is consumed once
        /// and a second read gives null. Other screens set it before navigating here, and this view
        /// model sets it again before GoBack to return its result.
        /// </summary>
        public Location ExposedAddress { get { var address = _exposedAddress; _exposedAddress = null; return address; } set { _exposedAddress = value; } }

        public AddressType ExposedAddressType
        {
            // Same read-once pattern: a read resets the type to Delivery, so a caller that doesn't
            // set Pickup before each navigation gets Delivery.
            get
            {
                var type = _exposedAddressType;
                _exposedAddressType = AddressType.Delivery;
                return type;
            }
            set
            {
                _exposedAddressType = value;
            }
        }

        /// <summary>
        /// The exposed properties must be set before this runs, since reading them clears them and
        /// address is dereferenced without a null check.
        /// </summary>
        public void OnNavigatedTo()
        {
            var addressType = ExposedAddressType;
            IsPickupAddress = addressType == AddressType.Pickup;
            if (_navigationAdapter.Backstack.Contains(PageName.OfflineProductsPage)) _navigationAdapter.PopTopFromBackstack();

            var address = ExposedAddress;

            // The current order is kept aside because Create replaces _orderCreator.Order. The new
            // order only serves as the backup, and the saved one is put back right after, so
            // InitProperites reads Description from the order in use.
            var actualOrder = _orderCreator.Order;

            _userAddressesHelper.DefaultDataLocationAddress = address;

            _orderCreator.Create();

            _orderCreator.AddDeliveryAddress(address.DeepClone());

            _backUpOrder = _orderCreator.Order;

            _orderCreator.Order = actualOrder;

            InitProperites(address);
        }

        /// <summary>
        /// Runs on return from AreasPage after ChangeAreaManuallyCommand. ExposedArea is null when
        /// no area was picked, which leaves the form unchanged. A pin that is still missing falls
        /// back to the chosen area's LocationPoint, if it has one.
        /// </summary>
        public void OnBackNavigatedTo()
        {
            var area = SimpleIoc.Default.GetInstance<AreasVm>().ExposedArea;
            if (area != null)
            {
                Area = area;
                RaisePropertyChanged(() => Area);
                if (LatLon == null)
                {
                    RaisePropertyChanged(() => LatLon);
                    LatLon = area.LocationPoint?.LatLon;
                }
                RaisePropertyChanged(() => AddressValid);
            }
        }

        /// <summary>
        /// Copies the address into the bindable properties. Area, BuildingType and
        /// ExtraInstructions are auto-properties without notification, so their changes are raised
        /// by hand afterwards.
        /// </summary>
        private void InitProperites(Location address)
        {
            AddressName = address.Name;
            Area = address.DetailedAddress?.AreaModel;
            // The Arabic area name is held on the detailed address, so it is copied onto the area
            // model object that the address references.
            if (Area != null) Area.NameLangAr = address.DetailedAddress?.AreaLangAr;
            Block = address.DetailedAddress?.Block;
            Street = address.DetailedAddress?.Street;
            BuildingNumberOrName = address.DetailedAddress?.StreetNumber;
            Avenue = address.DetailedAddress?.Avenue;
            // Missing details map to BuildingType.None, which keeps AddressValid false until a
            // type is picked.
            BuildingType = address.DetailedAddress?.BuildingTypeEnum ?? BuildingType.None;
            FlatNumber = address.DetailedAddress?.FlatNumber;
            Floor = address.DetailedAddress?.Floor;
            LatLon = address.LocationPoint?.LatLon;
            ExtraInstructions = address.ExtraInstructionsEnum;
            Name = address.Info;
            Phone = address.Contact;

            RaisePropertyChanged(() => AddressName);
            RaisePropertyChanged(() => Area);
            RaisePropertyChanged(() => BuildingType);
            RaisePropertyChanged(() => ExtraInstructions);

            DriverExtraInstruction = _orderCreator.Order.Description;
            RaisePropertyChanged(() => DriverExtraInstruction);
            RaisePropertyChanged(() => AddressValid);
        }

        public bool IsPickupAddress
        {
            get { return _isPickupAddress; }
            set { _isPickupAddress = value; RaisePropertyChanged(() => IsPickupAddress); }
        }

        public string Block
        {
            get { return _block; }
            set { _block = value; RaisePropertyChanged(() => Block); RaisePropertyChanged(() => AddressValid); }
        }

        /// <summary>
        /// Street and BuildingNumberOrName are required for every building type and for pickup too.
        /// </summary>
        public bool StreetValid => _validator.IsNotEmpty(_street);

        public string Street
        {
            get { return _street; }
            set { _street = value; RaisePropertyChanged(() => Street); RaisePropertyChanged(() => StreetValid); RaisePropertyChanged(() => AddressValid); }
        }

        public bool BuildingNumberOrNameValid => _validator.IsNotEmpty(_buildingNumberOrName);

        public string BuildingNumberOrName
        {
            get { return _buildingNumberOrName; }
            set { _buildingNumberOrName = value; RaisePropertyChanged(() => BuildingNumberOrName); RaisePropertyChanged(() => BuildingNumberOrNameValid); RaisePropertyChanged(() => AddressValid); }
        }

        /// <summary>
        /// Starting map centre: the user's current address pin, or KuwaitCityLocation when the
        /// user, address or point is null.
        /// </summary>
        public LatLon DefaultLatLon => _appVariables.User?.CurrentAddress?.LocationPoint?.LatLon ?? _appVariables.KuwaitCityLocation;

        public LatLon LatLon
        {
            get { return _latLon; }
            set { _latLon = value; RaisePropertyChanged(() => LatLon); }
        }

        public string AddressName
        {
            get { return _addressName; }
            set { _addressName = value; RaisePropertyChanged(() => AddressName); }
        }

        public string Avenue
        {
            get { return _avenue; }
            set { _avenue = value; RaisePropertyChanged(() => Avenue); }
        }

        /// <summary>
        /// A flat number is required only for Apartment; for any other type, including None, this
        /// is true.
        /// </summary>
        public bool FlatNumberValid => BuildingType != BuildingType.Apartment || _validator.IsNotEmpty(_flatNumber);

        public string FlatNumber
        {
            get { return _flatNumber; }
            set { _flatNumber = value; RaisePropertyChanged(() => FlatNumber); RaisePropertyChanged(() => FlatNumberValid); RaisePropertyChanged(() => AddressValid); }
        }

        /// <summary>
        /// Floor is required for Apartment and Office only. For example, Office with an empty floor
        /// fails here, while Office with an empty flat number still passes FlatNumberValid.
        /// </summary>
        public bool FloorValid => (BuildingType != BuildingType.Apartment && BuildingType != BuildingType.Office) || _validator.IsNotEmpty(_floor);

        public string Floor
        {
            get { return _floor; }
            set { _floor = value; RaisePropertyChanged(() => Floor); RaisePropertyChanged(() => FloorValid); RaisePropertyChanged(() => AddressValid); }
        }

        /// <summary>
        /// Name and phone are not required for a pickup address.
        /// </summary>
        public bool NameValid => _validator.IsNotEmpty(_name) || IsPickupAddress;

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged(() => Name); RaisePropertyChanged(() => NameValid); RaisePropertyChanged(() => AddressValid); }
        }

        /// <summary>
        /// Plus signs and spaces are stripped before the check, so "+12 34" is checked as "1234".
        /// </summary>
        public bool PhoneValid => _validator.IsNotEmptyPhoneNumber(_phone?.Replace("+", "").Replace(" ", "")) || IsPickupAddress;

        public string Phone
        {
            get { return _phone; }
            // Spaces are removed before storing, so the bound value comes back without them.
            set { _phone = value?.Replace(" ", string.Empty); RaisePropertyChanged(() => Phone); RaisePropertyChanged(() => PhoneValid); RaisePropertyChanged(() => AddressValid); }
        }

        public string DriverExtraInstruction
        {
            get { return _driverExtraInstruction; }
            set { _driverExtraInstruction = value; RaisePropertyChanged(() => DriverExtraInstruction); }
        }

        /// <summary>
        /// Every rule must hold: a non-empty Area Id, a chosen building type, the per-field checks
        /// and a map point. Block and Avenue are not checked.
        /// </summary>
        public bool AddressValid => !string.IsNullOrEmpty(Area?.Id) && StreetValid && BuildingNumberOrNameValid
            && BuildingType != BuildingType.None && FlatNumberValid && FloorValid && NameValid && PhoneValid && LatLon != null;

        public Area Area { get; set; }

        public BuildingType BuildingType { get; set; }

        public ExtraInstructions ExtraInstructions { get; set; }

        public bool LoaderVisibility
        {
            get { return _loaderVisibility; }
            set { _loaderVisibility = value; RaisePropertyChanged(() => LoaderVisibility); }
        }

        /// <summary>
        /// Each access of a command property builds a new RelayCommand. The vendor's delivery areas
        /// limit the list on AreasPage and are null when there is no order or vendor. The chosen
        /// area comes back through OnBackNavigatedTo.
        /// </summary>
        public RelayCommand ChangeAreaManuallyCommand => new RelayCommand(() =>
        {
            SimpleIoc.Default.GetInstance<AreasVm>().ExposedAvailableAreas = _orderCreator.Order?.Vendor?.DeliverAreas;
            _navigationAdapter.Navigate(PageName.AreasPage);
        });

        /// <summary>
        /// Switching type clears flat and floor, so values entered for the previous type don't
        /// carry over and the new type's rules start from empty fields.
        /// </summary>
        public RelayCommand<BuildingType> ChangeBuildingTypeCommand => new RelayCommand<BuildingType>((b) =>
        {
            BuildingType = b;
            FlatNumber = null;
            Floor = null;
            RaisePropertyChanged(() => BuildingType);
            RaisePropertyChanged(() => AddressValid);
        });

        public RelayCommand<ExtraInstructions> ChangeDeliveryInfoCommand => new RelayCommand<ExtraInstructions>((i) =>
        {
            ExtraInstructions = i;
            RaisePropertyChanged(() => ExtraInstructions);
            RaisePropertyChanged(() => AddressValid);
        });

        public RelayCommand UpdateLocationCommand => new RelayCommand(async () =>
        {
            // The address is assembled from the form fields. Verified starts false and is decided
            // below.
            ExposedAddress = new Location
            {
                Name = AddressName,
                DetailedAddress = new AddressDetails
                {
                    AreaModel = Area.DeepClone(),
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
                Verified = false,
                Info = Name,
                Contact = Phone
            };

            
            LoaderVisibility = true;
            // Reading ExposedAddress clears it, so the built address is held in a local and set
            // again before navigating back.
            var editedExposedAddress = ExposedAddress;
            // When the helper reports that key address data differs from what the map pin gave,
            // the typed address is geocoded and the result replaces the pin. A NotFound result
            // falls back to the point cached for the area, and any other failure keeps the pin.
            // This branch leaves Verified false.
            if (_userAddressesHelper.CheckIfImportantDataLocationAddressChangedFromMapPin(editedExposedAddress))
            {
                // The query joins street number, street and area with ",+" separators, e.g.
                // "12,+Main,+North".
                var addressComponents = editedExposedAddress.DetailedAddress.StreetNumber + ",+" + editedExposedAddress.DetailedAddress.Street + ",+" + editedExposedAddress.DetailedAddress.Area;
                var locationResponse = await _apiManager.GetLocationFromAddress(addressComponents, false);
                if (!locationResponse.Success)
                {
                    if (locationResponse.Code == HttpStatusCode.NotFound)
                    {
                        var responseArea = _areasCache.GetCachedAreas()?.Where(x => x.Id == editedExposedAddress.DetailedAddress.AreaId)?.FirstOrDefault();
                        if (responseArea != null)
                            editedExposedAddress.LocationPoint = new LocationPoint { LatLon = responseArea.LocationPoint.LatLon };
                    }
                }
                else
                {
                    editedExposedAddress.LocationPoint = new LocationPoint { LatLon = locationResponse.Content.LocationPoint.LatLon };
                }
            }
            else
            {
                // Otherwise the pin is checked against a text search for street and building near
                // the current pin.
                var verifiedLatLon = false;
                var latLonResponse = await _apiManager.GetSearchLocations(Street + " " + BuildingNumberOrName, LatLon);
                LoaderVisibility = false;
                if (latLonResponse.Success)
                {
                    var latLon = latLonResponse.Content?.FirstOrDefault()?.LocationPoint?.LatLon;
                    var area = _areasCache.GetCachedAreas()?.FirstOrDefault(a => a.Id == Area.Id);
                    // If the pin equals the cached area's own point and the search found
                    // something, the first result replaces the pin and the address stays
                    // unverified.
                    if (area?.LocationPoint?.LatLon != null && LatLon.Lat == area.LocationPoint.LatLon.Lat && LatLon.Lon == area.LocationPoint.LatLon.Lon && latLon != null)
                    {
                        LatLon = latLon;
                    }
                    else
                    {
                        // Otherwise the address is verified only when the CalculateDifference
                        // value between the found point and the pin, scaled by 1000, is under 300.
                        // A value of 0.25 gives 250 and verifies; 0.4 gives 400 and doesn't. A
                        // null difference leaves it unverified.
                        var difference = _distanceManager.CalculateDifference(latLon, LatLon)*1000;
                        if(difference != null && difference.Value < 300)
                        {
                            verifiedLatLon = true;
                        }
                    }
                }
                editedExposedAddress.Verified = verifiedLatLon;
            }

            LoaderVisibility = false;

            ExposedAddress = editedExposedAddress;


            // Driver instructions are written to the order only for delivery addresses.
            if (!IsPickupAddress)
                _orderCreator.Order.Description = DriverExtraInstruction;

            // As in OnNavigatedTo, an OfflineProductsPage entry in the backstack makes it pop the
            // top entry before going back.
            if (_navigationAdapter.Backstack.Contains(PageName.OfflineProductsPage)) _navigationAdapter.PopTopFromBackstack();
            _navigationAdapter.GoBack();
        });

        /// <summary>
        /// Discards edits by handing back the address and description kept in the backup order. It
        /// needs OnNavigatedTo to have run, since that is the only place _backUpOrder is set.
        /// </summary>
        public RelayCommand GoBackCommand => new RelayCommand(() =>
        {
            ExposedAddress = _backUpOrder.To.DeepClone();
            _orderCreator.Order.Description = _backUpOrder.Description;
            _navigationAdapter.GoBack();
        });
    }
}
