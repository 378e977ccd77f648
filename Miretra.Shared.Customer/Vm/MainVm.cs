/*
 * Backs the customer home screen: it shows the user's name, login state, language, category list,
 * active orders and special offers, and starts every ordering flow from there. OnNavigatedTo must
 * run each time the page appears; it may stop early for a mandatory update, and otherwise picks
 * the delivery address, starts periodic location updates and begins refreshing orders and offers
 * in the background. The chosen address and the fetched offers meet in InitializeSpecialOffers,
 * which runs again whenever UserAddress changes. Commands hand state to other view models taken
 * from SimpleIoc, or to the shared order creator, before navigating. OnNavigatedFrom resets the
 * refresh flags so that results arriving late are dropped.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Miretra.Shared.Customer.Vm
{
    /// <summary>
    /// Bindable view model for the main page; it changes global state through the shared app
    /// variables, the order creator and other view models.
    /// </summary>
    public class MainVm : ViewModelBase
    {
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IDispatcherAdapter _dispatcherAdapter;
        private readonly IUserLocationManager _userLocationManager;
        private readonly IAppFlowProvider _appFlowProvider;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IApiManager _apiManager;
        private readonly ILanguageAdapter _languageAdapter;
        private readonly ILocationAdapter _locationAdapter;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly IOrderStatusHelper _orderStatusHelper;
        private readonly IAreasCache _areasCache;
        private readonly IDistanceManager _distanceManager;
        private readonly ISpecialVendorsCache _specialVendorsCache;
        private readonly IOrderCreator _orderCreator;
        private readonly IAppVersionAdapter _appVersionAdapter;
        private readonly IOpenStoreAdapter _openStoreAdapter;
        private readonly ISolneTraNotificationsAdapter _solneTraNotificationsAdapter;
        private bool _loggedIn;
        private Location _userAddress;
        private ObservableCollection<Category> _categories;
        private ObservableCollection<Order> _activeOrders;
        private Language _currentLanguage;
        /// <summary>
        /// Set while an orders refresh is in flight. OnNavigatedFrom clears it, and a refresh that
        /// sees it cleared after its await discards its response.
        /// </summary>
        private bool _orderRefreshStarted;
        /// <summary>
        /// Same guard as _orderRefreshStarted, but for the special offers request.
        /// </summary>
        private bool _specialOffersRefreshStarted;
        private ObservableCollection<SpecialOffer> _specialOffers;
        /// <summary>
        /// The special offers exactly as fetched; InitializeSpecialOffers marks each one available
        /// or not for the current address.
        /// </summary>
        private List<SpecialOffer> _initialSpecialOffers;
        private bool _showLoader;
        private bool _isLocationFound;
        /// <summary>
        /// Set only after a mandatory-version check passes, so the check runs again on every
        /// navigation until then.
        /// </summary>
        private bool _ifMandatoryVersionChecked;

        /// <summary>
        /// Only stores the injected services; all page setup happens in OnNavigatedTo.
        /// </summary>
        public MainVm(INavigationAdapter navigationAdapter,
                      IDispatcherAdapter dispatcherAdapter,
                      IUserLocationManager userLocationManager,
                      ILocationAdapter locationAdapter,
                      IAppFlowProvider appFlowProvider,
                      ICustomerAppVariables appVariables,
                      IApiManager apiManager,
                      ILanguageAdapter languageAdapter,
                      IDialogAdapter dialogAdapter,
                      IOrderStatusHelper orderStatusHelper,
                      IAreasCache areasCache,
                      IDistanceManager distanceManager,
                      ISpecialVendorsCache specialVendorsCache,
                      IOrderCreator orderCreator,
                      IAppVersionAdapter appVersionAdapter,
                      IOpenStoreAdapter openStoreAdapter,
                      ISolneTraNotificationsAdapter solneTraNotificationsAdapter)
        {
            _locationAdapter = locationAdapter;
            _navigationAdapter = navigationAdapter;
            _dispatcherAdapter = dispatcherAdapter;
            _userLocationManager = userLocationManager;
            _appFlowProvider = appFlowProvider;
            _appVariables = appVariables;
            _apiManager = apiManager;
            _languageAdapter = languageAdapter;
            _dialogAdapter = dialogAdapter;
            _orderStatusHelper = orderStatusHelper;
            _areasCache = areasCache;
            _distanceManager = distanceManager;
            _specialVendorsCache = specialVendorsCache;
            _orderCreator = orderCreator;
            _appVersionAdapter = appVersionAdapter;
            _openStoreAdapter = openStoreAdapter;
            _solneTraNotificationsAdapter = solneTraNotificationsAdapter;
        }

        public void OnNavigatedTo()
        {
            // Clearing the back stack makes this page the root, so pressing back cannot return to
            // login or splash pages.
            _navigationAdapter.ClearBackStack();
            UserName = _appVariables.User.Name;
            LoggedIn = _appVariables.User.LoggedIn;
            CurrentLanguage = _languageAdapter.CurrentLanguage;
            // Active orders are taken from at most the first 15 cached orders and filtered by the
            // status helper; the result is null when either order list is null.
            ActiveOrders = _appVariables.User.Orders != null ? (_appVariables.User.OrderList != null ? new ObservableCollection<Order>(_appVariables.User.OrderList?.Take(15).Where(o => _orderStatusHelper.IsActive(o))) : null) : null;
            // Builds a fresh list of Category objects whose Name is the Arabic name when the
            // current language is Arabic, so a language change shows up on the next navigation
            // here.
            Categories = new ObservableCollection<Category>(_appVariables.Categories.Select(c => new Category
            {
                Id = c.Id,
                Image = c.Image,
                Name = CurrentLanguage == Language.Ar ? c.NameLangAr : c.Name
            }));
            if (!_ifMandatoryVersionChecked)
            {
                // When the installed version is older than the mandatory one, the dialog runs on a
                // background task. The method returns at once, skipping location setup, address
                // selection and refreshes, and the flag stays unset.
                if (IfMandatoryVersionExists(_appVariables.MandatoryVersion))
                {
                    Task.Run(async () =>
                    {
                        // Waits for the user to dismiss the dialog before opening the store and
                        // closing the app, so they cannot keep using the current version.
                        await _dialogAdapter.Show(AppResources.MandatoryUpdate_Title, AppResources.MandatoryUpdate_Message, AppResources.MandatoryUpdate_Option);

                        _openStoreAdapter.GoToStore();
                        _navigationAdapter.CloseApplication();
                    });

                    return;
                }

                _ifMandatoryVersionChecked = true;
            }

            if (!_userLocationManager.Started)
            {
                // Updates arrive every 35 seconds. The handler is removed before it is added, so
                // it stays attached only once if this block runs again.
                _userLocationManager.UpdateInterval = TimeSpan.FromSeconds(35);
                _userLocationManager.StartUpdates();
                _userLocationManager.LocationChanged -= OnUserLocationChanged;
                _userLocationManager.LocationChanged += OnUserLocationChanged;
            }

            // The Areas page leaves its choice in AreasVm. The order of precedence is a saved
            // address, then a bare area wrapped in a new Location, then the user's current address
            // if it has an area id.
            var savedAddress = SimpleIoc.Default.GetInstance<AreasVm>().ExposedAddress;
            var savedArea = SimpleIoc.Default.GetInstance<AreasVm>().ExposedArea;

            if (savedAddress != null)
            {
                // Marking the address as user-chosen stops later GPS updates in
                // OnUserLocationChanged from overwriting it.
                savedAddress.ChangeDestinationByUser = true;
                UserAddress = savedAddress;
            }
            else if (savedArea != null)
            {
                UserAddress = new Location
                {
                    DetailedAddress = new AddressDetails
                    {
                        AreaModel = savedArea
                    },
                    ChangeDestinationByUser = true,
                    LocationPoint = savedArea.LocationPoint
                };
            }
            else if (!string.IsNullOrEmpty(_appVariables.User.CurrentAddress?.DetailedAddress?.AreaModel?.Id))
            {
                // A destination the user picked earlier is kept; only an empty or GPS-derived
                // address is replaced by the stored current address.
                if (UserAddress == null || !UserAddress.ChangeDestinationByUser)
                    UserAddress = _appVariables.User.CurrentAddress;
            }

            // Drops any order left from an earlier flow; every command below starts a new one with
            // Create.
            _orderCreator.Order = null;

            // The Foreground action restarts location updates only when they are stopped and
            // permission is granted; the Background action stops them. GoBackCommand removes both
            // using tuples with the same state and key.
            _appFlowProvider.AddAction(new Tuple<BackgroundState, string>(BackgroundState.Foreground, "TurnOffLocationManager"), () =>
            {
                if (!_userLocationManager.Started && _locationAdapter.HasLocationPermissions)
                    _userLocationManager.StartUpdates();
            });

            _appFlowProvider.AddAction(new Tuple<BackgroundState, string>(BackgroundState.Background, "TurnOnLocationManager"), () =>
            {
                _userLocationManager.StopUpdates();
            });

            // Both refreshes are fire-and-forget. Each guards itself with its started flag, so
            // repeated navigations do not stack requests.
            Task.Run(RefreshOrders);
            Task.Run(RefreshSpecialOffers);
        }

        public void OnNavigatedFrom()
        {
            // Resetting the flags makes in-flight refreshes discard their results and lets the
            // next OnNavigatedTo start new ones.
            _userLocationManager.StopUpdates();
            _orderRefreshStarted = false;
            _specialOffersRefreshStarted = false;
        }

        /// <summary>
        /// Location events may come from a background thread, so all property changes are
        /// marshalled to the UI thread.
        /// </summary>
        private async void OnUserLocationChanged(object sender, Location address)
        {
            _dispatcherAdapter.RunOnUiThread(() =>
            {
                // A location counts as found only when it resolves to an area id.
                if (string.IsNullOrEmpty(address?.DetailedAddress?.AreaModel?.Id))
                    IsLocationFound = false;
                else
                    IsLocationFound = true;

                // The incoming address replaces the current one only when there is none, or when
                // the current one was not picked by the user and already has an area. The new
                // address must also have an area id. For example, a user-picked address is never
                // replaced.
                if (UserAddress == null || (!UserAddress.ChangeDestinationByUser && !string.IsNullOrEmpty(UserAddress?.DetailedAddress?.AreaModel?.Id)))
                {
                    if (!string.IsNullOrEmpty(address?.DetailedAddress?.AreaModel?.Id))
                        UserAddress = address;
                }
            });
        }

        /// <summary>
        /// Tags this device for push notifications with the user name when logged in, and with an
        /// empty string otherwise.
        /// </summary>
        private void RegisterUserTag()
        {
            _solneTraNotificationsAdapter.RegisterUserTag(LoggedIn ? UserName : string.Empty);
        }

        public bool LoggedIn
        {
            get => _loggedIn;
            set
            {
                _loggedIn = value;
                RaisePropertyChanged(() => LoggedIn);
                // Every assignment re-registers the notification tag, including logout in
                // LogoutCommand. UserName should therefore be set before LoggedIn, as
                // OnNavigatedTo does.
                RegisterUserTag();
            }
        }

        public bool IsLocationFound
        {
            get => _isLocationFound;
            set
            {
                _isLocationFound = value;
                RaisePropertyChanged(() => IsLocationFound);
            }
        }

        /// <summary>
        /// Plain property with no change notification; bindings only see the value present when
        /// they read it.
        /// </summary>
        public string UserName { get; set; }

        public bool ShowLoader
        {
            get => _showLoader;
            set
            {
                _showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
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

        public Location UserAddress
        {
            get => _userAddress;
            set
            {
                _userAddress = value;
                RaisePropertyChanged(() => UserAddress);

                // A new address can change which offers deliver to the user's area, so
                // availability is recomputed on every assignment.
                InitializeSpecialOffers();
            }
        }

        public ObservableCollection<Order> ActiveOrders
        {
            get => _activeOrders;
            set
            {
                _activeOrders = value;
                RaisePropertyChanged(() => ActiveOrders);
            }
        }

        public ObservableCollection<Category> Categories
        {
            get => _categories;
            set
            {
                _categories = value;
                RaisePropertyChanged(() => Categories);
            }
        }

        public ObservableCollection<SpecialOffer> SpecialOffers
        {
            get => _specialOffers;
            set
            {
                _specialOffers = value;
                RaisePropertyChanged(() => SpecialOffers);
            }
        }

        public string SupportPhone => _appVariables.MiretraSupportPhone;

        /// <summary>
        /// Each read of a command property creates a new RelayCommand. This one does nothing when
        /// logged out, unlike OrderHistoryCommand below.
        /// </summary>
        public RelayCommand OrdersHistoryCommand => new RelayCommand(() =>
        {
            if (LoggedIn)
                _navigationAdapter.Navigate(PageName.OrdersHistory);
        });

        public RelayCommand GoBackCommand => new RelayCommand(() =>
        {
            // Unregisters the lifecycle actions added in OnNavigatedTo before leaving, so they do
            // not keep toggling location updates once this page is gone.
            _appFlowProvider.RemoveAction(new Tuple<BackgroundState, string>(BackgroundState.Foreground, "TurnOffLocationManager"));
            _appFlowProvider.RemoveAction(new Tuple<BackgroundState, string>(BackgroundState.Background, "TurnOnLocationManager"));
            _navigationAdapter.GoBack();
        });

        public RelayCommand ChangeDeliveryAddressCommand => new RelayCommand(() =>
        {
            // Tells the Areas page to list the user's saved addresses when it opens.
            SimpleIoc.Default.GetInstance<AreasVm>().ExposedShowSavedAddresses = true;
            _navigationAdapter.Navigate(PageName.Areas);
        });

        public RelayCommand GoToCustomOrderCommand => new RelayCommand(() =>
        {
            if (!LoggedIn)
                _navigationAdapter.Navigate(PageName.Login);
            else
            {
                // The custom order page reads the destination from the user's CurrentAddress, so
                // the address shown here is copied there first.
                _appVariables.User.CurrentAddress = UserAddress;
                _navigationAdapter.Navigate(PageName.CustomOrder);
            }
        });

        public RelayCommand<Category> SelectCategoryCommand => new RelayCommand<Category>(async category =>
        {
            // Starts a new order holding the tapped category. The category flows below depend on
            // whether the current address already has an area.
            _orderCreator.Create();
            _orderCreator.AddCategory(category);

            if (!string.IsNullOrEmpty(UserAddress?.DetailedAddress.AreaModel?.Id))
            {
                _orderCreator.AddDeliveryAddress(UserAddress);

                // The pharmacy category skips vendor selection: it goes straight to one cached
                // pharmacy vendor.
                if (category.Id == "Pharmacy")
                {
                    Vendor pharmacy = null;

                    // A cached pharmacy that is up to date is reused. Otherwise it is fetched with
                    // the loader shown and saved to the cache; if the fetch fails, the command
                    // returns silently.
                    if (_specialVendorsCache.IsUpToDate(CachedVendor.Pharmacy))
                    {
                        pharmacy = _specialVendorsCache.Get(CachedVendor.Pharmacy);
                    }
                    else
                    {
                        ShowLoader = true;

                        var vendorResponse = await _apiManager.GetVendor(_specialVendorsCache.GetId(CachedVendor.Pharmacy), true);

                        ShowLoader = false;

                        if (vendorResponse.Success)
                        {
                            pharmacy = vendorResponse.Content;

                            _specialVendorsCache.Save(CachedVendor.Pharmacy, pharmacy);
                        }
                        else
                        {
                            return;
                        }
                    }

                    // The pharmacy must list the order's destination area among its delivery
                    // areas, otherwise the user is told there is no pharmacy for the area and
                    // stays here.
                    var pharmacyDeliverArea = pharmacy.DeliverAreas?.FirstOrDefault(da => da.Id == (_orderCreator.Order?.To?.DetailedAddress?.AreaModel?.Id));

                    if (pharmacyDeliverArea == null)
                    {
                        await _dialogAdapter.Show(string.Empty, AppResources.Main_NoPharmacyForYourArea, AppResources.Ok);
                        return;
                    }

                    var pharmacyLocationPoint = pharmacy.Locations?.FirstOrDefault()?.LocationPoint?.LatLon;

                    // The estimate uses the pharmacy's first location, the order destination and
                    // its average preparation time, and is stored on the vendor before it is added
                    // to the order.
                    pharmacy.EstimatedTime = _distanceManager.GetEstimatedDeliveryTime(pharmacyLocationPoint, _orderCreator.Order?.To?.LocationPoint?.LatLon, pharmacy.AveragePreparationTime);

                    _orderCreator.AddVendor(pharmacy);
                    // Location updates stop before leaving, because OnNavigatedTo restarts them on
                    // return.
                    _userLocationManager.StopUpdates();
                    _navigationAdapter.Navigate(PageName.Vendor);
                }
                else
                {
                    _userLocationManager.StopUpdates();
                    _navigationAdapter.Navigate(PageName.Categories);
                }
            }
            else
            {
                // Without a known area the user picks one first. These flags make the Areas page
                // show saved addresses, remember the category and continue to the vendor list
                // after selection.
                SimpleIoc.Default.GetInstance<AreasVm>().ExposedShowSavedAddresses = true;
                SimpleIoc.Default.GetInstance<AreasVm>().ExposedCategoryId = category.Id;
                SimpleIoc.Default.GetInstance<AreasVm>().ExposedGoToVendorsAfterSelect = true;
                _userLocationManager.StopUpdates();
                _navigationAdapter.Navigate(PageName.Areas);
            }
        });

        public RelayCommand<SpecialOffer> SelectSpecialOfferCommand => new RelayCommand<SpecialOffer>(offer =>
        {
            _orderCreator.Create();
            // Special offers always use the current UserAddress and the offer's vendor, with no
            // area check. Offers marked unavailable in InitializeSpecialOffers still reach this
            // point when tapped.
            _orderCreator.AddDeliveryAddress(UserAddress);
            _orderCreator.AddVendor(offer.Vendor);

            // For product offers the vendor page opens at the product's subcategory when it has
            // one, else at its category. For example, SubcategoryId "" with CategoryId "12" opens
            // "12".
            if (offer.Type == SpecialOfferType.AddProduct)
                SimpleIoc.Default.GetInstance<ProductsVm>().ExposedStartupCategoryId = string.IsNullOrEmpty(offer.Product.SubcategoryId) ? offer.Product.CategoryId : offer.Product.SubcategoryId;

            _userLocationManager.StopUpdates();
            _navigationAdapter.Navigate(PageName.Vendor);
        });

        public RelayCommand EditProfileCommand => new RelayCommand(() =>
        {
            _navigationAdapter.Navigate(PageName.Profile);
        });

        public RelayCommand MyAddressesCommand => new RelayCommand(() =>
        {
            _navigationAdapter.Navigate(PageName.Addresses);
        });

        public RelayCommand OrderHistoryCommand => new RelayCommand(() =>
        {
            _navigationAdapter.Navigate(PageName.OrdersHistory);
        });

        public RelayCommand PromoCodeCommand => new RelayCommand(() =>
        {
            _navigationAdapter.Navigate(PageName.MyCoupons);
        });

        public RelayCommand ReferralCodeCommand => new RelayCommand(() =>
        {
            _navigationAdapter.Navigate(PageName.ReferralCode);
        });

        public RelayCommand CustomerCareCommand { get; set; }

        public RelayCommand<Language> ChangeLanguageCommand => new RelayCommand<Language>(language =>
        {
            // The areas cache is cleared before the language switch, so area names cached in the
            // old language are not reused.
            _areasCache.ClearCache();

            if (_languageAdapter.CurrentLanguage != language)
                _languageAdapter.ChangeLanguage(language);

            // Areas are fetched again in the background and saved only on success, so the cache
            // can stay empty after a failed request.
            Task.Run(async () =>
            {
                var areasResponse = await _apiManager.GetAreas(null, false);

                if (areasResponse.Success)
                    _areasCache.SaveAreas(areasResponse.Content, "");
            });

            // Set after the switch so bindings see the new language. Category names keep their old
            // language until OnNavigatedTo rebuilds them.
            CurrentLanguage = language;
        });

        public RelayCommand LogoutCommand => new RelayCommand(async () =>
        {
            // Only a confirmed dialog continues; cancelling leaves the session untouched.
            if (!(await _dialogAdapter.Show(AppResources.Profile_Logout, AppResources.Profile_AreYouSureLogout, AppResources.Profile_Logout, AppResources.Cancel)))
                return;

            // The logout call is not awaited; local state is cleared right away whatever the
            // server answers.
            _apiManager.Logout(_appVariables.User, false);

            // The signed-out user keeps the current delivery address, so the home screen can still
            // show offers and categories for it.
            var currentAdress = _appVariables.User.CurrentAddress;
            _appVariables.User = new User
            {
                LoggedIn = false,
                CurrentAddress = currentAdress
            };
            // Setting LoggedIn to false re-registers the notification tag as an empty string.
            LoggedIn = false;
            UserName = string.Empty;
            ActiveOrders = null;
        });

        public RelayCommand LoginCommand => new RelayCommand(() =>
        {
            _navigationAdapter.Navigate(PageName.Login);
        });

        /// <summary>
        /// Routes a push notification or deep link to its screen. Target view models receive their
        /// data before navigation, since they read it when their page opens.
        /// </summary>
        public RelayCommand<StartupActionPayload> HandleStartUpActionCommand => new RelayCommand<StartupActionPayload>(async pushPayload =>
        {
            if (pushPayload.Type == StartupActionPayload.DeepLinkPayloadType.Order)
            {
                // The order status page gets an Order holding only the id from the payload, and
                // loads the rest itself.
                SimpleIoc.Default.GetInstance<OrderStatusVm>().ExposedOrder = new Order
                {
                    Id = pushPayload.Values["orderId"]
                };

                _navigationAdapter.Navigate(PageName.OrderStatus);
            }
            else if (pushPayload.Type == StartupActionPayload.DeepLinkPayloadType.OrderHistory)
            {
                SimpleIoc.Default.GetInstance<OrderDetailsVm>().ExposedOrder = new Order
                {
                    Id = pushPayload.Values["orderId"]
                };

                _navigationAdapter.Navigate(PageName.OrdersDetails);
            }
            else if (pushPayload.Type == StartupActionPayload.DeepLinkPayloadType.General)
            {
                // When pageName does not parse, TryParse leaves page at the enum's default value,
                // and the branches below then decide whether anything happens.
                Enum.TryParse(pushPayload.Values["pageName"], out PageName page);

                if (page == PageName.Categories)
                {
                    // A category link needs a categoryId that matches a known category. It then
                    // runs the same flow as tapping that category, including the address and
                    // pharmacy checks.
                    if (!pushPayload.Values.ContainsKey("categoryId"))
                        return;

                    var categoryId = pushPayload.Values["categoryId"];

                    var category = _appVariables.Categories.FirstOrDefault(c => c.Id == categoryId);
                    if (category != null)
                        SelectCategoryCommand.Execute(category);
                }
                else if (page == PageName.Vendor || page == PageName.Product)
                {
                    // Product links need both productId and vendorId; vendor links need only
                    // vendorId. A missing key ends the command with no feedback.
                    if (page == PageName.Product && !pushPayload.Values.ContainsKey("productId"))
                        return;

                    if (!pushPayload.Values.ContainsKey("vendorId"))
                        return;

                    var vendorId = pushPayload.Values["vendorId"];

                    ShowLoader = true;

                    var response = await _apiManager.GetVendor(vendorId, true);

                    ShowLoader = false;

                    // A failed request or an empty vendor ends the command, leaving the user on
                    // the main page.
                    if (!response.Success || response.Content == null)
                        return;

                    _orderCreator.Create();
                    // Deep-linked orders use the stored current address rather than UserAddress,
                    // and the category looked up from the vendor's Category id may be null.
                    _orderCreator.AddDeliveryAddress(_appVariables.User?.CurrentAddress);

                    var category = _appVariables.Categories.FirstOrDefault(c => c.Id == response.Content.Category);
                    _orderCreator.AddCategory(category);
                    _orderCreator.AddVendor(response.Content);

                    // The products page receives the product to open and, when the link has one,
                    // the starting products category.
                    if (page == PageName.Product)
                        SimpleIoc.Default.GetInstance<ProductsVm>().ExposedRedirectionProductId = pushPayload.Values["productId"];

                    if (pushPayload.Values.ContainsKey("productsCategoryId"))
                        SimpleIoc.Default.GetInstance<ProductsVm>().ExposedStartupCategoryId = pushPayload.Values["productsCategoryId"];

                    _navigationAdapter.Navigate(PageName.Vendor);
                }
                else if (page == PageName.ReferralCode)
                {
                    // Tells the referral page it was opened from a notification before navigating
                    // to it.
                    SimpleIoc.Default.GetInstance<ReferralCodeVm>().OpenedFromNotification = true;
                    _navigationAdapter.Navigate(PageName.ReferralCode);
                }
                else if (page != PageName.Undefined)
                {
                    _navigationAdapter.Navigate(page);
                }
            }
            else if (pushPayload.Type == StartupActionPayload.DeepLinkPayloadType.NotificationsWebView)
            {
                // The loader is set and cleared around a navigation call that is not awaited, so
                // it may show only briefly.
                ShowLoader = true;

                var notificationWebViewVm = SimpleIoc.Default.GetInstance<NotificationWebViewVm>();
                notificationWebViewVm.Url = pushPayload.Values["url"];

                _navigationAdapter.Navigate(PageName.NotificationsWebView);

                ShowLoader = false;
            }
            else if (pushPayload.Type == StartupActionPayload.DeepLinkPayloadType.CartAbandonment)
            {
                // Nothing happens when no abandoned order is stored.
                var orderAbandonment = _appVariables.OrderAbandonment;

                if (orderAbandonment != null)
                {
                    _orderCreator.Create();
                    _orderCreator.AddDeliveryAddress(_appVariables.User?.CurrentAddress);

                    var category = _appVariables.Categories.FirstOrDefault(c => c.Id == orderAbandonment.CategoryId);

                    _orderCreator.AddCategory(category);
                    _orderCreator.AddVendor(orderAbandonment.Vendor);
                    // The order creator is first set up with address, category and vendor, then
                    // its Order is replaced with the stored abandoned order itself, so the saved
                    // cart reappears.
                    _orderCreator.Order = orderAbandonment;

                    SimpleIoc.Default.GetInstance<ProductsVm>().CartAbandonmentFlow = true;

                    _navigationAdapter.Navigate(PageName.Vendor);
                }
            }
            else if (pushPayload.Type == StartupActionPayload.DeepLinkPayloadType.CustomOrderLocation)
            {
                // Builds the custom order's pickup point from payload values. The area value
                // serves both as the area id and as the area text.
                SimpleIoc.Default.GetInstance<CustomOrderVm>().ExposedPickupLocation = new Location
                {
                    Name = pushPayload.Values["locationName"],
                    DetailedAddress = new AddressDetails
                    {
                        AreaModel = new Area
                        {
                            Id = pushPayload.Values["area"]
                        },
                        Area = pushPayload.Values["area"],
                        Street = pushPayload.Values["streetName"],
                        StreetNumber = pushPayload.Values["streetNumber"]
                    },
                    LocationPoint = new LocationPoint
                    {
                        LatLon = new LatLon(Convert.ToDouble(pushPayload.Values["locationLatitude"], CultureInfo.InvariantCulture), Convert.ToDouble(pushPayload.Values["locationLongitude"], CultureInfo.InvariantCulture))
                    }
                };
                _navigationAdapter.Navigate(PageName.CustomOrder);
            }
        });

        private async Task RefreshOrders()
        {
            // The whole refresh runs on the UI thread, so the flag checks and ActiveOrders updates
            // are not raced by OnNavigatedFrom.
            _dispatcherAdapter.RunOnUiThread(async () =>
            {
                if (!_appVariables.User.LoggedIn)
                    return;

                if (_orderRefreshStarted)
                    return;

                _orderRefreshStarted = true;

                var response = new ApiResponse<OrdersList>();

                // Asks for as many orders as are cached, capped at 15 from offset 0. For example,
                // 8 cached orders request 8 and 40 request 15. If the cached list is null, no
                // request is sent.
                if (_appVariables.User.OrderList != null)
                    response = await _apiManager.GetUserOrders(_appVariables.User.Id, _appVariables.User.OrderList.Count > 15 ? 15 : _appVariables.User.OrderList.Count, 0, false);

                // OnNavigatedFrom cleared the flag during the request, so the response is dropped
                // without touching shared state.
                if (!_orderRefreshStarted)
                    return;

                if (response.Success)
                {
                    // Sorted newest first by CreatedAt and written back through the User property,
                    // so later readers get the same ordering.
                    response.Content.Orders = response.Content.Orders.OrderByDescending(o => o.CreatedAt).ToList();

                    var user = _appVariables.User;
                    user.OrderList = response.Content.Orders;
                    _appVariables.User = user;

                    if (_appVariables.User.Orders != null)
                        ActiveOrders = _appVariables.User.OrderList != null ? new ObservableCollection<Order>(_appVariables.User.OrderList?.Where(o => _orderStatusHelper.IsActive(o))) : null;
                    else
                        ActiveOrders = null;
                }

                _orderRefreshStarted = false;
            });
        }

        private async Task RefreshSpecialOffers()
        {
            if (_specialOffersRefreshStarted)
                return;

            // The flag is set before the await, so a second call made during the request returns
            // at once.
            _specialOffersRefreshStarted = true;

            var response = await _apiManager.GetSpecialOffers(false);

            if (!_specialOffersRefreshStarted)
                return;

            if (response.Success)
            {
                _initialSpecialOffers = response.Content;

                // Offers are marked against the address on the UI thread, since that replaces the
                // bound SpecialOffers collection.
                _dispatcherAdapter.RunOnUiThread(InitializeSpecialOffers);
            }

            _specialOffersRefreshStarted = false;
        }

        public void InitializeSpecialOffers()
        {
            // Needs both an address and fetched offers. Whichever of RefreshSpecialOffers and the
            // UserAddress setter comes second produces the list.
            if (UserAddress == null || _initialSpecialOffers == null)
                return;

            var specials = new List<SpecialOffer>();

            foreach (var offer in _initialSpecialOffers)
            {
                // An offer is available when its vendor is open and at least one of its delivery
                // areas equals the user's area id. A null DeliverAreas makes the comparison null,
                // and null == false is false, so the offer is unavailable. This flag is set on the
                // shared objects in _initialSpecialOffers.
                if (!offer.Vendor.IsClosed && (offer.Vendor.DeliverAreas?.All(a => a.Id != UserAddress?.DetailedAddress?.AreaModel?.Id) == false))
                    offer.Available = true;
                else
                    offer.Available = false;

                specials.Add(offer);
            }

            // Available offers come first. The LINQ sort is stable, so offers keep their server
            // order within each group.
            specials = specials.OrderByDescending(o => o.Available).ToList();

            SpecialOffers = new ObservableCollection<SpecialOffer>(specials);
        }

        private bool IfMandatoryVersionExists(string mandatoryVersion)
        {
            // A null, empty or whitespace mandatory version means no forced update.
            if (string.IsNullOrEmpty(mandatoryVersion) || string.IsNullOrWhiteSpace(mandatoryVersion))
                return false;

            // Both strings must parse as System.Version, otherwise the constructor throws. For
            // example, app 1.4.2 against mandatory 1.5 compares below zero, so an update is
            // required; equal or newer versions pass.
            if (new Version(VersionNumber).CompareTo(new Version(mandatoryVersion)) >= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Supplies the installed version for the mandatory-version check and for display.
        /// </summary>
        public string VersionNumber => _appVersionAdapter.AppVersion;
    }
}
