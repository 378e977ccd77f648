/*
 * Backs the driver's order-details screen: it holds the order being worked on, exposes commands
 * that move it through pickup, transit and delivery, and computes which action buttons the screen
 * shows. Each status command follows one pattern: save the old status (and flags), set the new one
 * locally, call apiManager, then restore on failure or raise change notifications on success.
 * OnNavigatedTo must run before the screen is used, since it loads CurrentOrder from
 * ordersRefreshProvider and subscribes to refresh and geofence events that OnNavigatedFrom
 * removes. Event handlers marshal onto the UI thread through dispatcherAdapter before touching
 * bound properties.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Api;
using Miretra.Models.Driver.Enum;
using Miretra.Models.Enums;
using Miretra.Shared.Driver.Interfaces;
using GalaSoft.MvvmLight.Command;
using Miretra.Models.Driver;
using OrderStatus = Miretra.Models.Enums.OrderStatus;
using OrderFlags = Miretra.Models.Api.OrderFlags;

namespace Miretra.Shared.Driver.Vm
{
    public class OrderDetailsVm : GalaSoft.MvvmLight.ViewModelBase
    {
        private readonly INavigationAdapter navigationAdapter;
        private readonly IOrdersRefreshProvider ordersRefreshProvider;
        /// <summary>
        /// Used only by the event handlers, which can be raised off the UI thread, to run property
        /// updates on the UI thread.
        /// </summary>
        private readonly IDispatcherAdapter dispatcherAdapter;
        /// <summary>
        /// Supplies the near-pickup and near-destination flags that gate the arrival prompts and
        /// button list, and is told while an arrival request is in flight.
        /// </summary>
        private readonly IGeofenceProvider geofenceProvider;
        private readonly IApiManager apiManager;
        private readonly IDriverAppVariables appVariables;
        private readonly IMapNavigationAdapter mapNavigationAdapter;
        private readonly IBottomBarPopupAdapter bottomBarPopupAdapter;
        private readonly IDialogAdapter dialogAdapter;
        private readonly IPhoneCallAdapter phoneCallAdapter;
        /// <summary>
        /// Decides ChecklistCompleted for the current order, which controls whether the
        /// ArrivePickUp action button appears.
        /// </summary>
        private readonly IChecklistProvider checklistProvider;

        /// <summary>
        /// Each command property builds a new RelayCommand on every read. Calling the delivery
        /// customer asks for confirmation first when the geofence says the driver is not near the
        /// destination; a declined dialog ends the command without calling.
        /// </summary>
        public RelayCommand CallToCustomerDeliveryCommand => new RelayCommand(async () =>
        {
            if (!IsNearDestination)
            {
                if (!await dialogAdapter.Show(null, AppResources.OrderDetails_FarFromCustomer, AppResources.Yes,
                    AppResources.OrderDetails_NotYey)) return;
            }
            phoneCallAdapter.Call(CurrentOrder.To.Contact);
        });

        public RelayCommand CallToCustomerPickupCommand => new RelayCommand(() => { phoneCallAdapter.Call(CurrentOrder.From.Contact); });


        public RelayCommand GoToProductsCommand => new RelayCommand(() => { navigationAdapter.Navigate(PageName.Products); });

        /// <summary>
        /// Opens external navigation to the pickup (From) location, not the destination.
        /// </summary>
        public RelayCommand OpenNavigationCommand => new RelayCommand(() =>
        {
            mapNavigationAdapter.OpenExternalNavigation(CurrentOrder.From.LocationPoint.LatLon);
        });

        /// <summary>
        /// Asks for confirmation when not near pickup, then marks the order ARRIVED_PICKUP with the
        /// PICKUP_ARRIVED flag before the API call. The geofence's RequestingArrivedPickup is true
        /// only for the length of the request. On failure both status and flags are put back, so
        /// the local order matches the server again.
        /// </summary>
        public RelayCommand ArrivedPickupCommand => new RelayCommand(async () =>
        {
            if (!geofenceProvider.IsNearPickup)
            {
                if (!await dialogAdapter.Show(null, AppResources.OrderDetails_FarFromPickupArrived,
                    AppResources.Yes,
                    AppResources.OrderDetails_NotYey)) return;
            }

            var currentStatus = CurrentOrder.Status;
            var currentFlags = CurrentOrder.Flags;
            CurrentOrder.Status = OrderStatus.ARRIVED_PICKUP.ToString();
            CurrentOrder.Flags |= OrderFlags.PICKUP_ARRIVED;
            ShowLoader = true;
            geofenceProvider.RequestingArrivedPickup = true;
            // The local order is sent with its new status already applied; nothing is raised to
            // the UI until the result is known.
            var result = await apiManager.UpdateOrderStatus(CurrentOrder, CurrentOrder.UserId, true);
            geofenceProvider.RequestingArrivedPickup = false;
            ShowLoader = false;
            if (!result.Success)
            {
                CurrentOrder.Status = currentStatus;
                CurrentOrder.Flags = currentFlags;
            }
            else
            {
                RaisePropertyChanged(() => CurrentOrder);
                RaisePropertyChanged(() => AvailableDriverActionButtons);
                bottomBarPopupAdapter.ShowInfo(AppResources.OrderDetails_OrderUpdated);
            }
        });

        /// <summary>
        /// Same confirm-then-update pattern as the arrival command, but only the status changes, so
        /// only the status is saved and restored.
        /// </summary>
        public RelayCommand OrderPickedUpCommand => new RelayCommand(async () =>
        {
            if (!geofenceProvider.IsNearPickup)
            {
                if (!await dialogAdapter.Show(null, AppResources.OrderDetails_FarFromPickupPickedUp,
                    AppResources.Yes,
                    AppResources.OrderDetails_NotYey)) return;
            }

            var currentStatus = CurrentOrder.Status;
            CurrentOrder.Status = OrderStatus.PICKED_UP.ToString();
            ShowLoader = true;
            var result = await apiManager.UpdateOrderStatus(CurrentOrder, CurrentOrder.UserId, true);
            ShowLoader = false;
            if (!result.Success)
            {
                CurrentOrder.Status = currentStatus;
            }
            else
            {
                RaisePropertyChanged(() => CurrentOrder);
                RaisePropertyChanged(() => AvailableDriverActionButtons);
                bottomBarPopupAdapter.ShowInfo(AppResources.OrderDetails_OrderUpdated);
            }
        });

        public RelayCommand EditOrderPhotosCommand => new RelayCommand(async () => { navigationAdapter.Navigate(PageName.AddOrderPhoto); });

        /// <summary>
        /// Only a PICKED_UP order is moved to GOING_TO_DESTINATION before opening the map; any
        /// other status goes straight to external navigation. If that status update fails, the
        /// status is restored and navigation is not opened.
        /// </summary>
        public RelayCommand NavigateToDestinationCommand => new RelayCommand(async () =>
        {
            if (CurrentOrder.StatusEnum == OrderStatus.PICKED_UP)
            {
                var currentStatus = CurrentOrder.Status;
                CurrentOrder.Status = OrderStatus.GOING_TO_DESTINATION.ToString();
                ShowLoader = true;
                var result = await apiManager.UpdateOrderStatus(CurrentOrder, CurrentOrder.UserId, true);
                ShowLoader = false;
                if (!result.Success)
                {
                    CurrentOrder.Status = currentStatus;
                    return;
                }
                else
                {
                    RaisePropertyChanged(() => CurrentOrder);
                    RaisePropertyChanged(() => AvailableDriverActionButtons);
                    // Asks the refresh provider for fresh order data, which in turn arrives
                    // through OnNewOrderData.
                    ordersRefreshProvider.ForceUpdate();
                }
            }
            mapNavigationAdapter.OpenExternalNavigation(CurrentOrder.To.LocationPoint.LatLon);
        });

        /// <summary>
        /// Confirms when away from the destination, then sets ARRIVED_DESTINATION and raises
        /// RequestingArrivedDestination around the request; status and flags are restored together
        /// on failure.
        /// </summary>
        public RelayCommand ArrivedDestinationCommand => new RelayCommand(async () =>
        {
            if (!geofenceProvider.IsNearDestination)
            {
                if (!await dialogAdapter.Show(null, AppResources.OrderDetails_FarFromDestination,
                    AppResources.Yes,
                    AppResources.OrderDetails_NotYey)) return;
            }

            var currentStatus = CurrentOrder.Status;
            var currentFlags = CurrentOrder.Flags;
            CurrentOrder.Status = OrderStatus.ARRIVED_DESTINATION.ToString();
            CurrentOrder.Flags |= OrderFlags.PICKUP_ARRIVED;
            ShowLoader = true;
            geofenceProvider.RequestingArrivedDestination = true;
            var result = await apiManager.UpdateOrderStatus(CurrentOrder, CurrentOrder.UserId, true);
            geofenceProvider.RequestingArrivedDestination = false;
            ShowLoader = false;
            if (!result.Success)
            {
                CurrentOrder.Status = currentStatus;
                CurrentOrder.Flags = currentFlags;
            }
            else
            {
                RaisePropertyChanged(() => CurrentOrder);
                RaisePropertyChanged(() => AvailableDriverActionButtons);
                bottomBarPopupAdapter.ShowInfo(AppResources.OrderDetails_OrderUpdated);
            }
        });
        /// <summary>
        /// Chooses the delivery path by the amount still to pay. For example ToPay 12 runs the
        /// collected-money command, ToPay -5 runs the returned-money command, and ToPay 0 marks the
        /// order delivered at once. If the chosen command was never assigned, the null-conditional
        /// call makes the tap do nothing.
        /// </summary>
        public RelayCommand OrderDeliveredCommand => new RelayCommand(async () =>
        {
            if (CurrentOrder.ToPay > 0)
            {
                CollectedMoneyDelegateCommand?.Execute(null);
            }
            else if (CurrentOrder.ToPay < 0)
            {
                ReturnedMoneyDelegateCommand?.Execute(null);
            }
            else
            {
                await ChangeStatusToDelivered();
            }           
        });

        /// <summary>
        /// These three commands are assigned from outside this class through their public setters;
        /// this class only invokes the money ones.
        /// </summary>
        public RelayCommand IssueAtDestinationDelegateCommand { get; set; }

        public RelayCommand CollectedMoneyDelegateCommand { get; set; }

        public RelayCommand ReturnedMoneyDelegateCommand { get; set; }

        /// <summary>
        /// Sends the wallet change for the logged-in user, then reloads that user whether or not
        /// the wallet call succeeded. A payment type that is neither Charge nor Refund sends no
        /// wallet request, leaving result as a freshly constructed ApiResponse. Delivery is marked
        /// only when the wallet call succeeded; otherwise the loader is hidden here.
        /// </summary>
        public RelayCommand<PaymentAction> UpdateDriverWalletCommand => new RelayCommand<PaymentAction>( async (paymentAction) =>
        {
            ShowLoader = true;
            var result = new ApiResponse();

            if(paymentAction.PaymentActionType == PaymentActionType.Charge)
            {
                result = await apiManager.RechargeWallet(paymentAction.Amount, appVariables.User.Id, true);
            }
            else if (paymentAction.PaymentActionType == PaymentActionType.Refund)
            {
                result = await apiManager.ChargeWallet(paymentAction.Amount, appVariables.User.Id, true);
            }

            var userResult = await apiManager.GetUser(appVariables.User.Id, false);

            if (userResult.Success)
            {
                // Login number, password, session and logged-in state are copied from the stored
                // user onto the fetched one before it replaces appVariables.User, so those values
                // carry across the swap.
                userResult.Content.LoginNumber = appVariables.User.LoginNumber;
                userResult.Content.Password = appVariables.User.Password;
                userResult.Content.Session = appVariables.User.Session;
                userResult.Content.LoggedIn = appVariables.User.LoggedIn;
                appVariables.User = userResult.Content;
            }

            if (result.Success)
            {
                // ChangeStatusToDelivered hides the loader on both its paths, so it is not cleared
                // here.
                await ChangeStatusToDelivered();
            }
            else
            {
                ShowLoader = false;
            }
        });

        /// <summary>
        /// Forwards each of the three known complaint kinds to ChangeStatusToHolded; any other
        /// value is ignored.
        /// </summary>
        public RelayCommand<OrderComplaint> ProcessOrderCommand => new RelayCommand<OrderComplaint>(async (orderComplaint) =>
        {
            switch (orderComplaint)
            {
                case OrderComplaint.OrderDeliveredWithComplaints:
                    await ChangeStatusToHolded(OrderComplaint.OrderDeliveredWithComplaints);
                    break;
                case OrderComplaint.WrongItems:
                    await ChangeStatusToHolded(OrderComplaint.WrongItems);
                    break;
                case OrderComplaint.UnvailableAtDestination:
                    await ChangeStatusToHolded(OrderComplaint.UnvailableAtDestination);
                    break;
            }
        });

        /// <summary>
        /// Shows an informational dialog; the returned task is not awaited.
        /// </summary>
        public RelayCommand OrderHoldedCommand => new RelayCommand(() => { dialogAdapter.Show(string.Empty, AppResources.OrderProcess_Dialog_Message_Wait, AppResources.Ok); });

        /// <summary>
        /// Marks the order DELIVERED with the usual restore-on-failure step. On success it
        /// refreshes the bindings, shows the info popup, waits one second and then leaves the
        /// screen, so a caller should expect navigation to have happened when this completes.
        /// </summary>
        private async Task ChangeStatusToDelivered()
        {
            var currentStatus = CurrentOrder.Status;
            CurrentOrder.Status = OrderStatus.DELIVERED.ToString();
            ShowLoader = true;
            var result = await apiManager.UpdateOrderStatus(CurrentOrder, CurrentOrder.UserId, true);
            if (!result.Success)
            {
                CurrentOrder.Status = currentStatus;
                ShowLoader = false;
                return;
            }

            RaisePropertyChanged(() => CurrentOrder);
            RaisePropertyChanged(() => AvailableDriverActionButtons);
            ShowLoader = false;
            bottomBarPopupAdapter.ShowInfo(AppResources.OrderDetails_OrderUpdated);
            await Task.Delay(TimeSpan.FromSeconds(1));
            navigationAdapter.GoBack();
        }

        /// <summary>
        /// Every complaint sets the same status, DELIVERED_WITH_COMPLAINTS; the complaint kind only
        /// picks the VendorNote text and is also passed to UpdateOrder. On failure only the status
        /// is restored.
        /// </summary>
        private async Task ChangeStatusToHolded(OrderComplaint orderComplaint)
        {
            var currentStatus = CurrentOrder.Status;
            CurrentOrder.Status = OrderStatus.DELIVERED_WITH_COMPLAINTS.ToString();

            switch (orderComplaint)
            {
                case OrderComplaint.WrongItems:
                    CurrentOrder.VendorNote = "Wrong items";
                    break;
                case OrderComplaint.UnvailableAtDestination:
                    CurrentOrder.VendorNote = "Customer unavailable at destination";
                    break;
                case OrderComplaint.OrderDeliveredWithComplaints:
                    CurrentOrder.VendorNote = "Other reason";
                    break;
            }

            ShowLoader = true;
            var result = await apiManager.UpdateOrder(CurrentOrder, CurrentOrder.UserId, orderComplaint, true);
            ShowLoader = false;
            if (!result.Success)
            {
                CurrentOrder.Status = currentStatus;
                return;
            }

            RaisePropertyChanged(() => CurrentOrder);
            RaisePropertyChanged(() => AvailableDriverActionButtons);
            bottomBarPopupAdapter.ShowInfo(AppResources.OrderDetails_OrderUpdated);
        }

        /// <summary>
        /// All dependencies are stored as given; the constructor subscribes to nothing and loads no
        /// order.
        /// </summary>
        public OrderDetailsVm(INavigationAdapter navigationAdapter, IOrdersRefreshProvider ordersRefreshProvider,
            IDispatcherAdapter dispatcherAdapter, IGeofenceProvider geofenceProvider,
            IApiManager apiManager, IDriverAppVariables appVariables,
            IMapNavigationAdapter mapNavigationAdapter, IBottomBarPopupAdapter bottomBarPopupAdapter,
            IDialogAdapter dialogAdapter, IPhoneCallAdapter phoneCallAdapter, IChecklistProvider checklistProvider)
        {
            this.navigationAdapter = navigationAdapter;
            this.ordersRefreshProvider = ordersRefreshProvider;
            this.dispatcherAdapter = dispatcherAdapter;
            this.geofenceProvider = geofenceProvider;
            this.apiManager = apiManager;
            this.appVariables = appVariables;
            this.mapNavigationAdapter = mapNavigationAdapter;
            this.bottomBarPopupAdapter = bottomBarPopupAdapter;
            this.dialogAdapter = dialogAdapter;
            this.phoneCallAdapter = phoneCallAdapter;
            this.checklistProvider = checklistProvider;
        }

        /// <summary>
        /// Each handler is removed before being added, so calling this more than once still leaves
        /// exactly one subscription per event. An order from the refresh provider replaces
        /// CurrentOrder; if the provider has none, the previously held order is kept. With no order
        /// at all the screen navigates back without raising any notifications.
        /// </summary>
        public void OnNavigatedTo(NavigationCase navigationCase)
        {
            ordersRefreshProvider.OnNewData -= OnNewOrderData;
            ordersRefreshProvider.OnNewData += OnNewOrderData;
            geofenceProvider.OnDataChanged -= OnGeofenceDataChanged;
            geofenceProvider.OnDataChanged += OnGeofenceDataChanged;
            geofenceProvider.OnRequestingArrivedDesitinationStatusChanged -= OnRequestingArrivedDesitinationStatusChanged;
            geofenceProvider.OnRequestingArrivedDesitinationStatusChanged +=
                OnRequestingArrivedDesitinationStatusChanged;
            geofenceProvider.OnRequestingArrivedPickupStatusChanged -= OnRequestingArrivedPickupStatusChanged;
            geofenceProvider.OnRequestingArrivedPickupStatusChanged +=
                OnRequestingArrivedPickupStatusChanged;
            if (ordersRefreshProvider.CurrentOrder != null)
            {
                CurrentOrder = ordersRefreshProvider.CurrentOrder;
            }

            if (CurrentOrder == null)
            {
                navigationAdapter.GoBack();
                return;
            }
            RaisePropertyChanged(() => CurrentOrder);
            RaisePropertyChanged(() => AvailableDriverActionButtons);
            RaisePropertyChanged(() => ChecklistCompleted);
            RaisePropertyChanged(() => OrderPhotosMissing);
        }

        /// <summary>
        /// Removes the four subscriptions added in OnNavigatedTo, so events stop updating this
        /// instance once the screen is left.
        /// </summary>
        public void OnNavigatedFrom(NavigationCase navigationCase)
        {
            ordersRefreshProvider.OnNewData -= OnNewOrderData;
            geofenceProvider.OnDataChanged -= OnGeofenceDataChanged;
            geofenceProvider.OnRequestingArrivedDesitinationStatusChanged -= OnRequestingArrivedDesitinationStatusChanged;
            geofenceProvider.OnRequestingArrivedPickupStatusChanged -= OnRequestingArrivedPickupStatusChanged;
        }

        /// <summary>
        /// Auto-property with no change notification; every assignment in this class is followed by
        /// explicit RaisePropertyChanged calls.
        /// </summary>
        public Miretra.Models.Driver.Order CurrentOrder { get; set; }

        /// <summary>
        /// Rebuilt on every read from the order's DriverExpectedAction and the geofence, checklist
        /// and photo state. For example, OrderGoToDestination while not near the destination gives
        /// NavigateToDestination, then EditOrderPhotos, then the OrderGoToDestination action itself
        /// only when no photos are missing. With no current order the switch uses None.
        /// </summary>
        public List<DriverActionButtons> AvailableDriverActionButtons
        {
            get
            {
                var list = new List<DriverActionButtons>();
                switch (CurrentOrder?.DriverExpectedAction ?? OrderDriverAction.None)
                {
                    case OrderDriverAction.ArrivePickUp:
                    case OrderDriverAction.OrderPickUp:
                        if (!IsNearPickup)
                        {
                            list.Add(DriverActionButtons.NavigateToPickup);
                            list.Add(DriverActionButtons.CompleteChecklist);
                        }

                        break;

                    case OrderDriverAction.OrderGoToDestination:
                        if (!IsNearDestination)
                        {
                            list.Add(DriverActionButtons.NavigateToDestination);
                        }

                        break;
                }

                // The final action button is produced by casting OrderDriverAction to
                // DriverActionButtons, which relies on both enums sharing underlying values for
                // these members.
                if (CurrentOrder?.DriverExpectedAction == OrderDriverAction.ArrivePickUp)
                {
                    list.Add(DriverActionButtons.CompleteChecklist);
                    if (ChecklistCompleted)
                    {
                        list.Add((DriverActionButtons)(CurrentOrder?.DriverExpectedAction ?? OrderDriverAction.None));
                    }
                }
                else if (CurrentOrder?.DriverExpectedAction == OrderDriverAction.PickUpConfirmPhotos ||
                    CurrentOrder?.DriverExpectedAction == OrderDriverAction.OrderGoToDestination)
                {
                    list.Add(DriverActionButtons.EditOrderPhotos);

                    if (!OrderPhotosMissing)
                    {
                        list.Add((DriverActionButtons)(CurrentOrder?.DriverExpectedAction ?? OrderDriverAction.None));
                    }
                }
                else
                {
                    list.Add((DriverActionButtons)(CurrentOrder?.DriverExpectedAction ?? OrderDriverAction.None));
                }

                if (CurrentOrder?.DriverExpectedAction == OrderDriverAction.OrderDeliveredComplaints)
                {
                    list.Add(DriverActionButtons.OrderDeliveredWithComplaints);
                }


                // A held order ignores everything built above: the list is reset to exactly the
                // Holded and OrderDelivered buttons.
                if (CurrentOrder?.DriverExpectedAction == OrderDriverAction.OrderHolded)
                {
                    list.Clear();
                    list.Add(DriverActionButtons.Holded);
                    list.Add(DriverActionButtons.OrderDelivered);
                }

                return list;
            }
        }

        /// <summary>
        /// These read the geofence provider live; OnGeofenceDataChanged raises their notifications
        /// when it reports a change.
        /// </summary>
        public bool IsNearPickup => geofenceProvider.IsNearPickup;

        public bool IsNearDestination => geofenceProvider.IsNearDestination;

        public bool ChecklistCompleted => checklistProvider.ChecklistCompleted(CurrentOrder);

        public bool OrderPhotosMissing => CurrentOrder?.OrderPhotosMissing ?? false;

        /// <summary>
        /// Backing field for ShowLoader; the setter raises a notification on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        private bool _showLoader;

        public bool ShowLoader
        {
            get
            {
                return _showLoader;
            }
            set
            {
                _showLoader = value;
                RaisePropertyChanged(() => ShowLoader);
            }
        }

        /// <summary>
        /// Runs on the UI thread. When the provider no longer has a current order, the screen goes
        /// back unless the held order is already DELIVERED, in which case it stays so the delivered
        /// flow can leave on its own. If the held order is also null, the status check throws, the
        /// catch absorbs it, and execution falls through to copying the provider's null order into
        /// CurrentOrder.
        /// </summary>
        private void OnNewOrderData(object sender, EventArgs eventArgs)
        {
            dispatcherAdapter.RunOnUiThread(() =>
            {
                if (ordersRefreshProvider.CurrentOrder == null)
                {
                    try
                    {
                        if(CurrentOrder.Status == OrderStatus.DELIVERED.ToString())
                        {
                            return;
                        }
                        navigationAdapter.GoBack();
                        return;
                    }
                    catch (NullReferenceException)
                    {
                    }
                }

                CurrentOrder = ordersRefreshProvider.CurrentOrder;
                RaisePropertyChanged(() => CurrentOrder);
                RaisePropertyChanged(() => AvailableDriverActionButtons);
                RaisePropertyChanged(() => ChecklistCompleted);
                RaisePropertyChanged(() => OrderPhotosMissing);
            });
        }

        /// <summary>
        /// Refreshes the proximity flags and the button list, since the list depends on
        /// IsNearPickup and IsNearDestination.
        /// </summary>
        private void OnGeofenceDataChanged(object sender, EventArgs e)
        {
            dispatcherAdapter.RunOnUiThread(() =>
            {
                RaisePropertyChanged(() => IsNearPickup);
                RaisePropertyChanged(() => IsNearDestination);
                RaisePropertyChanged(() => AvailableDriverActionButtons);
            });
        }

        /// <summary>
        /// Mirrors the geofence's destination-arrival request in the loader. When the request ends
        /// and the provider's order is now ARRIVED_DESTINATION, that order replaces the local one.
        /// </summary>
        private void OnRequestingArrivedDesitinationStatusChanged(object sender, bool duringRequest)
        {
            dispatcherAdapter.RunOnUiThread(() =>
            {
                ShowLoader = duringRequest;
                if (!duringRequest && ordersRefreshProvider.CurrentOrder?.StatusEnum == OrderStatus.ARRIVED_DESTINATION)
                {
                    CurrentOrder = ordersRefreshProvider.CurrentOrder;
                    RaisePropertyChanged(() => CurrentOrder);
                    RaisePropertyChanged(() => AvailableDriverActionButtons);
                }
            });
        }

        /// <summary>
        /// Same as the destination handler, but the provider's order is taken when either its
        /// current or its previous status is ARRIVED_PICKUP, so an order that has already moved
        /// past that status is still picked up.
        /// </summary>
        private void OnRequestingArrivedPickupStatusChanged(object sender, bool duringRequest)
        {
            dispatcherAdapter.RunOnUiThread(() =>
            {
                ShowLoader = duringRequest;
                if (!duringRequest)
                {
                    if (ordersRefreshProvider.CurrentOrder?.StatusEnum == OrderStatus.ARRIVED_PICKUP || ordersRefreshProvider.CurrentOrder?.PrevStatusEnum == OrderStatus.ARRIVED_PICKUP)
                    {
                        CurrentOrder = ordersRefreshProvider.CurrentOrder;
                        RaisePropertyChanged(() => CurrentOrder);
                        RaisePropertyChanged(() => AvailableDriverActionButtons);
                    }
                }
            });
        }
    }
}
