/*
 * Backs the customer's order details screen: OnNavigatedTo takes the order handed over through
 * ExposedOrder, loads full details from the API when that order lacks required fields, then fills
 * the display properties and raises change notifications for them. The commands reuse that loaded
 * order to open customer care, start an online payment, switch the payment type, or rebuild the
 * order in the order creator for a reorder. The reorder path first refreshes a cached special
 * vendor and stops when it is inactive, or closed for a custom order. Pay, change and paid
 * visibility come from the order's amount to pay, its payment type and its history status, so
 * everything here expects OnNavigatedTo to have set the order first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Order = Miretra.Models.Customer.Order;
using Product = Miretra.Models.Customer.Product;

namespace Miretra.Shared.Customer.Vm
{
    public class OrderDetailsVm : ViewModelBase
    {
        #region Dependency Injection

        private readonly IApiManager _apiManager;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IOrderStatusHelper _orderStatusHelper;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IOrderCreator _orderCreator;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly ILanguageAdapter _languageAdapter;
        private readonly ISpecialVendorsCache _specialVendorsCache;

        public OrderDetailsVm(IApiManager apiManager,
            ICustomerAppVariables appVariables,
            IOrderStatusHelper orderStatusHelper,
            INavigationAdapter navigationAdapter,
            IOrderCreator orderCreator,
            IDialogAdapter dialogAdapter,
            ILanguageAdapter languageAdapter,
            ISpecialVendorsCache specialVendorsCache)
        {
            _apiManager = apiManager;
            _appVariables = appVariables;
            _orderStatusHelper = orderStatusHelper;
            _navigationAdapter = navigationAdapter;
            _orderCreator = orderCreator;
            _dialogAdapter = dialogAdapter;
            _languageAdapter = languageAdapter;
            _specialVendorsCache = specialVendorsCache;
        }

        #endregion  

        #region Public properties

        /// <summary>
        /// Reading the getter clears the backing field, so each handed-over order is consumed once
        /// and a second read returns null. OnNavigatedTo tests the field rather than the property,
        /// so a revisit with no new handoff keeps showing the previous order.
        /// </summary>
        public Order ExposedOrder
        {
            get
            { 
                var order = _exposedOrder;
                _exposedOrder = null;
                return order;
            }
            set => _exposedOrder = value;
        }

        #endregion

        #region Public methods

        public async Task OnNavigatedTo()
        {
            // triple back button fix
            if (_navigationAdapter.Backstack.Contains(PageName.ReviewView))
            {
                // ReviewView being on the back stack means the count is at least one here, so this
                // loop stops with only the bottom entry left and going back skips the intermediate
                // pages.
                while (_navigationAdapter.Backstack.Count != 1)
                {
                    _navigationAdapter.PopTopFromBackstack();
                }
            }

            if (_exposedOrder != null)
                _order = ExposedOrder;

            // Any missing required field triggers a full fetch; on failure the page goes back and
            // returns before any display property is set.
            if (!CheckOrderHasFullData(_order))
            {
                ShowLoader = true;
                ApiResponse<Order> response = await _apiManager.GetOrderDetails(_appVariables.User.Id, _order.Id, true);
                ShowLoader = false;
                if (!response.Success)
                {
                    _navigationAdapter.GoBack();
                    return;
                }

                _order = response.Content;
            }

            OrderNumber = _order?.OrderNumber;
            VendorName = _order?.From?.Name;
            // Dates use the invariant culture, so the month abbreviation stays in English whatever
            // the app language; only the word between date and time is localized.
            CreateDate = $"{_order?.CreatedAt.ToString("dd MMM yyyy", CultureInfo.InvariantCulture)} {AppResources.At} {_order?.CreatedAt.ToString("HH:mm", CultureInfo.InvariantCulture)}";
            // Falls back to a composed address when the place name is empty, e.g. area "North",
            // street "Gulf Rd", number "12" gives "North, Gulf Rd 12".
            DeliveryAddress = !string.IsNullOrEmpty(_order?.To?.Name) ? _order?.To?.Name : _order?.To?.DetailedAddress?.AreaModel?.Name + ", " + _order?.To?.DetailedAddress?.Street + " " + _order?.To?.DetailedAddress?.StreetNumber;
            // Non-custom orders always show the pickup location's name; custom orders show it only
            // when it is non-empty, otherwise the composed address.
            FromAddress = !_order.CustomOrder ? _order?.From?.Name : string.IsNullOrEmpty(_order?.From?.Name) ? _order?.From?.DetailedAddress?.AreaModel?.Name + ", " + _order?.From?.DetailedAddress?.Street + " " + _order?.From?.DetailedAddress?.StreetNumber : _order?.From?.Name;
            DeliveryAddressBuildingType = _order?.To?.DetailedAddress?.BuildingTypeEnum ?? default;
            HistoryStatus = _orderStatusHelper.GetHistoryStatus(_order);
            Total = $"{_order?.TotalValue} {AppResources.KD}";
            // Subtotal and Products both come from the first cart entry only; with no cart the
            // product list is empty and the subtotal shows just the currency suffix.
            Subtotal = $"{_order?.Cart?.FirstOrDefault()?.TotalPrice} {AppResources.KD}";
            DeliveryFee = $"{_order?.DeliveryFee} {AppResources.KD}";
            ServiceFee = $"{_order?.ServiceFee} {AppResources.KD}";
            Products = new ObservableCollection<Product>(_order?.Cart?.FirstOrDefault()?.Products ?? new List<Product>());
            PaymentType = _order.PaymentType;
            GetPaymentMethods(_order.AvailablePaymentMethods);

            // These are plain auto-properties with no notification of their own, so only these
            // explicit raises refresh the bindings; a newly added display property must be raised
            // here too.
            RaisePropertyChanged(() => OrderNumber);
            RaisePropertyChanged(() => VendorName);
            RaisePropertyChanged(() => CreateDate);
            RaisePropertyChanged(() => DeliveryAddress);
            RaisePropertyChanged(() => FromAddress);
            RaisePropertyChanged(() => DeliveryAddressBuildingType);
            RaisePropertyChanged(() => HistoryStatus);
            RaisePropertyChanged(() => Products);
            RaisePropertyChanged(() => Total);
            RaisePropertyChanged(() => Subtotal);
            RaisePropertyChanged(() => DeliveryFee);
            RaisePropertyChanged(() => ServiceFee);
            RaisePropertyChanged(() => PaymentMethods);
            
            // The visibility properties read _order and HistoryStatus, so they are raised only
            // after both have been assigned above.
            RaisePropertyChanged(() => ShowButtonPay);
            RaisePropertyChanged(() => ShowButtonChange);
            RaisePropertyChanged(() => ShowOrderPaid);
            RaisePropertyChanged(() => PaymentType);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each expression-bodied command property builds a new RelayCommand every time it is read.
        /// </summary>
        public RelayCommand CustomerCareCommand => new RelayCommand(() =>
        {
            // Same handoff pattern as ExposedOrder here: the target view model is given the order
            // before navigation.
            SimpleIoc.Default.GetInstance<CustomerCareVm>().ExposedOrder = _order;
            _navigationAdapter.Navigate(PageName.SupportEmailView);
        });

        public RelayCommand GoBackCommand => new RelayCommand(() =>
        {
            _navigationAdapter.GoBack();
        });

        /// <summary>
        /// A failed payment request just hides the loader and stays on the page; on success the
        /// returned payment URL is stored on the order before it is handed to the payment web view
        /// in PaymentOnRequest mode.
        /// </summary>
        public RelayCommand PayForOrderCommand => new RelayCommand(async () =>
        {
            ShowLoader = true;
            ApiResponse<string> response = await _apiManager.CreateNewOnlinePayment(_order, _appVariables.User.Id, true);
            ShowLoader = false;
            
            if(response.Success == false)
                return;

            _order.PaymentUrl = response.Content;
            SimpleIoc.Default.GetInstance<PaymentWebViewVm>().ExposedOrder = _order;
            SimpleIoc.Default.GetInstance<PaymentWebViewVm>().ExposedPageMode = PaymentWebViewVm.PageMode.PaymentOnRequest;
            _navigationAdapter.Navigate(PageName.PaymentWebView);
        });

        public RelayCommand<PaymentMethod> ChangePaymentMethodCommand => new RelayCommand<PaymentMethod>(async (PaymentMethod method) =>
        {
            // Picking the current method is a no-op and makes no request.
            if (_order.PaymentType == method)
                return;

            ShowLoader = true;
            
            ApiResponse<string> response = await _apiManager.ChangePaymentType(_order.Id, _appVariables.User.Id, method, true);
           
            // On failure the order and the displayed type are left unchanged and no message is
            // shown.
            if (response.Success)
            {
                _order.PaymentType = method;
                PaymentType = method;
                RaisePropertyChanged(() => PaymentType);
                // Both buttons depend on the payment type, so they are re-evaluated after it
                // changes.
                RaisePropertyChanged(() => ShowButtonChange);
                RaisePropertyChanged(() => ShowButtonPay);
            }
            
            ShowLoader = false;
        });

        public RelayCommand ReorderCommand => new RelayCommand(async () =>
        {
            ShowLoader = true;

            // Fetches the special vendor by its cached id and, on success, overwrites the cached
            // copy with the fresh one.
            var vendorResponse = await _apiManager.GetVendor(_specialVendorsCache.GetId(CachedVendor.Miretra), true);

            ShowLoader = false;

            // An inactive vendor blocks every reorder, while a closed vendor blocks only custom
            // orders; a failed request or empty content ends the command silently. Dialog texts
            // are chosen by current language, Arabic or otherwise English.
            if (vendorResponse.Success && vendorResponse.Content != null)
            {
                _specialVendorsCache.Save(CachedVendor.Miretra, vendorResponse.Content);

                if (vendorResponse.Content.Active)
                {
                    if (_order.CustomOrder && vendorResponse.Content.IsClosed)
                    {
                        if (_languageAdapter.CurrentLanguage == Language.Arabic)
                        {
                            await _dialogAdapter.Show(AppResources.CustomOrder_ClosedHeader, _appVariables.CustomOrderCloseMessageAR, AppResources.Ok);
                        }
                        else
                        {
                            await _dialogAdapter.Show(AppResources.CustomOrder_ClosedHeader, _appVariables.CustomOrderCloseMessageEN, AppResources.Ok);
                        }

                        return;
                    }
                }
                else
                {
                    if (_languageAdapter.CurrentLanguage == Language.Arabic)
                    {
                        await _dialogAdapter.Show(_appVariables.CustomOrderInactiveTitleAR, _appVariables.CustomOrderInactiveMessageAR, AppResources.Ok);
                    }
                    else
                    {
                        await _dialogAdapter.Show(_appVariables.CustomOrderInactiveTitleEN, _appVariables.CustomOrderInactiveMessageEN, AppResources.Ok);
                    }

                    return;
                }
            }
            else
            {
                return;
            }

            // Create starts a new order in the creator before addresses and vendor are added; the
            // vendor is rebuilt from this order's own fields, and its Arabic name reuses From.Name
            // since no separate name is available here.
            _orderCreator.Create();
            _orderCreator.AddPickupAddress(_order.From);
            _orderCreator.AddDeliveryAddress(_order.To);
            _orderCreator.AddVendor(new Models.Customer.Vendor
            {
                Name = _order.From.Name,
                NameLangAr = _order.From.Name,
                Id = _order.VendorId,
                Locations = new List<Models.Customer.Location> { _order.From },
                ImageUrl = _order.VendorImageUrl,
                Category = _order.VendorCategoryId,
                PickupInformation = _order.VendorPickupInformation
            });
            _orderCreator.Order.Cart = _order.Cart;
            _orderCreator.Order.DeliveryFee = _order.DeliveryFee;
            _orderCreator.Order.Flags = _order.Flags;
            _orderCreator.Order.Description = _order.Description;

            // Returning from ReviewView back to this page is what triggers the back-stack trimming
            // in OnNavigatedTo.
            _navigationAdapter.Navigate(PageName.ReviewView);
        });

        #endregion

        #region Private fields

        /// <summary>
        /// The order currently shown; set by OnNavigatedTo and read by every command and visibility
        /// property.
        /// </summary>
        private Order _order;
        private bool _showLoader;
        /// <summary>
        /// Pending handoff, written by the ExposedOrder setter and cleared by its getter.
        /// </summary>
        private Order _exposedOrder = null;

        #endregion

        #region Public fields

        public string OrderNumber { get; set; }
        public string VendorName { get; set; }
        public string CreateDate { get; set; }
        public string DeliveryAddress { get; set; }
        public string FromAddress { get; set; }
        public BuildingType DeliveryAddressBuildingType { get; set; }
        public OrderHistoryStatus HistoryStatus { get; set; }
        public ObservableCollection<Product> Products { get; set; }
        public Dictionary<PaymentMethod, string> PaymentMethods { get; set; }
        public string Subtotal { get; set; }
        public string DeliveryFee { get; set; }
        public string ServiceFee { get; set; }
        public string Total { get; set; }
        public PaymentMethod PaymentType { get; set; }

        /// <summary>
        /// Raises on every set so the loading indicator follows each awaited API call.
        /// </summary>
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
        /// True only when something is left to pay, the type is Knet or the online service, and the
        /// status is OnDelivery or Undelivered; e.g. a COD order with a nonzero amount still
        /// returns false.
        /// </summary>
        public bool ShowButtonPay
        {
            get
            {
                if(_order == null || _order.ToPay == 0)
                    return false;

                if (_order.PaymentType == PaymentMethod.Knet ||
                    _order.PaymentType == PaymentMethod.OnlinePaymentService)
                {
                    if (HistoryStatus == OrderHistoryStatus.OnDelivery || HistoryStatus == OrderHistoryStatus.Undelivered)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Same rule as ShowButtonPay with COD also allowed, so whenever the pay button shows this
        /// one shows too.
        /// </summary>
        public bool ShowButtonChange
        {
            get
            {
                if (_order == null || _order.ToPay == 0)
                    return false;

                if (_order.PaymentType == PaymentMethod.COD ||
                    _order.PaymentType == PaymentMethod.Knet ||
                    _order.PaymentType == PaymentMethod.OnlinePaymentService)
                {
                    if (HistoryStatus == OrderHistoryStatus.OnDelivery || HistoryStatus == OrderHistoryStatus.Undelivered)
                        return true;
                }

                return false;
            }
        }

        public bool ShowOrderPaid
        {
            get
            {
                // Because ShowButtonChange covers every case ShowButtonPay does, this equals the
                // negation of ShowButtonChange, including orders with nothing to pay.
                if (ShowButtonChange == false && ShowButtonPay == false)
                    return true;

                return false;
            }
        }

        public string SupportPhone => _appVariables.MiretraSupportPhone;

        #endregion

        #region Private methods

        /// <summary>
        /// Returns true only when every listed field is set: non-null references, a non-default
        /// creation time, no Unknown status, previous status or payment type, and products on the
        /// first cart entry.
        /// </summary>
        private bool CheckOrderHasFullData(Order order)
        {
            if (order.OrderNumber != null &&
                order.VendorImageUrl != null &&
                order.From != null &&
                order.CreatedAt != default &&
                order.To != null &&
                order.StatusEnum != OrderStatus.Unknown &&
                order.PrevStatusEnum != OrderStatus.Unknown &&
                order.Cart?.FirstOrDefault()?.Products != null &&
                order.VendorId != null &&
                order.VendorCategoryId != null &&
                order.PaymentType != PaymentMethod.Unknown)
                return true;

            return false;
        }

        private void GetPaymentMethods(List<PaymentMethod> availablePaymentMethods)
        {
            // Rebuilt on every navigation so choices from a previously shown order never carry
            // over.
            PaymentMethods = new Dictionary<PaymentMethod, string>();

            // A null list offers all three methods; an empty list offers none.
            if (availablePaymentMethods == null)
            {
                PaymentMethods.Add(PaymentMethod.OnlinePaymentService, AppResources.PaymentType_Card);
                PaymentMethods.Add(PaymentMethod.Knet, AppResources.PaymentType_Knet);
                PaymentMethods.Add(PaymentMethod.COD, AppResources.PaymentType_OnDelivery);
            }
            else
            {
                // Values other than these three are ignored; a duplicate among them makes
                // Dictionary.Add throw ArgumentException.
                foreach (var avPM in availablePaymentMethods)
                {
                    if (avPM == PaymentMethod.OnlinePaymentService)
                        PaymentMethods.Add(PaymentMethod.OnlinePaymentService, AppResources.PaymentType_Card);

                    if (avPM == PaymentMethod.Knet)
                        PaymentMethods.Add(PaymentMethod.Knet, AppResources.PaymentType_Knet);

                    if (avPM == PaymentMethod.COD)
                        PaymentMethods.Add(PaymentMethod.COD, AppResources.PaymentType_OnDelivery);
                }
            }
        }

        #endregion

    }
}
