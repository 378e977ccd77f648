/*
 * Loads the signed-in user's orders from the API, sorts them newest first, copies them into the
 * shared user record and exposes them as a bindable list of orders paired with a history status.
 * OnNavigatedTo fills or refreshes the list, and GetMoreOrdersCommand appends further pages; both
 * then recompute whether any pending or in-progress order exists. Selecting an order places it on
 * the status or details view model resolved from SimpleIoc before navigating, so that page can
 * read ExposedOrder. The count of the list field sets both the refresh size and the next page's
 * offset.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Miretra.Shared.Customer.Vm
{
    public class OrdersHistoryVm : ViewModelBase
    {
        private readonly IApiManager _apiManager;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IOrderStatusHelper _orderStatusHelper;
        private readonly INavigationAdapter _navigationAdapter;
        /// <summary>
        /// Null until the first load; its count is reused as the refresh size and as the paging
        /// offset.
        /// </summary>
        private ObservableCollection<OrderHistoryItem> _historyOrders;


        private bool _showLoader;
        private bool _upcomingOrderVisibility;
        public OrdersHistoryVm(IApiManager apiManager, ICustomerAppVariables appVariables, IOrderStatusHelper orderStatusHelper, INavigationAdapter navigationAdapter)
        {
            _apiManager = apiManager;
            _appVariables = appVariables;
            _orderStatusHelper = orderStatusHelper;
            _navigationAdapter = navigationAdapter;
        }

        public async Task OnNavigatedTo()
        {
            ApiResponse<OrdersList> orders = new ApiResponse<OrdersList>();


            // The first load, with no list or an empty one, fetches 15 orders from offset 0 behind
            // the loader. A later visit re-fetches as many orders as are already listed (25 after
            // one extra page, for example), so the loaded pages stay and no loader is shown.
            if (_historyOrders == null || _historyOrders?.Count == 0)
            {
                ShowLoader = true;
                orders = await _apiManager.GetUserOrders(_appVariables.User.Id, 15, 0);
                ShowLoader = false;
            }
            else
                orders = await _apiManager.GetUserOrders(_appVariables.User.Id, _historyOrders.Count, 0);
            if (orders.Success)
            {
                // Sorted before being stored on the user, so OrderList and the displayed list
                // share the same order.
                orders.Content.Orders = orders.Content.Orders.OrderByDescending(o => o.CreatedAt).ToList();
                var user = _appVariables.User;
                user.OrderList = orders.Content.Orders;
                // The user is written back after OrderList is replaced, so the shared value
                // carries the new list.
                _appVariables.User = user;
                // Taken from the response's OrdersCount field, not from the number of orders in
                // this page.
                OrdersHistoryCount = orders.Content.OrdersCount;



                // A new collection replaces the old one, so a refresh drops the earlier items, and
                // the change is announced once after the loop.
                _historyOrders = new ObservableCollection<OrderHistoryItem>();
                foreach (var order in orders.Content.Orders)
                {

                    _historyOrders.Add(new OrderHistoryItem
                    {
                        Order = order,
                        HistoryStatus = _orderStatusHelper.GetHistoryStatus(order)

                    });


                }
                RaisePropertyChanged(() => HistoryOrders);
                UpcomingOrderVisibility = _historyOrders.Any(i => i.HistoryStatus == OrderHistoryStatus.Pending ||
                i.HistoryStatus == OrderHistoryStatus.InProgress);
            }
            else if (_historyOrders == null || _historyOrders.Count == 0)
            {
                // When the request fails, an existing list is kept. Only when nothing is loaded is
                // an empty list set and the upcoming flag cleared.
                HistoryOrders = new ObservableCollection<OrderHistoryItem>();
                UpcomingOrderVisibility = false;
            }

        }
        /// <summary>
        /// Holds the status computed once when the order was listed.
        /// </summary>
        public class OrderHistoryItem
        {
            public Order Order { get; set; }
            public OrderHistoryStatus HistoryStatus { get; set; }
        }
        public ObservableCollection<OrderHistoryItem> HistoryOrders
        {
            get { return _historyOrders; }
            set
            {
                _historyOrders = value;
                RaisePropertyChanged(() => HistoryOrders);
            }
        }

        public bool ShowLoader
        {
            get { return _showLoader; }
            set
            {
                _showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
            }
        }

        public bool UpcomingOrderVisibility
        {
            get { return _upcomingOrderVisibility; }
            set
            {
                _upcomingOrderVisibility = value;
                RaisePropertyChanged(() => UpcomingOrderVisibility);
            }
        }
        /// <summary>
        /// Each read builds a new command. Pending and InProgress orders open the status page, and
        /// all others open the details page. ExposedOrder is set before Navigate so the target view
        /// model already holds the order.
        /// </summary>
        public RelayCommand<OrderHistoryItem> SelectOrderCommand
        {
            get
            {
                return new RelayCommand<OrderHistoryItem>((OrderHistoryItem item) =>
                {
                    if (item.HistoryStatus == OrderHistoryStatus.Pending || item.HistoryStatus == OrderHistoryStatus.InProgress)
                    {
                        SimpleIoc.Default.GetInstance<OrderStatusVm>().ExposedOrder = item.Order;
                        _navigationAdapter.Navigate(Models.Enums.PageName.OrderStatus);
                    }
                    else{
                        SimpleIoc.Default.GetInstance<OrderDetailsVm>().ExposedOrder = item.Order;
                        _navigationAdapter.Navigate(Models.Enums.PageName.OrderDetails);

                    }
                });
            }
        }
        public RelayCommand UpcomingOrderCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Takes the last active order in OrderList, which is the oldest active one
                    // within a newest-first page. Enumerable.Last throws InvalidOperationException
                    // when no order is active.
                    Order userOrder = _appVariables.User.OrderList.Last(o => _orderStatusHelper.IsActive(o));
                    SimpleIoc.Default.GetInstance<OrderStatusVm>().ExposedOrder = userOrder;
                    _navigationAdapter.Navigate(Models.Enums.PageName.OrderStatus);
                });
            }
        }
        public RelayCommand GetMoreOrdersCommand
        {
            get
            {
                return new RelayCommand(async () =>
                 {
                     // Asks for 10 more orders, using the current count as the offset. With 15
                     // listed, it requests the orders at positions 15 to 24.
                     ApiResponse<OrdersList> orders = await _apiManager.GetUserOrders(_appVariables.User.Id, 10, HistoryOrders.Count);
                     if (orders.Success)
                     {
                         // Only this page is sorted, so the combined list is newest first within
                         // each page.
                         orders.Content.Orders = orders.Content.Orders.OrderByDescending(o => o.CreatedAt).ToList();
                         var user = _appVariables.User;
                         // Appends rather than replaces, so OrderList stays aligned with the
                         // displayed list.
                         user.OrderList.AddRange(orders.Content.Orders);
                         _appVariables.User = user;



                         foreach (var order in orders.Content.Orders)
                         {

                             // Adds to the existing collection, which requires OnNavigatedTo to
                             // have created it first.
                             _historyOrders.Add(new OrderHistoryItem
                             {
                                 Order = order,
                                 HistoryStatus = _orderStatusHelper.GetHistoryStatus(order)

                             });


                         }
                         RaisePropertyChanged(() => HistoryOrders);
                         UpcomingOrderVisibility = _historyOrders.Any(i => i.HistoryStatus == OrderHistoryStatus.Pending ||
                         i.HistoryStatus == OrderHistoryStatus.InProgress);
                     }
                     else if (_historyOrders.Count == 0)
                     {
                         // A failed request with nothing loaded leaves an empty list and no
                         // upcoming flag.
                         HistoryOrders = new ObservableCollection<OrderHistoryItem>();
                         UpcomingOrderVisibility = false;
                     }
                 });
            }
        }

        public RelayCommand GoBackCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    _navigationAdapter.GoBack();

                });
            }
        }
        /// <summary>
        /// Set only by OnNavigatedTo and raises no change notification.
        /// </summary>
        public int OrdersHistoryCount { get; set; }
    }
}
