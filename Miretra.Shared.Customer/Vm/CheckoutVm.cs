/*
 * Runs the checkout screen of a customer ordering flow on the shared order held by orderCreator.
 * OnNavigatedTo fills the screen from that order and the current user, picks a saved promo code
 * and a payment method, then starts ValidateOrderCommand. Validation asks the API to check and
 * price the order, and writes the fees, totals and payment methods back into bound properties.
 * Wallet, promo code and address actions change the order and run validation again, so the totals
 * shown follow the latest response. ProcessOrderCommand copies the validated figures into the
 * order and posts it, then either opens the payment web view or records the order on the user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Models.Helpers;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using Newtonsoft.Json;

namespace Miretra.Shared.Customer.Vm
{
    /// <summary>
    /// Each command property builds a new RelayCommand every time it is read. The commands keep no
    /// state of their own and work only through this class's fields and orderCreator.Order.
    /// </summary>
    public class CheckoutVm : ViewModelBase
    {
        private readonly ICustomerAppVariables appVariables;
        private readonly INavigationAdapter navigationAdapter;
        private readonly IUserPromoCodesHelper userPromoCodesHelper;
        private readonly ICustomerValidator validator;
        private readonly IApiManager apiManager;
        private readonly IDialogAdapter dialogAdapter;
        private readonly IUserAddressesHelper userAddressesHelper;
        private readonly IAnalytics analytics;
        private readonly IHttpHelper httpHelper;
        private readonly IOrderCreator orderCreator;
        private readonly IBottomBarPopupAdapter bottomBarPopupAdapter;
        private readonly ISolneTraNotificationsAdapter solneTraNotificationsAdapter;
        /// <summary>
        /// Backing field for PromoCode. OnNavigatedTo writes it directly so that the setter's reset
        /// of PromoCodeValidated does not run.
        /// </summary>
        private string promoCode;
        /// <summary>
        /// True only while the last ValidateOrder response had ValidationStatus set. It is one of
        /// the three conditions in OrderValid.
        /// </summary>
        private bool apiValidated;
        private bool savedAddressesVisibility;

        public CheckoutVm(ICustomerAppVariables appVariables,
            INavigationAdapter navigationAdapter,
            IUserPromoCodesHelper userPromoCodesHelper,
            ICustomerValidator validator,
            IApiManager apiManager,
            IDialogAdapter dialogAdapter,
            IUserAddressesHelper userAddressesHelper,
            IAnalytics analytics,
            IHttpHelper httpHelper,
            IOrderCreator orderCreator,
            IBottomBarPopupAdapter bottomBarPopupAdapter,
            ISolneTraNotificationsAdapter solneTraNotificationsAdapter)
        {
            this.appVariables = appVariables;
            this.navigationAdapter = navigationAdapter;
            this.userPromoCodesHelper = userPromoCodesHelper;
            this.validator = validator;
            this.apiManager = apiManager;
            this.dialogAdapter = dialogAdapter;
            this.userAddressesHelper = userAddressesHelper;
            this.analytics = analytics;
            this.httpHelper = httpHelper;
            this.orderCreator = orderCreator;
            this.bottomBarPopupAdapter = bottomBarPopupAdapter;
            this.solneTraNotificationsAdapter = solneTraNotificationsAdapter;
        }

        #region Properties

        /// <summary>
        /// The auto-properties below raise no change notification when set. Each method that
        /// assigns them calls RaisePropertyChanged afterwards, so any new assignment needs a
        /// matching raise or the view will not update.
        /// </summary>
        public bool PromoCodeSectionVisibility { get; set; }
        public string VendorName { get; set; }
        public Location PickupLocation { get; set; }
        public string VendorLocationId { get; set; }
        public string DeliveryLocation { get; set; }
        /// <summary>
        /// Set by validation to preparation time plus customer delivery time. OnNavigatedTo clears
        /// it to null until a response arrives.
        /// </summary>
        public int? EstimatedTime { get; set; }
        public AddressButton AddressButtonType { get; set; }
        public string Currency => AppResources.KD;
        public decimal Subtotal { get; set; }
        public decimal? TotalDeliveryFee { get; set; }
        public decimal? ServiceFee { get; set; }
        public decimal? DeliveryFee { get; set; }
        public decimal? DeliveryFeePrev { get; set; }
        /// <summary>
        /// Holds either 0 or AvailableWalletCredits, set by UseWalletCommand, or the value copied
        /// from the order in OnNavigatedTo.
        /// </summary>
        public decimal UsedWalletCredits { get; set; }
        public decimal AvailableWalletCredits { get; set; }
        public decimal Total { get; set; }
        public PaymentMethod SelectedPaymentMethod { get; set; }
        public List<PaymentMethod> AvailablePaymentMethods { get; set; }
        public bool ShowLoader { get; set; }                                                                                                                
        public bool PromoCodeValidated { get; set; }                                                                                                        
        public bool WrongPromoCodeVisibility { get; set; }
        /// <summary>
        /// Change is used when the order's delivery address passes the validator, and Specify when
        /// it does not.
        /// </summary>
        public enum AddressButton
        {
            Specify,
            Change
        }
        public ObservableCollection<Location> SavedAddresses { get; set; }
        public bool SavedAddressesVisibility
        {
            get => savedAddressesVisibility;
            set
            {
                savedAddressesVisibility = value;
                RaisePropertyChanged(() => SavedAddressesVisibility);
            }
        }
        /// <summary>
        /// The setter mirrors the text into the order and drops any earlier successful validation,
        /// because that validation was for a different code. OrderValid is raised again because it
        /// depends on both the code and its valid flag.
        /// </summary>
        public string PromoCode
        {
            get => promoCode;
            set
            {
                promoCode = value; 
                orderCreator.Order.PromoCode = value;
                RaisePropertyChanged(() => PromoCode);
                // The wrong-code message is hidden only for non-empty text. With null,
                // value?.Length > 0 is false, so clearing the code leaves the message as it was.
                if (WrongPromoCodeVisibility && value?.Length > 0)
                    WrongPromoCodeVisibility = false;
                RaisePropertyChanged(() => WrongPromoCodeVisibility);
                if (PromoCodeValidated)
                {
                    PromoCodeValidated = false;
                    orderCreator.Order.PromoCodeValid = false;
                    RaisePropertyChanged(() => PromoCodeValidated);
                }
                RaisePropertyChanged(() => OrderValid);
            }
        }

        /// <summary>
        /// All three conditions must hold. For example, with a valid address, apiValidated true and
        /// promo code "X" not yet accepted, the result is false until a validation response marks
        /// the code valid.
        /// </summary>
        public bool OrderValid => validator.IsValidAddress(orderCreator.Order.To) && (string.IsNullOrEmpty(orderCreator.Order.PromoCode) || orderCreator.Order.PromoCodeValid) && apiValidated;                                                                  
        public bool OrderSuccess { get; set; }                                                                                                          

        #endregion

        #region Commands

        /// <summary>
        /// Passing true uses the whole available wallet amount, and false uses none. Either way the
        /// amount is copied to the order and the order is validated again, so the server totals
        /// reflect the credits.
        /// </summary>
        public RelayCommand<bool> UseWalletCommand =>
            new RelayCommand<bool>(useWallet =>
            {
                if (useWallet)
                {
                    UsedWalletCredits = AvailableWalletCredits;
                    analytics.TrackCheckoutWalletUse(UsedWalletCredits);
                }
                else
                    UsedWalletCredits = 0;
                orderCreator.Order.UsedWalletCredits = UsedWalletCredits;
                RaisePropertyChanged(() => UsedWalletCredits);
                ValidateOrderCommand.Execute(null);
            });

        /// <summary>
        /// The checks run in this order: after a placed order it returns to the main page, with the
        /// saved-address list open it only closes that list, and otherwise it navigates back.
        /// </summary>
        public RelayCommand GoBackCommand =>
            new RelayCommand(() =>
            {
                if (OrderSuccess)
                {
                    GoToMainCommand.Execute(null);
                }
                else if(SavedAddressesVisibility)
                {
                    SavedAddressesVisibility = false;
                }
                else
                {
                    navigationAdapter.GoBack();
                }
            });

        /// <summary>
        /// Updates the selection and the order's payment type but does not validate again.
        /// </summary>
        public RelayCommand<PaymentMethod> ChangePaymentMethodCommand =>
            new RelayCommand<PaymentMethod>(m =>
            {
                SelectedPaymentMethod = m;
                orderCreator.Order.PaymentType = m;
                analytics.TrackCheckoutPaymentMethod(m.ToString());
                RaisePropertyChanged(() => SelectedPaymentMethod);
            });

        public RelayCommand ChangePromoCodeCommand =>
        new RelayCommand(() =>
        {
            navigationAdapter.Navigate(PageName.Shared_PromoCode);
        });

        /// <summary>
        /// Clears the order fields first. The PromoCode setter then writes null to the order again
        /// and resets the validated flag before the order is validated again without a code.
        /// </summary>
        public RelayCommand ClearPromoCodeCommand =>
            new RelayCommand(() =>
            {
                orderCreator.Order.PromoCode = null;
                orderCreator.Order.PromoCodeValid = false;
                PromoCode = null;
                ValidateOrderCommand.Execute(null);
            });

        /// <summary>
        /// The async lambda returns to its caller at the first await. Callers such as OnNavigatedTo
        /// therefore carry on before the response arrives, and the raises at the end of this
        /// command update the view later.
        /// </summary>
        public RelayCommand ValidateOrderCommand =>
            new RelayCommand(async () =>
            {
                ShowLoader = true;
                RaisePropertyChanged(() => ShowLoader);
                // A vendor order with no pickup set gets one built from the vendor's first
                // location, so the API has a From address. A custom order keeps its From as
                // entered.
                if (!orderCreator.Order.CustomOrder)
                {
                    if (orderCreator.Order.From == null)
                    {
                        orderCreator.Order.From = new Location();
                        orderCreator.Order.From.Address = orderCreator.Order.Vendor?.Locations
                            ?.FirstOrDefault()?.Address;
                        orderCreator.Order.From.Name = orderCreator.Order.Vendor?.Name;
                        orderCreator.Order.From.LocationPoint = orderCreator.Order.Vendor?.Locations?.FirstOrDefault()?.LocationPoint;
                    }
                }
                var response = await apiManager.ValidateOrder(orderCreator.Order, true);
                ShowLoader = false;
                RaisePropertyChanged(() => ShowLoader);
                if (response.Success)
                {
                    // Three promo outcomes are handled. If the server accepts the code, it is
                    // marked valid. If it rejects a code found in the user's list, that code is
                    // marked Unavailable, cleared and the order validated again. If it rejects an
                    // unknown code, the wrong-code message is shown.
                    if (!string.IsNullOrEmpty(orderCreator.Order.PromoCode) && response.Content.PromoCodeValid)
                    {
                        PromoCodeValidated = true;
                        orderCreator.Order.PromoCodeValid = true;
                        analytics.TrackCheckoutPromocode(orderCreator.Order.PromoCode);
                    }
                    else if (!string.IsNullOrEmpty(orderCreator.Order.PromoCode))
                    {
                        var availablePromoCodes = appVariables.User.AvailablePromoCodes;
                        if (availablePromoCodes != null && availablePromoCodes.Any(p =>
                            p.Code == orderCreator.Order.PromoCode))
                        {
                            // FirstOrDefault cannot return null here, because Any just found a
                            // matching code.
                            availablePromoCodes.FirstOrDefault(p =>
                                p.Code == orderCreator.Order.PromoCode).DisplayType = PromoCodeType.Unavailable;
                            appVariables.User.AvailablePromoCodes = availablePromoCodes;
                            // Assigns User to itself so the User setter runs again after its promo
                            // code list has changed.
                            appVariables.User = appVariables.User;
                            PromoCode = null;
                            orderCreator.Order.PromoCode = null;
                            RaisePropertyChanged(() => PromoCode);
                            // Starts a nested validation without the code. The current call goes
                            // on below with this response's figures, and the nested response
                            // overwrites them when it arrives.
                            ValidateOrderCommand.Execute(null);
                        }
                        else
                        {
                            WrongPromoCodeVisibility = true;
                            RaisePropertyChanged(() => WrongPromoCodeVisibility);
                        }
                    }

                    // An accepted order copies all figures from the response and sets
                    // apiValidated. The analytics call differs for vendor orders and custom
                    // orders.
                    if (response.Content.ValidationStatus)
                    {
                        VendorLocationId = response.Content.VendorLocationId ?? string.Empty;
                        PickupLocation = response.Content.From ?? null;                                                                                                              
                        TotalDeliveryFee = response.Content.TotalDeliveryFee;
                        ServiceFee = response.Content.ServiceFee;
                        DeliveryFee = response.Content.DeliveryFee;
                        DeliveryFeePrev = response.Content.DeliveryFeePrev;
                        Subtotal = response.Content.SubtotalValue;
                        Total = response.Content.TotalValue;
                        AvailablePaymentMethods = response.Content.AvailablePaymentMethods;
                        apiValidated = true;
                        if (!orderCreator.Order.CustomOrder)
                        {
                            analytics.TrackVendorCheckout(orderCreator.Order.GetHashCode(), Total);
                        }
                        else
                        {
                            analytics.TrackCheckoutValid(orderCreator.Order.GetHashCode(), Total, DeliveryFee.Value, ServiceFee.Value);
                        }
                    }
                    else
                    {
                        // A rejected order clears the fees, recomputes Total locally and turns off
                        // wallet use. Total is computed before UsedWalletCredits is zeroed, so it
                        // still subtracts them: Subtotal 8 with 3 credits in use gives Total 5.
                        // The server's message is then shown.
                        TotalDeliveryFee = null;
                        ServiceFee = null;
                        DeliveryFee = null;
                        DeliveryFeePrev = null;
                        Total = Subtotal + TotalDeliveryFee.GetValueOrDefault() - UsedWalletCredits;
                        apiValidated = false;
                        UsedWalletCredits = 0;
                        await dialogAdapter.Show(AppResources.Checkout_InvalidOrderTitle,
                            AppResources.Checkout_InvalidOrderContent + "\n" +
                            response.Content.ValidationMessage,
                            AppResources.Ok);
                    }

                    // With no method list and nothing left to pay, KNet is forced. For example,
                    // Total 5 with 5 credits used leaves 0. When the server sends a list, its
                    // first entry replaces the user's earlier choice.
                    if (SelectedPaymentMethod != PaymentMethod.KNet && (Total - UsedWalletCredits == 0) && AvailablePaymentMethods == null)
                    {
                        SelectedPaymentMethod = PaymentMethod.KNet;
                    }
                    else if (AvailablePaymentMethods != null)
                    {
                        SelectedPaymentMethod = AvailablePaymentMethods.FirstOrDefault();
                    }
                    var user = appVariables.User;
                    // Takes the smaller of the wallet balance and subtotal plus delivery fee. A
                    // balance of 10 with subtotal 6 and fee 1.5 gives 7.5. When TotalDeliveryFee
                    // is null, the lifted comparison is false, so the whole balance is offered.
                    AvailableWalletCredits = (user.WalletBalance > Subtotal + TotalDeliveryFee) ? (Subtotal + TotalDeliveryFee).Value : user.WalletBalance;
                    EstimatedTime = response.Content.EstimatedPreparationTime + response.Content.CustomerDeliveryTime;
                    RaisePropertyChanged(() => EstimatedTime);
                    RaisePropertyChanged(() => AvailableWalletCredits);
                    RaisePropertyChanged(() => TotalDeliveryFee);
                    RaisePropertyChanged(() => ServiceFee);
                    RaisePropertyChanged(() => DeliveryFee);
                    RaisePropertyChanged(() => DeliveryFeePrev);
                    RaisePropertyChanged(() => PromoCode);
                    RaisePropertyChanged(() => PromoCodeValidated);
                    RaisePropertyChanged(() => Subtotal);
                    RaisePropertyChanged(() => Total);
                    RaisePropertyChanged(() => OrderValid);
                    RaisePropertyChanged(() => SelectedPaymentMethod);
                    RaisePropertyChanged(() => AvailablePaymentMethods);
                }
                else
                {
                    // The request itself failed, so the user leaves checkout.
                    navigationAdapter.GoBack();
                }
            });

        /// <summary>
        /// The order may still carry figures from before validation, so the validated fee, total,
        /// vendor location and payment choice are copied into it before posting.
        /// </summary>
        public RelayCommand ProcessOrderCommand =>
            new RelayCommand(async () =>
            {
                // A missing delivery fee is sent as 0.
                orderCreator.Order.Fee = TotalDeliveryFee.GetValueOrDefault();
                orderCreator.Order.TotalValue = Total;
                orderCreator.Order.VendorLocationId = VendorLocationId ?? string.Empty;
                orderCreator.Order.AvailablePaymentMethods = AvailablePaymentMethods;
                orderCreator.Order.PaymentType = SelectedPaymentMethod;
                ShowLoader = true;
                RaisePropertyChanged(() => ShowLoader);
                // For vendor orders, pickup comes from the validation response when there is one,
                // and otherwise from the vendor's first location. Its name is set to the vendor's
                // name.
                if (!orderCreator.Order.CustomOrder)
                {
                    if (orderCreator.Order.From == null)
                    {
                        orderCreator.Order.From = new Location();
                        if (PickupLocation != null)
                        {
                            // Assigns the response's Location object itself, so PickupLocation and
                            // Order.From are then the same instance and both get the vendor name.
                            orderCreator.Order.From = PickupLocation;
                            orderCreator.Order.From.Name = orderCreator.Order.Vendor?.Name;
                        }
                        else
                        {
                            orderCreator.Order.From.Address = orderCreator.Order.Vendor?.Locations
                                ?.FirstOrDefault()?.Address;
                            orderCreator.Order.From.Name = orderCreator.Order.Vendor?.Name;
                            orderCreator.Order.From.LocationPoint = orderCreator.Order.Vendor?.Locations?.FirstOrDefault()?.LocationPoint;
                        }
                    }
                    else
                    {
                        orderCreator.Order.From = PickupLocation ?? orderCreator.Order.From;
                        orderCreator.Order.From.Name = orderCreator.Order.Vendor?.Name;
                    }

                    // An order placed from the cart abandonment flow ends that flow and drops the
                    // stored abandoned order.
                    if (SimpleIoc.Default.GetInstance<ProductsVm>().CartAbandonmentFlow)
                    {
                        SimpleIoc.Default.GetInstance<ProductsVm>().CartAbandonmentFlow = false;
                        appVariables.OrderAbandonment = null;
                    }
                }
                else if(string.IsNullOrEmpty(orderCreator.Order.From.Name))
                {
                    // For a custom order whose pickup has no name, the street and number are
                    // written into Vendor.Name. For example, "Main" and "5" give "Main 5", and two
                    // nulls give a single space.
                    orderCreator.Order.Vendor.Name =
                        orderCreator.Order.From?.DetailedAddress?.Street + " " +
                        orderCreator.Order.From?.DetailedAddress?.StreetNumber;
                }
                var response = await apiManager.PostNewOrder(orderCreator.Order, false);
                ShowLoader = false;
                RaisePropertyChanged(() => ShowLoader);
                if (response.Success)
                {
                    analytics.TrackOrderCreated();
                    if (!orderCreator.Order.CustomOrder)
                    {
                        // Notification tags are registered only for vendor orders, using the
                        // category and vendor name.
                        solneTraNotificationsAdapter.RegisterVendorOrderCreatedTags(orderCreator.Order.CategoryId, orderCreator.Order.Vendor.Name);
                    }
                    // When the server gives the delivery address an id, the id is stored on the
                    // order's address and the address is added to the user's saved addresses if it
                    // is not already there.
                    if (!string.IsNullOrEmpty(response.Content.To.Id))
                    {
                        orderCreator.Order.To.Id = response.Content.To.Id;  
                        userAddressesHelper.AddUserAddressIfNotFound(orderCreator.Order.To);
                    }
                    // For Tap payment methods, the created order goes to the payment web view. In
                    // this branch the order is not added to the user's list and the wallet is not
                    // charged.
                    if (SelectedPaymentMethod == PaymentMethod.TapCreditCard || SelectedPaymentMethod == PaymentMethod.TapKnet)
                    {
                        var paymentWebViewVm = SimpleIoc.Default.GetInstance<PaymentWebViewVm>();
                        paymentWebViewVm.ExposedOrder = response.Content;
                        paymentWebViewVm.ExposedPageMode = PaymentWebViewVm.PageMode.AfterOrderCreated;
                        navigationAdapter.Navigate(PageName.Shared_PaymentWebView);
                    }
                    else
                    {
                        // For other methods, the order is recorded locally, the promo code is
                        // marked used and the wallet is reduced by the credits used. The order is
                        // then handed to OrderStatusVm, and OrderSuccess makes GoBack lead to the
                        // main page.
                        if (appVariables.User.OrderList == null)
                        {
                            appVariables.User.OrderList = new List<Order>();
                        }
                        appVariables.User.OrderList.Add(response.Content);
                        userPromoCodesHelper.HandleUsedPromoCode(orderCreator.Order.PromoCode);
                        appVariables.User.WalletBalance -= orderCreator.Order.UsedWalletCredits;
                        appVariables.User = appVariables.User;
                        var orderVm = SimpleIoc.Default.GetInstance<OrderStatusVm>();
                        orderVm.ExposedOrder = response.Content;
                        OrderSuccess = true;
                        RaisePropertyChanged(() => OrderSuccess);
                    }
                }
                else if (response.Code == HttpStatusCode.BadRequest && response.RawContent != null && response.RawContent.Contains("NOT_ENOUGH_ITEMS_AT_STOCK"))
                {
                    // The error body's Response field holds comma-separated product ids. Spaces
                    // are removed before splitting, so "a1, b2" becomes "a1" and "b2".
                    try
                    {
                        var prodIds = JsonConvert.DeserializeObject<ResponseMessage>(response.RawContent).Response.Replace(" ", "").Split(',').ToList();
                        var message = "";
                        foreach (var prodId in prodIds)
                        {
                            // Each name is looked up in the first cart's products and put in front
                            // of the earlier ones, so the names show in reverse id order. An id
                            // with no matching product adds an empty line.
                            message = "\n" + orderCreator.Order.Cart?.FirstOrDefault()?.Products?.FirstOrDefault(x => x.Id == prodId)?.Name + message;
                        }
                        await dialogAdapter.Show(AppResources.Checkout_NotEnoughItemsTitle, AppResources.Checkout_NotEnoughItemsContent + "\n" +
                                                 message, AppResources.Ok);

                    }
                    catch
                    {
                        // If the body does not parse, the generic failure handling runs instead.
                        await httpHelper.HandleBasicFailures(response);
                    }
                    // The user leaves checkout after the stock dialog or the generic failure
                    // handling.
                    navigationAdapter.GoBack();
                }
                else
                {
                    await httpHelper.HandleBasicFailures(response);
                    navigationAdapter.GoBack();
                }
            });

        /// <summary>
        /// If the order status page is already in the back stack, the stack is cut down to one
        /// entry first, so only one order status page stays in the stack.
        /// </summary>
        public RelayCommand GoToOrderStatusCommand =>
            new RelayCommand(() =>
            {
                if (navigationAdapter.Backstack.Contains(PageName.Customer_OrderStatus))
                {
                    while (navigationAdapter.Backstack.Count != 1)
                    {
                        navigationAdapter.PopTopFromBackstack();
                    }
                }
                navigationAdapter.Navigate(PageName.Customer_OrderStatus);
            });

        /// <summary>
        /// Clears the order held by OrderStatusVm, pops the back stack down to one entry, then goes
        /// back to that entry.
        /// </summary>
        public RelayCommand GoToMainCommand =>
            new RelayCommand(() =>
            {
                SimpleIoc.Default.GetInstance<OrderStatusVm>().ExposedOrder = null;
                while (navigationAdapter.Backstack.Count != 1)
                {
                    navigationAdapter.PopTopFromBackstack();
                }
                navigationAdapter.GoBack();
            });

        /// <summary>
        /// Passes the current delivery address, the full-address mode and the vendor's delivery
        /// areas to MapPinVm before opening it. OnNavigatedTo later reads any address placed in
        /// SpecifyAddressVm.ExposedAddress.
        /// </summary>
        public RelayCommand AddNewAddressCommand =>
            new RelayCommand(() =>
            {
                SavedAddressesVisibility = false;
                analytics.TrackCheckoutAddNewAddress();
                SimpleIoc.Default.GetInstance<MapPinVm>().ExposedAddress = orderCreator.Order.To;
                SimpleIoc.Default.GetInstance<MapPinVm>().ExposedPageMode = MapPinVm.PageMode.SpecifyFullAddress;
                SimpleIoc.Default.GetInstance<MapPinVm>().ExposedAvailableAreas = orderCreator.Order.Vendor.DeliverAreas;
                navigationAdapter.Navigate(PageName.Shared_MapPin);
            });

        /// <summary>
        /// Shows the saved-address list when the user has at least one saved location, and
        /// otherwise goes straight to adding a new address.
        /// </summary>
        public RelayCommand ChangeAddressCommand =>
            new RelayCommand(() =>
            {
                if (appVariables.User.SavedLocations?.Count > 0)
                    SavedAddressesVisibility = true;
                else
                    AddNewAddressCommand.Execute(null);
            });

        /// <summary>
        /// The Available flag is set in OnNavigatedTo. An unavailable address is refused with an
        /// error popup. An accepted one is deep-cloned, so edits to the order leave the saved entry
        /// unchanged, and OnNavigatedTo then refreshes and validates the screen.
        /// </summary>
        public RelayCommand<Location> SelectSavedAddressCommand =>
            new RelayCommand<Location>(a =>
            {
                if (!a.DetailedAddress.Available)
                {
                    bottomBarPopupAdapter.ShowError(AppResources.MapPin_SelectedVendorDoesNotDeliverToThisArea);
                    return;
                }
                orderCreator.AddDeliveryAddress(a.DeepClone());
                analytics.TrackCheckoutChangeLocation();
                SavedAddressesVisibility = false;
                OnNavigatedTo();
            });

        #endregion

        #region Navigation

        /// <summary>
        /// Runs each time checkout appears and again after a saved address is picked. A pending
        /// address from SpecifyAddressVm is applied first, so every value derived below uses the
        /// current delivery address.
        /// </summary>
        public void OnNavigatedTo()
        {
            var newAddress = SimpleIoc.Default.GetInstance<SpecifyAddressVm>().ExposedAddress;
            if (newAddress != null)
            {
                orderCreator.AddDeliveryAddress(newAddress);
            }


            var vendor = orderCreator.Order.Vendor;
            var cart = orderCreator.Order.Cart;
            // Missing recipient info and contact are filled from the user's name and phone.
            if (string.IsNullOrEmpty(orderCreator.Order.To.Info))
            {
                orderCreator.Order.To.Info = appVariables.User?.Name;
            }
            if (string.IsNullOrEmpty(orderCreator.Order.To.Contact))
            {
                orderCreator.Order.To.Contact = appVariables.User?.Phone;
            }
            // A vendor order shows the vendor's current-language name. A custom order shows
            // From.Name, or "Area, Street Number" when that name is empty.
            VendorName = !orderCreator.Order.CustomOrder ? vendor.CurrentLangName :
                string.IsNullOrEmpty(orderCreator.Order?.From?.Name) ? orderCreator.Order?.From?.DetailedAddress?.AreaModel?.Name + ", " + orderCreator.Order.From?.DetailedAddress?.Street + " " + orderCreator.Order.From?.DetailedAddress?.StreetNumber : orderCreator.Order?.From?.Name;
            // Uses the address name, then "Street Number" when a street exists, then the area
            // name.
            DeliveryLocation = !string.IsNullOrEmpty(orderCreator.Order.To.Name) ? orderCreator.Order.To.Name : !string.IsNullOrEmpty(orderCreator.Order.To.DetailedAddress?.Street) ? orderCreator.Order.To.DetailedAddress?.Street + " " + orderCreator.Order.To.DetailedAddress?.StreetNumber : orderCreator.Order.To.DetailedAddress?.AreaModel?.Name;
            EstimatedTime = null;
            AddressButtonType = validator.IsValidAddress(orderCreator.Order.To) ? AddressButton.Change : AddressButton.Specify;
            // The subtotal comes from the first cart, or 0 when there is none. Total is a local
            // estimate until validation replaces it.
            Subtotal = cart?.FirstOrDefault()?.TotalPrice ?? 0;
            Total = Subtotal + TotalDeliveryFee.GetValueOrDefault() - UsedWalletCredits;
            // A cart with a free product hides the promo section. Otherwise the user's Saved code,
            // or null if there is none, replaces the order's code, and promoCode is written
            // directly so its validated state is kept.
            if (orderCreator.Order.Cart.FirstOrDefault().Products.Any(x => x.Flags == Miretra.Models.Api.ProductFlags.FreeProduct))
            {
                PromoCodeSectionVisibility = false;
            }
            else
            {
                PromoCodeSectionVisibility = true;
                orderCreator.Order.PromoCode = appVariables.User?.AvailablePromoCodes
                    ?.FirstOrDefault(c => c.DisplayType == PromoCodeType.Saved)?.Code;
                promoCode = orderCreator.Order.PromoCode;
                PromoCodeValidated = orderCreator.Order.PromoCodeValid;
            }
            UsedWalletCredits = orderCreator.Order.UsedWalletCredits;
            // Cash is replaced by KNet, and a zero total also forces KNet before the choice is
            // shown.
            orderCreator.Order.PaymentType =
                orderCreator.Order.PaymentType == PaymentMethod.Cash ? PaymentMethod.KNet : orderCreator.Order.PaymentType;
            if (orderCreator.Order.PaymentType != PaymentMethod.KNet && Total == 0)
            {
                orderCreator.Order.PaymentType = PaymentMethod.KNet;
            }
            SelectedPaymentMethod = orderCreator.Order.PaymentType;
            // Validation starts here, so the raises below show values from before the response.
            ValidateOrderCommand.Execute(null);
            OrderSuccess = false;
            RaisePropertyChanged(() => VendorName);
            RaisePropertyChanged(() => DeliveryLocation);
            RaisePropertyChanged(() => EstimatedTime);
            RaisePropertyChanged(() => AddressButtonType);
            RaisePropertyChanged(() => Subtotal);
            RaisePropertyChanged(() => UsedWalletCredits);
            RaisePropertyChanged(() => Total);
            RaisePropertyChanged(() => AvailableWalletCredits);
            RaisePropertyChanged(() => SelectedPaymentMethod);
            RaisePropertyChanged(() => OrderValid);
            RaisePropertyChanged(() => PromoCode);
            RaisePropertyChanged(() => PromoCodeValidated);
            RaisePropertyChanged(() => OrderSuccess);
            RaisePropertyChanged(() => PromoCodeSectionVisibility);
            // For custom orders, every saved address that has details is available. For vendor
            // orders, an address is available when the vendor lists no delivery areas or one
            // area's id matches the address area. Addresses without details get a placeholder
            // marked unavailable. These flags are set on the user's saved location objects
            // themselves.
            if (appVariables.User.SavedLocations != null)
            {
                var savedLocations = appVariables.User.SavedLocations;
                if (orderCreator.Order.CustomOrder)
                {
                    foreach (var location in savedLocations)
                    {
                        if (location.DetailedAddress != null)
                            location.DetailedAddress.Available = true;
                        else
                            location.DetailedAddress = new AddressDetails{Available = false};
                    }
                }
                else
                {
                    foreach (var location in savedLocations)
                    {
                        if (location.DetailedAddress != null)
                        {
                            location.DetailedAddress.Available =
                                orderCreator.Order.Vendor?.DeliverAreas == null ||
                                orderCreator.Order.Vendor.DeliverAreas.Any(deliveryArea =>
                                    deliveryArea?.Id == location.DetailedAddress.AreaModel?.Id);
                        }
                        else
                        {
                            location.DetailedAddress = new AddressDetails{Available = false};
                        }
                    }
                }
                SavedAddresses = new ObservableCollection<Location>(savedLocations);
            }
            else
            {
                SavedAddresses = new ObservableCollection<Location>();
            }
            RaisePropertyChanged(() => SavedAddresses);
        }

        /// <summary>
        /// Leaving checkout backwards removes the promo code and wallet use from the shared order.
        /// </summary>
        public void OnNavigatedFromBack()
        {
            if (orderCreator.Order != null)
            {
                orderCreator.Order.PromoCode = null;
                orderCreator.Order.PromoCodeValid = false;
                orderCreator.Order.UsedWalletCredits = 0;
            }
            WrongPromoCodeVisibility = false;
        }

        /// <summary>
        /// Moving forward keeps a promo code that was validated and drops one that was not.
        /// </summary>
        public void OnNavigatedFrom()
        {
            if (orderCreator.Order != null && !orderCreator.Order.PromoCodeValid)
            {
                orderCreator.Order.PromoCode = null;
                orderCreator.Order.PromoCodeValid = false;
            }
            WrongPromoCodeVisibility = false;
            OrderSuccess = false;
        }

        #endregion
    }
}
