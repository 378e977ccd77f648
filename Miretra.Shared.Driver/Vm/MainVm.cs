/*
 * Drives the driver's main screen. When shown, it sends a logged-out user to the welcome page;
 * otherwise it starts order polling and location tracking once and subscribes to their events.
 * Order refreshes and hint changes are applied through RunOnUiThread before the bound properties
 * change. Logout and break requests are refused while any order is in progress. Accepting an order
 * pushes a status change to the API, and wallet updates recharge or charge the balance and then
 * reload the user, with ShowLoader raised around the calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.Models;
using Miretra.Models.Api;
using Miretra.Models.Driver;
using Miretra.Models.Enums;
using Miretra.IAdapters;
using Miretra.Shared.Driver.Interfaces;
using Order = Miretra.Models.Driver.Order;
using User = Miretra.Models.Driver.User;
using OrderStatus = Miretra.Models.Enums.OrderStatus;

namespace Miretra.Shared.Driver.Vm
{
    public class MainVm : ViewModelBase
    {
        private readonly INavigationAdapter _navigationAdapter;
        private readonly IDriverAppVariables _appVariables;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly IApiManager _apiManager;
        private readonly IOrdersRefreshProvider _ordersRefreshProvider;
        private readonly IDispatcherAdapter _dispatcherAdapter;
        private readonly IDriverHintsProvider _driverHintsProvider;
        private readonly ILocationAdapter _locationAdapter;
        private readonly IBottomBarPopupAdapter _bottomBarPopupAdapter;

        public bool GoToOrderDetailsWhenLoaded { get; set; }

        public MainVm(INavigationAdapter navigationAdapter, IDriverAppVariables appVariables,
            IDialogAdapter dialogAdapter, IApiManager apiManager, IOrdersRefreshProvider ordersRefreshProvider,
            IDispatcherAdapter dispatcherAdapter, IDriverHintsProvider driverHintsProvider, ILocationAdapter locationAdapter, IBottomBarPopupAdapter bottomBarPopupAdapter)
        {
            _navigationAdapter = navigationAdapter;
            _appVariables = appVariables;
            _dialogAdapter = dialogAdapter;
            _apiManager = apiManager;
            _ordersRefreshProvider = ordersRefreshProvider;
            _dispatcherAdapter = dispatcherAdapter;
            _driverHintsProvider = driverHintsProvider;
            _locationAdapter = locationAdapter;
            _bottomBarPopupAdapter = bottomBarPopupAdapter;

            // Subscribed in the constructor and not removed in this class, so hint changes keep
            // reaching this instance for as long as the provider holds the handler.
            _driverHintsProvider.OnHintChanged += OnDriverHintChanged;
        }

        public void OnNavigatedTo(NavigationCase navigationCase)
        {
            // Clearing the back stack makes this page the root, so Back cannot return to earlier
            // pages; OnBackPressed shows a quit dialog instead.
            _navigationAdapter.ClearBackStack();

            if (!_appVariables.User.LoggedIn)
            {
                _navigationAdapter.Navigate(PageName.Welcome);
                return;
            }

            User = _appVariables.User;
            // User is an auto-property with no notification of its own, so the change is raised by
            // hand here.
            RaisePropertyChanged(() => User);

            // The Started checks keep repeated navigations from restarting updates, and removing
            // the handler before adding it keeps at most one subscription if the provider was
            // stopped and started again, for example after logout.
            if (!_ordersRefreshProvider.Started)
            {
                _ordersRefreshProvider.OnNewData -= OnOrdersDataUpdated;
                _ordersRefreshProvider.OnNewData += OnOrdersDataUpdated;
                _ordersRefreshProvider.StartUpdates();
            }

            if (!_locationAdapter.Started)
            {
                _locationAdapter.AcceptableAccuracy = 100;
                _locationAdapter.LocationEstablished -= LocationAdapterOnLocationEstablished;
                _locationAdapter.LocationEstablished += LocationAdapterOnLocationEstablished;
                _locationAdapter.StartSearchingForLocation();
            }
            
            // Coming back from another page with an order in progress forces a refresh, and
            // OnOrdersDataUpdated then reassigns CurrentOrder from the new data.
            if (navigationCase == NavigationCase.BackTo && CurrentOrder != null)
            {
                _ordersRefreshProvider.ForceUpdate();
            }
        }

        /// <summary>
        /// Each established location is posted to the API under the stored user's id; as an async
        /// void event handler, the adapter does not wait for the report.
        /// </summary>
        private async void LocationAdapterOnLocationEstablished(object sender, LatLon latLon)
        {
            await _apiManager.ReportPosition(latLon, _appVariables.User.Id, false);
        }

        private void OnOrdersDataUpdated(object sender, EventArgs e)
        {
            // Both values are assigned in one UI-thread callback, so bindings see ActiveOrders and
            // CurrentOrder from the same refresh.
            _dispatcherAdapter.RunOnUiThread(() => { ActiveOrders = _ordersRefreshProvider.ActiveOrders; CurrentOrder = _ordersRefreshProvider.CurrentOrder; });
        }

        public async Task OnBackPressed()
        {
            await _dialogAdapter.Show(AppResources.Main_Dialog_QuitTitle, AppResources.Main_Dialog_QuitMessage, AppResources.Ok);
        }

        private bool _showLoader;

        public bool ShowLoader
        {
            get => _showLoader;
            set
            {
                _showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
            }
        }

        private void OnDriverHintChanged(object sender, EventArgs eventArgs)
        {
            _dispatcherAdapter.RunOnUiThread(() => { HintForDriver = _driverHintsProvider.CurrentOrderHint; });
        }

        public User User { get; set; }
        /// <summary>
        /// Stays null until the first refresh arrives; the logout and break commands treat null as
        /// "not loaded yet" and return without a dialog.
        /// </summary>
        private List<Order> _activeOrders = null;

        public List<Order> ActiveOrders
        {
            get => _activeOrders;
            set
            {
                _activeOrders = value;
                RaisePropertyChanged(() => ActiveOrders);
            }
        }

        public Order CurrentOrder
        {
            get => _currentOrder;
            set
            {
                _currentOrder = value;
                RaisePropertyChanged(() => CurrentOrder);
            }
        }

        private Order _currentOrder = null;

        private string _hintForDriver = null;
        private System.Tuple<int, int> _driverPosition;
        private System.Tuple<int, int> _targetPosition;


        public string HintForDriver
        {
            get => _hintForDriver;
            set
            {
                _hintForDriver = value;
                RaisePropertyChanged(() => HintForDriver); 
            }
        }
        public Tuple<int, int> TargetPosition
        {
            get => _targetPosition;
            set
            {
                _targetPosition = value;
                RaisePropertyChanged(() => TargetPosition);
            }
        }
        public Tuple<int, int> DriverPosition
        {
            get => _driverPosition;
            set
            {
                _driverPosition = value;
                RaisePropertyChanged(() => DriverPosition);
            }
        }

        public bool FundWalletOperation { get; set; }

        /// <summary>
        /// Expression-bodied, so every read of this property builds a new RelayCommand around the
        /// same lambda.
        /// </summary>
        public RelayCommand LogoutDriverCommand => new RelayCommand(async () =>
        {
            if (ActiveOrders == null)
            {
                return;
            }

            // With no current order and an empty ActiveOrders list (Count 0) the flow goes on to
            // the confirmation; one active order is enough to refuse.
            if (_currentOrder != null || ActiveOrders.Count > 0)
            {
                await _dialogAdapter.Show(AppResources.Main_LogoutNotAvailableNow, AppResources.Main_CompleteTheOrderFirst, AppResources.Ok);
                return;
            }

            if (await _dialogAdapter.Show(null, AppResources.Main_Dialog_LogoutQuestion, AppResources.Yes, AppResources.Cancel))
            {
                ShowLoader = true;
                // PushDeviceId is read with ?. so a null stored user sends null instead of
                // throwing here.
                var logoutResult = await _apiManager.Logout(_appVariables.User?.PushDeviceId, true, true);
                ShowLoader = false;
                // On failure the loader is already hidden and nothing is stopped, so the driver
                // stays logged in with polling and location still running.
                if (logoutResult.Success)
                {
                    CurrentOrder = null;
                    _locationAdapter.StopSearchingForLocation();
                    _ordersRefreshProvider.StopUpdates();
                    // The user object is assigned back to itself after clearing LoggedIn, so
                    // whatever the IDriverAppVariables setter does on assignment runs with the new
                    // flag.
                    _appVariables.User.LoggedIn = false;
                    _appVariables.User = _appVariables.User;
                    _navigationAdapter.Navigate(PageName.Welcome);
                }
            }
        });

        public RelayCommand TakeBreakCommand => new RelayCommand(async () =>
        {
            if (ActiveOrders == null)
            {
                return;
            }

            if (_currentOrder != null || ActiveOrders.Count > 0)
            {
                await _dialogAdapter.Show(AppResources.Main_BreakNotAvailableNow, AppResources.Main_CompleteTheOrderFirst, AppResources.Ok);
                return;
            }

            if (await _dialogAdapter.Show(null, AppResources.Main_Dialog_TakeBreakQuestion, AppResources.Yes, AppResources.Cancel))
            {
                _navigationAdapter.Navigate(PageName.Break);
            }
        });

        public RelayCommand<Order> AcceptOrderCommand => new RelayCommand<Order>(async (order) =>
        {
            // When an order is already current, the tapped order is ignored and only the details
            // page opens.
            if (CurrentOrder == null)
            {
                if (!await _dialogAdapter.Show(AppResources.Main_Order_Acceptance_Confirmation_Title, AppResources.Main_Order_Acceptance_Confirmation_Message, AppResources.Yes, AppResources.No))
                {
                    return;
                }

                ShowLoader = true;

                // Only these three statuses are moved to SendingToTheRecipient; an order in any
                // other status leaves CurrentOrder unchanged and goes straight to the details page
                // after the pause.
                if (order.StatusEnum == OrderStatus.SendingToTheBranch || order.StatusEnum == OrderStatus.SentToTheBranch || order.StatusEnum == OrderStatus.ReadyToBeSentToRecipient)
                {
                    CurrentOrder = order;
                    // The old status string is kept so the shared order object can be restored if
                    // the API rejects the change.
                    var currentStatus = CurrentOrder.Status;
                    CurrentOrder.Status = OrderStatus.SendingToTheRecipient.ToString();
                    ShowLoader = true;
                    var result = await _apiManager.UpdateOrderStatus(CurrentOrder, CurrentOrder.UserId, true);
                    ShowLoader = false;
                    if (!result.Success)
                    {
                        CurrentOrder.Status = currentStatus;
                        // Falls back to the provider's current order, which undoes the assignment
                        // made before the call; the loader was hidden just before, so returning
                        // leaves it off.
                        CurrentOrder = _ordersRefreshProvider.CurrentOrder;
                        return;
                    }

                    // A forced refresh brings ActiveOrders in line with the accepted order instead
                    // of waiting for the next poll.
                    _ordersRefreshProvider.ForceUpdate();
                    _bottomBarPopupAdapter.ShowInfo(AppResources.OrderDetails_OrderUpdated);
                }

                ShowLoader = false;
                // The 0.4 second pause runs on both the updated and the skipped-status paths
                // before the details page opens.
                await Task.Delay(TimeSpan.FromSeconds(0.4));
                _navigationAdapter.Navigate(PageName.ActiveOrderDetails);
            }
            else
            {
                _navigationAdapter.Navigate(PageName.ActiveOrderDetails);
            }
        });

        public RelayCommand EditDriverWalletCommand { get; set; }

        /// <summary>
        /// FundWalletOperation picks the call: true recharges by walletAmount, false charges it;
        /// the amount is passed unchanged.
        /// </summary>
        public RelayCommand<decimal> UpdateDriverWalletCommand => new RelayCommand<decimal>(async (walletAmount) =>
        {
            ShowLoader = true;
            // This placeholder response is replaced in both branches before Success is read.
            ApiResponse response = new ApiResponse();

            if (FundWalletOperation)
            {
                response = await _apiManager.RechargeWallet(walletAmount, _appVariables.User.Id, true);
            }
            else
            {
                response = await _apiManager.ChargeWallet(walletAmount, _appVariables.User.Id, true);
            }
            
            if (response.Success)
            {
                // The user is fetched again to pick up the new balance; the fetched record's login
                // number, password, session and LoggedIn flag are overwritten with the stored
                // user's values before it replaces the stored user.
                var userResult = await _apiManager.GetUser(_appVariables.User.Id, false);
                if (userResult.Success)
                {
                    userResult.Content.LoginNumber = _appVariables.User.LoginNumber;
                    userResult.Content.Password = _appVariables.User.Password;

                    userResult.Content.Session = _appVariables.User.Session;
                    userResult.Content.LoggedIn = _appVariables.User.LoggedIn;
                    _appVariables.User = userResult.Content;

                    // After the replacement, User may still point to the previous object set in
                    // OnNavigatedTo, so the new balance is copied onto it and the change is raised
                    // for the binding.
                    User.WalletBalance = userResult.Content.WalletBalance;
                    RaisePropertyChanged(() => User);


                    _bottomBarPopupAdapter.ShowInfo(AppResources.Wallet_Change_Confirmation);
                }
            }
            else
            {
                // Only a failed recharge or charge shows the rejection; a successful change
                // followed by a failed GetUser shows no message.
                _bottomBarPopupAdapter.ShowInfo(AppResources.Wallet_Change_Rejected);
            }

            // Runs on every path, so the loader is always hidden once the update finishes.
            ShowLoader = false;
        });
    }
}
