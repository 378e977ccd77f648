/*
 * View model for a payment page that shows the order's payment URL and reacts to the page
 * reporting payment success or failure. Another view model hands over the order and the page mode
 * by setting ExposedOrder and ExposedPageMode before navigating here. Both getters consume the
 * stored value, so each handoff can be read once. On success it updates the user's order list,
 * promo codes and wallet balance. Then the success, failure and close commands pick the next page
 * from the page mode.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Miretra.IAdapters;
using Miretra.LocalizedResources;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Microsoft.AspNetCore.SignalR.Client;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

namespace Miretra.Shared.Customer.Vm
{
    public class PaymentWebViewVm : ViewModelBase
    {
        private readonly IDialogAdapter _dialogAdapter;
        private readonly ICustomerAppVariables _appVariables;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IOrderCreator _orderCreator;
        private readonly IUserPromoCodesHelper _userPromoCodesHelper;

        public PaymentWebViewVm(IDialogAdapter dialogAdapter, ICustomerAppVariables appVariables, INavigationAdapter navigationAdapter, IApiManager apiManager, IOrderCreator orderCreator, IUserPromoCodesHelper userPromoCodesHelper)
        {
            _dialogAdapter = dialogAdapter;
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _orderCreator = orderCreator;
            _userPromoCodesHelper = userPromoCodesHelper;
        }


        private string _paymentUrl;
        private bool _showLoader;
        private bool _closeButtonVisible;
        private Order _order;
        private Order _exposedOrder;
        private PageMode _exposedPageMode;

        public List<PaymentGateway> PaymentGatewaysUrls { get; set; }

        /// <summary>
        /// Reading returns the stored order and clears it, so a second read returns null until
        /// another view model sets it again.
        /// </summary>
        public Order ExposedOrder 
        {
            get
            {
                var exposedOrder = _exposedOrder;
                _exposedOrder = null;
                return exposedOrder;
            }
            set
            {
                _exposedOrder = value;
            }
        }
        
        
        /// <summary>
        /// Reading resets the stored mode to AfterOrderCreated. Each command below reads it once,
        /// after which the default applies again.
        /// </summary>
        public PageMode ExposedPageMode
        {
            get
            {
                var pageMode = _exposedPageMode;
                _exposedPageMode = PageMode.AfterOrderCreated;
                return pageMode;
            }
            
            set
            {
                _exposedPageMode = value;
            }
        }
        
        /// <summary>
        /// ExposedOrder must be set before this runs: it is consumed here and its PaymentUrl read
        /// directly, so a null order throws. OrderSuccess is raised by hand because its
        /// auto-property does not notify.
        /// </summary>
        public void OnNavigatedTo()
        {
            OrderSuccess = false;
            RaisePropertyChanged(() => OrderSuccess);
            PaymentGatewaysUrls = _appVariables.PaymentGateways;
            _order = ExposedOrder;
            PaymentUrl = _order.PaymentUrl;
            CloseButtonVisible = true;
        }

        public void OnNavigatedFrom()
        {
            PaymentUrl = null;
            OrderSuccess = false;
        }
        
        /// <summary>
        /// Plain auto-property with no change notification, so callers that need the view to update
        /// raise OrderSuccess themselves.
        /// </summary>
        public bool OrderSuccess { get; set; }

         public bool CloseButtonVisible
        {
            get => _closeButtonVisible;
            set
            {
                _closeButtonVisible = value;
                RaisePropertyChanged(() => CloseButtonVisible);
            }
        }

        public string PaymentUrl
        {
            get => _paymentUrl;
            set
            {
                _paymentUrl = value;
                RaisePropertyChanged(() => PaymentUrl);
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
        /// Commands are expression-bodied, so each read of the property builds a new RelayCommand.
        /// Hiding the close button makes ClosePaymentCommand ignore presses while this runs.
        /// </summary>
        public RelayCommand PaymentSuccessCommand => new RelayCommand(async () =>
        {
            CloseButtonVisible = false;
            
            if (_appVariables.User.OrderList == null)
                _appVariables.User.OrderList = new List<Order>();
            
            _appVariables.User.OrderList.Add(_order);
            
            // The order creator's order is used for the promo code and wallet credits; this order
            // stands in only when the creator has none.
            if (_orderCreator.Order == null)
                _orderCreator.Order = _order;
            
            _userPromoCodesHelper.HandleUsedPromoCode(_orderCreator.Order.PromoCode);
            _appVariables.User.WalletBalance -= _orderCreator.Order.UsedWalletCredits;
            // Passes the same User object back through the setter, which the WalletBalance change
            // above does not do on its own.
            _appVariables.User = _appVariables.User;
            
            await Task.Delay(3000);
            
            // For a payment on request, the order details page gets a new Order holding only the
            // Id, and the app goes back. Otherwise OrderSuccess switches the page to its success
            // state.
            if (ExposedPageMode == PageMode.PaymentOnRequest)
            {
                SimpleIoc.Default.GetInstance<OrderDetailsVm>().ExposedOrder = new Order() {Id = _order.Id};
                _navigationAdapter.GoBack();
            }
            else
            {
                OrderSuccess = true;
                RaisePropertyChanged(() => OrderSuccess);
            }
        });

        /// <summary>
        /// After success, closing leads to the main page. While the close button is hidden, presses
        /// are ignored. Otherwise closing needs a Yes in the confirmation dialog, and then the full
        /// order is handed to the order details page.
        /// </summary>
        public RelayCommand ClosePaymentCommand => new RelayCommand(async () =>
        {
            if (OrderSuccess)
            {
                GoToMainCommand.Execute(null);
                return;
            }

            if (!CloseButtonVisible)
                return;

            if (await _dialogAdapter.Show(AppResources.Payment_OrderCloseTitle,
                AppResources.Payment_OrderCloseContent, AppResources.Yes, AppResources.No))
            {
                SimpleIoc.Default.GetInstance<OrderDetailsVm>().ExposedOrder = _order;
                
                if (ExposedPageMode == PageMode.PaymentOnRequest)
                    _navigationAdapter.GoBack();
                else
                    _navigationAdapter.Navigate(PageName.OrderByRequest);     
            }
        });
        
        public RelayCommand GoToOrderStatusCommand => new RelayCommand(() =>
        {
            // When OrderStatus is already in the back stack, the stack is trimmed to one entry
            // first. For example, a count of 4 pops 3 pages before OrderStatus is pushed.
            if (_navigationAdapter.Backstack.Contains(PageName.OrderStatus))
            {
                while (_navigationAdapter.Backstack.Count != 1)
                {
                    _navigationAdapter.PopTopFromBackstack();
                }
            }
            
            SimpleIoc.Default.GetInstance<OrderStatusVm>().ExposedOrder = _order;
            
            _navigationAdapter.Navigate(PageName.OrderStatus);
        });
        
        /// <summary>
        /// Pops pages until one entry remains, then goes back, returning to the root page.
        /// </summary>
        public RelayCommand GoToMainCommand => new RelayCommand(() =>
        {
            while (_navigationAdapter.Backstack.Count != 1)
            {
                _navigationAdapter.PopTopFromBackstack();
            }

            _navigationAdapter.GoBack();
        });
        
        /// <summary>
        /// Hides the close button, waits three seconds and shows the failure dialog. It then hands
        /// over the order and navigates the same way a confirmed close does.
        /// </summary>
        public RelayCommand PaymentFailedCommand => new RelayCommand(async () =>
        {
            CloseButtonVisible = false;
            
            await Task.Delay(3000);
            
            await _dialogAdapter.Show(AppResources.Payment_PaymentFailedTitle,
                AppResources.Payment_PaymentFailedContent, AppResources.Ok);
            
            SimpleIoc.Default.GetInstance<OrderDetailsVm>().ExposedOrder = _order;
            
            if (ExposedPageMode == PageMode.PaymentOnRequest)
                _navigationAdapter.GoBack();
            else
                _navigationAdapter.Navigate(PageName.OrderByRequest);
        });

        /// <summary>
        /// AfterOrderCreated is the first member and so the enum's default value, which an unset
        /// field also holds.
        /// </summary>
        public enum PageMode
        {
            AfterOrderCreated,
            PaymentOnRequest
        }
    }
     
}
