/*
 * A view model that runs a multi-step custom order, in which the user picks a pickup address, adds
 * products, picks a delivery address and then goes to a summary. The order itself is built in the
 * shared IOrderCreator, which OnNavigatedTo restarts. Results from other pages pass through
 * "Exposed" properties on view models resolved from the MvvmLight SimpleIoc container. This class
 * sets those properties before navigating and reads them back in OnBackNavigatedTo, which then
 * adds or edits products, fills a location and may advance the step after a 200 ms delay.
 * GoToSummaryCommand re-checks the vendor online, writes the pickup, delivery, fee and flag onto
 * the order and moves to login or the summary.
 */
namespace Miretra.Shared.Customer.Vm
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Ioc;
    using Interfaces;
    using Miretra.IAdapters;
    using Miretra.LocalizedResources;
    using Miretra.Models;
    using OrderFlags = Miretra.Models.Api.OrderFlags;
    using Miretra.Models.Customer;
    using Miretra.Models.Enums;
    using Miretra.Models.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    public class CustomOrderVm : ViewModelBase
    {
        /// <summary>
        /// Says which location the saved-address picker is filling. None means the picker is
        /// closed, and GoBackCommand then navigates back instead of just closing the picker.
        /// </summary>
        public enum SavedAddressesMode
        {
            None,
            Pickup,
            Delivery,
        }

        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IApiManager _apiManager;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly IDispatcherAdapter _dispatcherAdapter;
        private readonly ICustomerValidator _validator;
        private readonly IAnalytics _analytics;
        private readonly IBottomBarPopupAdapter _bottomBarPopupAdapter;
        private readonly IOrderCreator _orderCreator;
        private readonly ISpecialVendorsCache _specialVendorsCache;
        private readonly ILanguageAdapter _languageAdapter;

        /// <summary>
        /// The product sent to the product page for editing. Null means the next product coming
        /// back is appended rather than swapped in. EditProductCommand sets it, while
        /// AddProductCommand, OnNavigatedTo and OnBackNavigatedTo clear it.
        /// </summary>
        private Product _productToEdit;
        /// <summary>
        /// Backing field for SelectSavedMode. The two address-selection commands write it directly
        /// when there are no saved locations, which sets the mode without raising PropertyChanged.
        /// </summary>
        private SavedAddressesMode _selectSavedMode;

        public CustomOrderVm(
            ICustomerAppVariables appVariables,
            INavigationAdapter navigationAdapter,
            IApiManager apiManager,
            IDialogAdapter dialogAdapter,
            IDispatcherAdapter dispatcherAdapter,
            ICustomerValidator validator,
            IAnalytics analytics,
            IBottomBarPopupAdapter bottomBarPopupAdapter,
            IOrderCreator orderCreator,
            ISpecialVendorsCache specialVendorsCache,
            ILanguageAdapter languageAdapter)
        {
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _apiManager = apiManager;
            _dialogAdapter = dialogAdapter;
            _dispatcherAdapter = dispatcherAdapter;
            _validator = validator;
            _analytics = analytics;
            _bottomBarPopupAdapter = bottomBarPopupAdapter;
            _orderCreator = orderCreator;
            _specialVendorsCache = specialVendorsCache;
            _languageAdapter = languageAdapter;
        }

        /// <summary>
        /// Resets the flow to step 1 and starts a new order. A pickup location that another page
        /// left in ExposedPickupLocation is used once: it is consumed here and the flow starts at
        /// step 2.
        /// </summary>
        public void OnNavigatedTo()
        {
            CurrentStep = 1;
            Products = null;
            _productToEdit = null;

            PickupLocation = new Location() { DetailedAddress = new AddressDetails(), LocationPoint = new LocationPoint() };
            if (ExposedPickupLocation != null)
            {
                PickupLocation = ExposedPickupLocation;
                CurrentStep = 2;
                ExposedPickupLocation = null;
            }
            else
            {
                PickupLocation = new Location() { DetailedAddress = new AddressDetails(), LocationPoint = new LocationPoint() };
            }
            // The delivery location is prefilled with the user's name and phone as Info and
            // Contact. This needs _appVariables.User to be non-null.
            DeliveryLocation = new Location() { DetailedAddress = new AddressDetails(), LocationPoint = new LocationPoint(), Info = _appVariables.User.Name, Contact = _appVariables.User.Phone };

            RaisePropertyChanged(() => CurrentStep);
            RaisePropertyChanged(() => SummaryVisibility);
            RaisePropertyChanged(() => Products);
            RaisePropertyChanged(() => PickupLocation);
            RaisePropertyChanged(() => DeliveryLocation);
            RaisePropertyChanged(() => PickUpLocationValid);
            RaisePropertyChanged(() => DeliveryLocationValid);

            // Create runs before the Add calls so they go into the new order. The order's From and
            // To are only finally set from the current properties in GoToSummaryCommand.
            _orderCreator.Create();
            _orderCreator.AddDeliveryAddress(DeliveryLocation);
            _orderCreator.AddPickupAddress(PickupLocation);
            // The same configured value serves as both the category id and its name.
            _orderCreator.AddCategory(new Category()
            {
                Id = _appVariables.CustomOrderCategoryName,
                Name = _appVariables.CustomOrderCategoryName
            });

            // Marks each saved location in place on the user's own list. A location counts as
            // available when the cache has no vendor or no area list, or when some area's Id
            // equals the address's area Id. For example, with areas {A, B}, an address in B is
            // available and one in C is not. A location without DetailedAddress gets a new one
            // marked unavailable.
            if (_appVariables.User.SavedLocations != null)
            {
                var savedLocations = _appVariables.User.SavedLocations;
                foreach (var item in savedLocations)
                {
                    if (item.DetailedAddress != null)
                    {
                        item.DetailedAddress.Available = _specialVendorsCache.Get(CachedVendor.Miretra)?.DeliverAreas == null || _specialVendorsCache.Get(CachedVendor.Miretra).DeliverAreas.Any(deliveryArea => deliveryArea?.Id == item.DetailedAddress.AreaModel?.Id);
                    }
                    else
                    {
                        item.DetailedAddress = new AddressDetails() { Available = false };
                    }
                }
                SavedAddresses = new ObservableCollection<Location>(savedLocations);
            }
            else
            {
                SavedAddresses = new ObservableCollection<Location>();
            }

            RaisePropertyChanged(() => SavedAddresses);

            // The tutorial page is pushed on top of this page until the watched flag is set.
            if (!_appVariables.CustomOrderTutorialWatched)
            {
                _navigationAdapter.Navigate(PageName.CustomOrderTutorial);
            }
        }

        /// <summary>
        /// Runs on return from the product, address or map pages. It first applies any product from
        /// CustomProductVm, as an in-place edit or an append. It then refreshes saved-address
        /// availability and applies at most one address result. The order of precedence is a
        /// saved-address result, then a map-pin result, then the step-based fallback.
        /// </summary>
        public void OnBackNavigatedTo()
        {
            var product = SimpleIoc.Default.GetInstance<CustomProductVm>().ExposedProduct;
            if (product != null)
            {
                if (_productToEdit != null)
                {
                    // Edit
                    var productIndex = _orderCreator.Order.Cart?.FirstOrDefault()?.Products.IndexOf(_productToEdit);
                    // Edit mode ends even when the product was not found, and in that case the
                    // returned product is dropped. For example, editing b in [a, b, c] gives index
                    // 1, and removing and then inserting there gives [a, new, c], which keeps the
                    // order.
                    _productToEdit = null;
                    if (productIndex != -1)
                    {
                        _orderCreator.Order.Cart?.FirstOrDefault()?.Products?.RemoveAt(productIndex.GetValueOrDefault());
                        _orderCreator.Order.Cart?.FirstOrDefault()?.Products.Insert(productIndex.GetValueOrDefault(), product);
                    }
                }
                else
                {
                    // Add
                    _orderCreator.Order.Cart?.FirstOrDefault()?.Products.Add(product);
                }

                _analytics.TrackCustomOrderProductSpecify(product);
            }

            // Products becomes the same list object as the first cart's products. Edits through
            // Products, such as DeleteProductCommand, therefore change the order.
            Products = _orderCreator.Order.Cart?.FirstOrDefault()?.Products;

            // The availability marking is repeated on every return, so it uses the cache as it is
            // now.
            if (_appVariables.User.SavedLocations != null)
            {
                var savedLocations = _appVariables.User.SavedLocations;
                foreach (var item in savedLocations)
                {
                    if (item.DetailedAddress != null)
                    {
                        item.DetailedAddress.Available = _specialVendorsCache.Get(CachedVendor.Miretra)?.DeliverAreas == null || _specialVendorsCache.Get(CachedVendor.Miretra).DeliverAreas.Any(deliveryArea => deliveryArea?.Id == item.DetailedAddress.AreaModel?.Id);
                    }
                    else
                    {
                        item.DetailedAddress = new AddressDetails() { Available = false };
                    }
                }
                SavedAddresses = new ObservableCollection<Location>(savedLocations);
            }
            else
            {
                SavedAddresses = new ObservableCollection<Location>();
            }

            RaisePropertyChanged(() => SavedAddresses);

            // Both ExposedAddress values are only read here, not cleared. A map-pin result is
            // always treated as the pickup and is checked with the custom-order rule.
            var exposedSavedAddress = SimpleIoc.Default.GetInstance<SpecifyAddressVm>().ExposedAddress;
            var exposedAdvancedAddress = SimpleIoc.Default.GetInstance<MapPinVm>().ExposedAddress;
            if (exposedSavedAddress != null)
            {
                // SelectSavedMode decides which location a saved-address result fills. When the
                // mode is None, the result is ignored.
                if (SelectSavedMode == SavedAddressesMode.Delivery)
                {
                    DeliveryLocation = exposedSavedAddress;
                    if (_validator.IsValidAddress(DeliveryLocation))
                    {
                        _analytics.TrackCustomOrderDeliverySpecify(DeliveryLocation);
                        // After a valid address, the step advances 200 ms later. GoToNextStep is
                        // marshalled back to the UI thread because it changes bound state.
                        Task.Run(async () =>
                        {
                            await Task.Delay(200);
                            _dispatcherAdapter.RunOnUiThread(GoToNextStep);
                        });
                    }
                }
                else if (SelectSavedMode == SavedAddressesMode.Pickup)
                {
                    PickupLocation = exposedSavedAddress;
                    if (_validator.IsValidAddress(PickupLocation))
                    {
                        _analytics.TrackCustomOrderPickupSpecify(PickupLocation);
                        Task.Run(async () =>
                        {
                            await Task.Delay(200);
                            _dispatcherAdapter.RunOnUiThread(GoToNextStep);
                        });
                    }
                }
            }
            else if(exposedAdvancedAddress != null)
            {
                PickupLocation = exposedAdvancedAddress;
                if (_validator.IsValidCustomOrderAddress(PickupLocation))
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay(200);
                        _dispatcherAdapter.RunOnUiThread(GoToNextStep);
                    });
                }
            }
            else
            {
                // when adding product (won't work when editing product - CurrentStep will be 3)
                if (CurrentStep == 2 && _orderCreator.Order.Cart?.FirstOrDefault()?.Products.Count > 0)
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay(200);
                        _dispatcherAdapter.RunOnUiThread(GoToNextStep);
                    });
                }
                else if (CurrentStep == 4)
                {
                    CurrentStep = 3;
                }
            }
            // The picker mode is reset only after it has been used above to route the
            // saved-address result.
            SelectSavedMode = SavedAddressesMode.None;

            RaisePropertyChanged(() => DeliveryLocation);
            RaisePropertyChanged(() => DeliveryLocationValid);
            RaisePropertyChanged(() => CurrentStep);
            RaisePropertyChanged(() => Products);
            RaisePropertyChanged(() => PickupLocation);
            RaisePropertyChanged(() => PickUpLocationValid);
            RaisePropertyChanged(() => SummaryVisibility);
        }

        /// <summary>
        /// True when the pickup passes the custom-order rule, the delivery passes the general
        /// address rule and there is at least one product. Each read that returns true also sends
        /// an analytics event. It is the pickup event when the first cart's TotalPrice is 0, and
        /// the buy event otherwise, which includes the case with no order or cart because null !=
        /// 0.
        /// </summary>
        public bool SummaryVisibility
        {
            get
            {
                var summaryVisible = PickupLocation != null
                    && PickUpLocationValid
                    && DeliveryLocation != null
                    && _validator.IsValidAddress(DeliveryLocation)
                    && Products?.Count > 0;

                if(summaryVisible)
                {
                    if(_orderCreator.Order?.Cart?.FirstOrDefault()?.TotalPrice == 0)
                    {
                        _analytics.TrackCustomPickupOrderValid();
                    }
                    else if (_orderCreator.Order?.Cart?.FirstOrDefault()?.TotalPrice != 0)
                    {
                        _analytics.TrackCustomBuyOrderValid();
                    }
                }

                return summaryVisible;
            }
        }

        /// <summary>
        /// The pickup uses IsValidCustomOrderAddress, while the delivery uses IsValidAddress, so
        /// the two locations are held to different rules.
        /// </summary>
        public bool PickUpLocationValid
        {
            get
            {
                return _validator.IsValidCustomOrderAddress(PickupLocation);
            }
        }

        public bool DeliveryLocationValid
        {
            get
            {
                return _validator.IsValidAddress(DeliveryLocation);
            }
        }

        /// <summary>
        /// These auto-properties raise no notifications, so each method that changes them calls
        /// RaisePropertyChanged itself.
        /// </summary>
        public int CurrentStep { get; private set; }
        public List<Product> Products { get; private set; }
        /// <summary>
        /// Set by another page before navigating here, and consumed by OnNavigatedTo.
        /// </summary>
        public Location ExposedPickupLocation { get; set; }
        public Location PickupLocation { get; private set; }
        public Location DeliveryLocation { get; private set; }
        public ObservableCollection<Location> SavedAddresses { get; set; }
        /// <summary>
        /// True while GoToSummaryCommand waits for the vendor request.
        /// </summary>
        public bool ShowLoader { get; private set; }
        public SavedAddressesMode SelectSavedMode
        {
            get
            {
                return _selectSavedMode;
            }
            set
            {
                _selectSavedMode = value;
                RaisePropertyChanged(() => SelectSavedMode);
            }
        }

        /// <summary>
        /// Step 1 advances only with a valid pickup, and step 2 only with at least one product.
        /// From step 3 it never moves. For example, step 1 with a valid pickup goes to 2, and step
        /// 2 with an empty Products stays at 2.
        /// </summary>
        public void GoToNextStep()
        {
            if (CurrentStep == 1)
            {
                if (PickupLocation == null || !PickUpLocationValid)
                {
                    return;
                }
            }
            if (CurrentStep == 2)
            {
                if (Products == null || Products.Count == 0)
                {
                    return;
                }
            }
            if (CurrentStep != 3)
            {
                CurrentStep++;
                RaisePropertyChanged(() => CurrentStep);
            }
        }

        /// <summary>
        /// Each get builds a new command. An open saved-address picker is closed first, without
        /// leaving the page. With products in the cart, the user must confirm in a dialog whose
        /// true result means go back. With an empty cart, it goes back at once.
        /// </summary>
        public RelayCommand GoBackCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    if (SelectSavedMode != SavedAddressesMode.None)
                    {
                        SelectSavedMode = SavedAddressesMode.None;
                        return;
                    }

                    var popUp = true;
                    if (_orderCreator.Order?.Cart?.FirstOrDefault()?.Products?.Count > 0)
                    {
                        popUp = await _dialogAdapter.Show(AppResources.Products_ClearCart_PopupHeader, AppResources.Products_ClearCart_PopupContent, AppResources.GoBack, AppResources.Cancel);
                    }

                    if (popUp)
                    {
                        _navigationAdapter.GoBack();
                    }
                });
            }
        }

        /// <summary>
        /// Clears both the edit target and CustomProductVm.ExposedProduct. The product page then
        /// opens empty, and OnBackNavigatedTo treats what comes back as a new product.
        /// </summary>
        public RelayCommand AddProductCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    _productToEdit = null;
                    SimpleIoc.Default.GetInstance<CustomProductVm>().ExposedProduct = null;
                    _navigationAdapter.Navigate(PageName.CustomOrderProducts);
                });
            }
        }

        /// <summary>
        /// Passes the product to the product page and remembers it. On return, OnBackNavigatedTo
        /// finds it with IndexOf and swaps in the result at the same position.
        /// </summary>
        public RelayCommand<Product> EditProductCommand
        {
            get
            {
                return new RelayCommand<Product>((p) =>
                {
                    _productToEdit = p;
                    SimpleIoc.Default.GetInstance<CustomProductVm>().ExposedProduct = p;
                    _navigationAdapter.Navigate(PageName.CustomOrderProducts);
                });
            }
        }

        /// <summary>
        /// Once OnBackNavigatedTo has set Products to the cart's list, removing from Products also
        /// removes the product from the order. The summary visibility is re-raised because it
        /// depends on the product count.
        /// </summary>
        public RelayCommand<Product> DeleteProductCommand
        {
            get
            {
                return new RelayCommand<Product>((p) =>
                {
                    Products.Remove(p);
                    RaisePropertyChanged(() => Products);
                    RaisePropertyChanged(() => SummaryVisibility);
                });
            }
        }

        /// <summary>
        /// With saved locations, it opens the picker in pickup mode. Otherwise it sets the mode
        /// silently and goes straight to the new-address flow, which reads that mode. The mode then
        /// stays Pickup until OnBackNavigatedTo resets it.
        /// </summary>
        public RelayCommand SelectPickupAddressCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (_appVariables.User.SavedLocations?.Count > 0)
                    {
                        SelectSavedMode = SavedAddressesMode.Pickup;
                    }
                    else
                    {
                        _selectSavedMode = SavedAddressesMode.Pickup;
                        AddNewAddressCommand.Execute(null);
                    }
                });
            }
        }

        /// <summary>
        /// Same as the pickup selection, but for the delivery location.
        /// </summary>
        public RelayCommand SelectDeliveryAddressCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (_appVariables.User.SavedLocations?.Count > 0)
                    {
                        SelectSavedMode = SavedAddressesMode.Delivery;
                    }
                    else
                    {
                        _selectSavedMode = SavedAddressesMode.Delivery;
                        AddNewAddressCommand.Execute(null);
                    }
                });
            }
        }

        /// <summary>
        /// Sets up MapPinVm for the mode before opening the address page. Delivery starts from the
        /// current delivery location in full-address mode. Pickup starts from the current pickup in
        /// partner-or-full mode and is limited to the cached vendor's delivery areas. With mode
        /// None, nothing is set up but the page still opens.
        /// </summary>
        public RelayCommand AddNewAddressCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (SelectSavedMode == SavedAddressesMode.Delivery)
                    {
                        SimpleIoc.Default.GetInstance<MapPinVm>().ExposedAddress = DeliveryLocation;
                        SimpleIoc.Default.GetInstance<MapPinVm>().ExposedAddressType = SpecifyAddressVm.AddressType.Delivery;
                        SimpleIoc.Default.GetInstance<MapPinVm>().ExposedPageMode = MapPinVm.PageMode.SpecifyFullAddress;
                    }
                    else if (SelectSavedMode == SavedAddressesMode.Pickup)
                    {
                        SimpleIoc.Default.GetInstance<MapPinVm>().ExposedAddress = PickupLocation;
                        SimpleIoc.Default.GetInstance<MapPinVm>().ExposedAddressType = SpecifyAddressVm.AddressType.Pickup;
                        SimpleIoc.Default.GetInstance<MapPinVm>().ExposedPageMode = MapPinVm.PageMode.SelectPartnerOrSpecifyFullAddress;
                        SimpleIoc.Default.GetInstance<MapPinVm>().ExposedAvailableAreas = _specialVendorsCache.Get(CachedVendor.Miretra)?.DeliverAreas;
                    }

                    _navigationAdapter.Navigate(PageName.SpecifyAddress);
                });
            }
        }

        /// <summary>
        /// An unavailable address is rejected only for pickup, while any saved address may be used
        /// for delivery. The choice is deep-cloned, so changes to the order's location, such as the
        /// Address text built in GoToSummaryCommand, do not reach the saved entry. A valid choice
        /// is tracked and advances the step after 200 ms, and the picker is then closed.
        /// </summary>
        public RelayCommand<Location> SelectSavedAddressCommand
        {
            get
            {
                return new RelayCommand<Location>((a) =>
                {
                    if (!a.DetailedAddress.Available && SelectSavedMode == SavedAddressesMode.Pickup)
                    {
                        _bottomBarPopupAdapter.ShowError(AppResources.CustomOrder_WeCanNotPickupYourParcelFromThisArea);
                        return;
                    }

                    var address = a.DeepClone();
                    if (SelectSavedMode == SavedAddressesMode.Delivery)
                    {
                        DeliveryLocation = address;

                        if (_validator.IsValidAddress(DeliveryLocation))
                        {
                            _analytics.TrackCustomOrderDeliverySpecify(DeliveryLocation);
                            Task.Run(async () =>
                            {
                                await Task.Delay(200);
                                _dispatcherAdapter.RunOnUiThread(GoToNextStep);
                            });
                        }
                        RaisePropertyChanged(() => DeliveryLocation);
                        RaisePropertyChanged(() => DeliveryLocationValid);

                    }
                    else if (SelectSavedMode == SavedAddressesMode.Pickup)
                    {
                        PickupLocation = address;

                        if (PickUpLocationValid)
                        {
                            _analytics.TrackCustomOrderPickupSpecify(PickupLocation);
                            Task.Run(async () =>
                            {
                                await Task.Delay(200);
                                _dispatcherAdapter.RunOnUiThread(GoToNextStep);
                            });
                        }
                        RaisePropertyChanged(() => PickupLocation);
                        RaisePropertyChanged(() => PickUpLocationValid);
                    }

                    SelectSavedMode = SavedAddressesMode.None;
                    RaisePropertyChanged(() => CurrentStep);
                    RaisePropertyChanged(() => SummaryVisibility);
                });
            }
        }

        /// <summary>
        /// Fetches the vendor again, showing the loader while it waits. A failed request or empty
        /// content returns without any message. Otherwise the fetched vendor is cached and checked
        /// in order: inactive, then closed, then pickup area not served. Each of these shows an
        /// Arabic or English dialog, picked by the current language, and stops. Only a vendor that
        /// passes all checks becomes the order's vendor.
        /// </summary>
        public RelayCommand GoToSummaryCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    ShowLoader = true;
                    RaisePropertyChanged(() => ShowLoader);
                    var apiResponseVendor = await _apiManager.GetVendor(_specialVendorsCache.GetId(CachedVendor.Miretra), true);
                    ShowLoader = false;
                    RaisePropertyChanged(() => ShowLoader);
                    if (apiResponseVendor.Success && apiResponseVendor.Content != null)
                    {
                        _specialVendorsCache.Save(CachedVendor.Miretra, apiResponseVendor.Content);
                        if (apiResponseVendor.Content.Active)
                        {
                            if (apiResponseVendor.Content.IsClosed)
                            {
                                if (_languageAdapter.CurrentLanguage == Language.AR)
                                {
                                    await _dialogAdapter.Show(AppResources.CustomOrder_ClosedHeader, _appVariables.CustomOrderCloseMessageAR, AppResources.Ok);
                                }
                                else
                                {
                                    await _dialogAdapter.Show(AppResources.CustomOrder_ClosedHeader, _appVariables.CustomOrderCloseMessageEN, AppResources.Ok);
                                }
                                return;
                            }

                            // When the area list is null, the area check is skipped. For example,
                            // with areas {A, B} and a pickup in area C, FirstOrDefault returns
                            // null, so the dialog is shown.
                            if(apiResponseVendor.Content.DeliverAreas != null && apiResponseVendor.Content.DeliverAreas.FirstOrDefault(a => PickupLocation?.DetailedAddress?.AreaModel?.Id == a.Id) == null)
                            {
                                await _dialogAdapter.Show(AppResources.CustomOrder_NoCustomOrderHeader, AppResources.CustomOrder_PickupAreaNotSupportedContent, AppResources.Ok);
                                return;
                            }
                        }
                        else
                        {
                            if (_languageAdapter.CurrentLanguage == Language.AR)
                            {
                                await _dialogAdapter.Show(_appVariables.CustomOrderInactiveTitleAR, _appVariables.CustomOrderInactiveMessageAR, AppResources.Ok);
                            }
                            else
                            {
                                await _dialogAdapter.Show(_appVariables.CustomOrderInactiveTitleEN, _appVariables.CustomOrderInactiveMessageEN, AppResources.Ok);
                            }
                            return;
                        }

                        _orderCreator.Order.Vendor = apiResponseVendor.Content;
                    }
                    else
                    {
                        return;
                    }

                    // A cart total of 0 is handled as a pickup-only order. Address is built from
                    // the area Id and then the parts that are present. For example, area A1, block
                    // 4, street Main, number 12, no flat and floor 2 give "A1 Block:4 Main 12
                    // floor:2".
                    if (_orderCreator.Order.Cart?.FirstOrDefault()?.TotalPrice == 0)
                    {
                        // The vendor's names are replaced only when the pickup has a Name. A blank
                        // Name gives street plus number, otherwise the Name itself, and both
                        // language fields get the same text. A null Name leaves the fetched vendor
                        // names unchanged.
                        if (PickupLocation.Name != null)
                        {
                            _orderCreator.Order.Vendor.Name = string.IsNullOrWhiteSpace(PickupLocation.Name) ? PickupLocation.DetailedAddress.Street + " " + PickupLocation.DetailedAddress.StreetNumber : PickupLocation.Name;
                            _orderCreator.Order.Vendor.NameLangAr = string.IsNullOrWhiteSpace(PickupLocation.Name) ? PickupLocation.DetailedAddress.Street + " " + PickupLocation.DetailedAddress.StreetNumber : PickupLocation.Name;
                            PickupLocation.Address = PickupLocation?.DetailedAddress?.AreaModel?.Id;

                        }
                        else
                        {
                            PickupLocation.Address = PickupLocation?.DetailedAddress?.AreaModel?.Id;
                        }

                        if (!string.IsNullOrEmpty(PickupLocation?.DetailedAddress?.Block))
                        {
                            PickupLocation.Address += " Block:" + PickupLocation?.DetailedAddress?.Block;
                        }

                        if (!string.IsNullOrEmpty(PickupLocation?.DetailedAddress?.Street))
                        {
                            PickupLocation.Address += " " + PickupLocation?.DetailedAddress?.Street;
                        }

                        if (!string.IsNullOrEmpty(PickupLocation?.DetailedAddress?.StreetNumber))
                        {
                            PickupLocation.Address += " " + PickupLocation?.DetailedAddress?.StreetNumber;
                        }

                        if (!string.IsNullOrEmpty(PickupLocation?.DetailedAddress?.FlatNumber))
                        {
                            PickupLocation.Address += " " + PickupLocation?.DetailedAddress?.FlatNumber;
                        }

                        if (!string.IsNullOrEmpty(PickupLocation?.DetailedAddress?.Floor))
                        {
                            PickupLocation.Address += " floor:" + PickupLocation?.DetailedAddress?.Floor;
                        }
                    }
                    else
                    {
                        // For a priced order, the pickup's Name becomes its Address text. The
                        // vendor name is built from the same rule as in the zero-total case.
                        PickupLocation.Address = PickupLocation.Name;
                        _orderCreator.Order.Vendor.Name = string.IsNullOrWhiteSpace(PickupLocation.Name) ? PickupLocation.DetailedAddress.Street + " " + PickupLocation.DetailedAddress.StreetNumber : PickupLocation.Name;
                        _orderCreator.Order.Vendor.NameLangAr = string.IsNullOrWhiteSpace(PickupLocation.Name) ? PickupLocation.DetailedAddress.Street + " " + PickupLocation.DetailedAddress.StreetNumber : PickupLocation.Name;
                    }

                    // Fee is set to 0. The custom-order flag is OR-ed in, so any flags already on
                    // the order are kept.
                    _orderCreator.Order.To = DeliveryLocation;
                    _orderCreator.Order.From = PickupLocation;
                    _orderCreator.Order.Fee = 0;
                    _orderCreator.Order.Flags |= OrderFlags.CustomOrder;

                    // Step 4 marks that the summary or login page was opened. OnBackNavigatedTo
                    // turns it back to 3 on return.
                    CurrentStep = 4;

                    // A guest is sent to login without UserId or Phone being set here. A logged-in
                    // user has both copied onto the order before the summary opens.
                    if(!_appVariables.User.LoggedIn)
                    {
                        _navigationAdapter.Navigate(PageName.Login);
                    }
                    else
                    {
                        _orderCreator.Order.UserId = _appVariables.User.Id;
                        _orderCreator.Order.Phone = _appVariables.User.Phone;
                        _navigationAdapter.Navigate(PageName.Summary);
                    }
                });
            }
        }
    }
}
