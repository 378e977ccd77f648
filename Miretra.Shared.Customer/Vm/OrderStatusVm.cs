/*
 * Drives the order-tracking page. On navigation it takes the order handed over through
 * ExposedOrder and opens a real-time hub connection for the customer. It then loads the order from
 * the API and maps it onto bindable properties such as step, map positions, scheduled date and
 * estimated time. Hub messages "updateOrderStatus" and "updateDriverLocation" patch the order and
 * the driver marker on the UI thread, and a background chain refetches the order every 60 seconds
 * to recompute the estimated time. The flags _started and _startedRefreshExpectedDeliveryTime
 * block re-entry, and cancellation sources recreated on each navigation stop that chain when the
 * page is left.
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
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HubConnection = Microsoft.AspNetCore.SignalR.Client.HubConnection;
using Order = Miretra.Models.Customer.Order;
using OrderStatus = Miretra.Models.Enums.OrderStatus;

namespace Miretra.Shared.Customer.Vm
{
    /// <summary>
    /// ViewModelBase supplies RaisePropertyChanged, which every notifying setter below calls with a
    /// property expression.
    /// </summary>
    public class OrderStatusVm : ViewModelBase
    {
        private readonly IApiManager _apiManager;
        private readonly INavigationAdapter _navigationAdapter;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IDialogAdapter _dialogAdapter;
        private readonly IOrderStatusHelper _orderStatusHelper;
        private readonly IHttpHelper _httpHelper;
        private readonly IDispatcherAdapter _dispatcherAdapter;
        private readonly IHubsConnectionsHelper _hubsConnectionsHelper;
        /// <summary>
        /// Replaced with a new source on every navigation to the page; CancelTasks cancels it
        /// together with the refresh source.
        /// </summary>
        private CancellationTokenSource _ctsGetDriverPosition;
        /// <summary>
        /// Its token is passed to the refresh chain, and the chain also rereads this field before
        /// each new round, so the newest source controls the continuing chain.
        /// </summary>
        private CancellationTokenSource _ctsRefreshExpectedDeliveryTime;
        private bool _loaderVisible;
        private OrderStatus _status;
        private int _step;
        private string _estimatedTime;
        private Order _order;
        private Tuple<double, double> _routeStartMapPosition;
        private Tuple<double, double> _routeEndMapPosition;
        private Tuple<double, double> _driverMapPosition;
        private string _vendorCategory;
        /// <summary>
        /// Guards GetOrderDetails: after a completed load it stays true until OnNavigatedFrom or a
        /// timeout retry clears it, so later calls in between return at once.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Set while one round of the refresh chain is fetching, so an overlapping call returns
        /// instead of fetching twice.
        /// </summary>
        private bool _startedRefreshExpectedDeliveryTime;
        private DateTime? _scheduledDateTime;

        private Order _exposedOrder;
        /// <summary>
        /// Reading returns the stored order and clears it, so the handoff is consumed once; a
        /// second read gives null.
        /// </summary>
        public Order ExposedOrder
        {
            get
            {
                var res = _exposedOrder;
                _exposedOrder = null;
                return res;
            }
            set => _exposedOrder = value;
        }


        public OrderStatusVm(IApiManager apiManager, INavigationAdapter navigationAdapter, ICustomerAppVariables appVariables, IDialogAdapter dialogAdapter, IOrderStatusHelper orderStatusHelper, IHttpHelper httpHelper, IDispatcherAdapter dispatcherAdapter, IHubsConnectionsHelper hubsConnectionsHelper)
        {
            _apiManager = apiManager;
            _navigationAdapter = navigationAdapter;
            _appVariables = appVariables;
            _dialogAdapter = dialogAdapter;
            _orderStatusHelper = orderStatusHelper;
            _httpHelper = httpHelper;
            _dispatcherAdapter = dispatcherAdapter;
            _hubsConnectionsHelper = hubsConnectionsHelper;
        }

        #region Lifecycle

        /// <summary>
        /// Entry point for a fresh navigation to the page. The refresh chain started at the end is
        /// not awaited, so a cancellation exception it throws stays inside its task.
        /// </summary>
        public async Task OnNewPageNavigatedTo()
        {
            // reset pages backstack if OrderStatus page exist
            if (_navigationAdapter.Backstack.Contains(PageName.OrderStatus))
            {
                // Pops until one entry remains; a stack of three entries is popped twice.
                while (_navigationAdapter.Backstack.Count != 1)
                    _navigationAdapter.PopTopFromBackstack();
            }

            // Clears the previous order's markers and estimate so they are not shown while the new
            // order loads.
            RouteEndMapPosition = RouteStartMapPosition = null;
            DriverMapPosition = null;

            EstimatedTime = null;

            // exposed order will be a temporary order object with only id and status fields set.
            _order = ExposedOrder;

            _ctsGetDriverPosition = new CancellationTokenSource();
            _ctsRefreshExpectedDeliveryTime = new CancellationTokenSource();

            LoaderVisible = true;

            await SubscribeRealTimeOrderChanges();

            await GetOrderDetails();

            LoaderVisible = false;

            // refresh expected delivery time in the background
            RefreshExpectedDeliveryTimeInLoop(_ctsRefreshExpectedDeliveryTime.Token);
        }

        /// <summary>
        /// Entry point when returning to the page. GetOrderDetails can run again here because
        /// OnNavigatedFrom cleared _started.
        /// </summary>
        public async Task OnNavigatedTo()
        {
            // refresh order details if not refreshed yet
            if (_order != null)
            {
                LoaderVisible = true;

                await SubscribeRealTimeOrderChanges();

                await GetOrderDetails();

                LoaderVisible = false;
            }

            // New sources replace the ones already cancelled by OnNavigatedFrom or CancelTasks,
            // whose tokens would otherwise end the new chain at its first check.
            _ctsGetDriverPosition = new CancellationTokenSource();
            _ctsRefreshExpectedDeliveryTime = new CancellationTokenSource();

            // refresh expected delivery time in the background
            RefreshExpectedDeliveryTimeInLoop(_ctsRefreshExpectedDeliveryTime.Token);
        }

        /// <summary>
        /// Clearing _started makes a detail request still in flight discard its response, and
        /// clearing the loop flag lets the next navigation start a new chain.
        /// </summary>
        public void OnNavigatedFrom()
        {
            _started = false;
            _startedRefreshExpectedDeliveryTime = false;
            _ctsRefreshExpectedDeliveryTime?.Cancel();
        }

        public TimeSpan LoopDelayGetDriverPosition => TimeSpan.FromSeconds(3);

        /// <summary>
        /// Pause between two rounds of RefreshExpectedDeliveryTimeInLoop.
        /// </summary>
        public TimeSpan LoopDelayExpectedDeliveryTime => TimeSpan.FromSeconds(60);
        /// <summary>
        /// Kept across navigations, so a connection that is still connected is reused instead of
        /// rebuilt.
        /// </summary>
        private HubConnection hubConnection;
        private bool connectionStarted;

        /// <summary>
        /// Reuses the hub connection while it is connected. Otherwise it requests hub service
        /// details for this customer, builds a WebSockets connection with the returned URL and
        /// token, and opens it through the helper. It then re-registers the status handler.
        /// </summary>
        private async Task SubscribeRealTimeOrderChanges()
        {

            if (hubConnection != null)
            {
                // connectionStarted is recomputed from the live state each time, so a dropped
                // connection leads to a rebuild below.
                if (hubConnection.State == Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected)
                    connectionStarted = true;
                else
                    connectionStarted = false;
            }


            if (!connectionStarted)
            {
                var response = await _apiManager.GetHubService("customer_" + _appVariables.User.UserId, true);
                // A failed request or an empty URL or token leaves connectionStarted false, so no
                // handler is registered and the page relies on the polling chain.
                if (response.Success && !string.IsNullOrEmpty(response.Content.ServiceUrl) && !string.IsNullOrEmpty(response.Content.AccessToken))
                {
                    hubConnection = new HubConnectionBuilder()
                    .WithUrl(response.Content.ServiceUrl, HttpTransportType.WebSockets, options=> {
                        // The captured token is returned every time the client asks for one; it is
                        // not fetched again.
                        options.AccessTokenProvider = () => Task.FromResult(response.Content.AccessToken);
                    })
                    .AddNewtonsoftJsonProtocol()
                    .Build();


                    connectionStarted = await _hubsConnectionsHelper.OpenHubConnection(hubConnection, response.Content);
                }
            }
            if (connectionStarted)
                {

                    if (hubConnection.State == Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected)
                    {
                        try
                        {
                            // SignalR keeps every handler registered with On, so removing first
                            // stops repeated subscriptions from running the update once per
                            // registration.
                            hubConnection.Remove("updateOrderStatus");
                            hubConnection.On<Dictionary<string, string>>("updateOrderStatus", orderDetails =>
                            {
                                // Hub callbacks arrive off the UI thread; bound properties and
                                // _order are touched only after marshalling.
                                _dispatcherAdapter.RunOnUiThread(async () =>
                                {
                                    // Messages for other orders are ignored. The dictionary must
                                    // contain "orderId" and "status", or the indexer throws.
                                    if (_order.Id == orderDetails["orderId"])
                                    {
                                        // The status is patched locally first. GetOrderDetails
                                        // returns at once while _started is still set, and
                                        // RefreshOrderInfo then redraws from the patched _order,
                                        // so the pushed status shows either way.
                                        _order.Status = orderDetails["status"];
                                        await GetOrderDetails();
                                        await RefreshOrderInfo();
                                    }
                                });
                            });
                        }
                        catch(Exception ex)
                        {

                        }
                    }
                    else
                        connectionStarted = false;
                }
        }

        /// <summary>
        /// Loads the order once per page visit and passes it to RefreshOrderInfo. A Canceled order
        /// or the not-found text leaves the current order and view unchanged. A timeout retries for
        /// as long as each call times out, and any other failure leaves the page after generic
        /// handling.
        /// </summary>
        private async Task GetOrderDetails()
        {
            if (_started)
                return;

            _started = true;

            var response = await _apiManager.GetOrderDetails(_appVariables.User.Id, _order.Id, withMapUrls: false);
            // OnNavigatedFrom during the await clears the flag, and the late response is dropped
            // here.
            if (!_started)
                return;

            if (response.Success)
            {
                if (response.Content?.StatusEnum == OrderStatus.Canceled || (response.RawContent != null && response.RawContent.Contains("Orders not found for user")))
                {
                    // this shouldn't happen though !!
                }

                else
                {
                    _order = response.Content;
                    await RefreshOrderInfo();
                }

            }
            else if (response.Code == System.Net.HttpStatusCode.NotFound && response.RawContent != null && response.RawContent.Contains($"Order {_order.Id} not found for user"))
            {
                // this could happen if user lost network when order got deleted..
            }
            else if (response.FailureReason == RequestFailureReason.Timeout)
            {
                // The flag must be cleared first, or the recursive call would return at once on
                // the guard.
                _started = false;
                await GetOrderDetails();
            }
            else
            {
                // Before leaving, the connection is closed only if it is still connected, and both
                // background sources are cancelled.
                await _httpHelper.HandleBasicFailures(response);
                if (hubConnection?.State == Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected)
                        await _hubsConnectionsHelper.CloseHubConnection(hubConnection);
                CancelTasks();
                _navigationAdapter.GoBack();
            }

        }

        /// <summary>
        /// Maps _order onto the bound properties in this order: header, then status (a closed or
        /// removed order ends the page here), then driver tracking, then the estimate.
        /// </summary>
        private async Task RefreshOrderInfo()
        {
            #region Header

            VendorCategory = _order.VendorCategoryId;

            // A missing coordinate keeps the previous marker, which is null after
            // OnNewPageNavigatedTo cleared it.
            if (_order.From.LocationPoint.LatLon != null)
                RouteStartMapPosition = new Tuple<double, double>(_order.From.LocationPoint.LatLon.Lat, _order.From.LocationPoint.LatLon.Lon);

            if (_order.To.LocationPoint.LatLon != null)
                RouteEndMapPosition = new Tuple<double, double>(_order.To.LocationPoint.LatLon.Lat, _order.To.LocationPoint.LatLon.Lon);

            #endregion

            #region Status

            Status = _order.StatusEnum;

            // The step index drives the progress display and picks the estimate branch below; any
            // step other than the five listed gives -1.
            var orderStep = _orderStatusHelper.OrderStatusToStep(_order.StatusEnum);

            if (orderStep == OrderStep.PendingApproval)
                Step = 0;
            else if (orderStep == OrderStep.AwaitingAssignment)
                Step = 1;
            else if (orderStep == OrderStep.Assigned)
                Step = 2;
            else if (orderStep == OrderStep.InRoute)
                Step = 3;
            else if (orderStep == OrderStep.Arriving)
                Step = 4;
            else
                Step = -1;

            // The scheduled time is shown only for OnHold and Preparing and is cleared for every
            // other status.
            if (_order.StatusEnum == OrderStatus.OnHold || _order.StatusEnum == OrderStatus.Preparing)
                ScheduledDateTime = _order.ScheduleDeliveryAt?.DateTime;
            else
                ScheduledDateTime = null;

            // if order closed or rejected half or fully show the alert message with the reject reason

            if (_order.StatusEnum == OrderStatus.Closed)
            {
                // Marks the matching entry in the user's cached order list as closed. Assigning
                // User to itself then runs its setter again after this in-place change.
                var userOrder = _appVariables.User.OrderList.FirstOrDefault(order => order.Id == _order.Id);
                if (userOrder != null)
                {
                    userOrder.Status = OrderStatus.Closed.ToString();
                    _appVariables.User = _appVariables.User;
                }
                // The vendor note is appended on a new line when present. Returning after GoBack
                // skips the driver and estimate sections.
                await _dialogAdapter.Show(AppResources.OrderStatus_OrderClosedTitle, AppResources.OrderStatus_OrderClosedContent + (_order?.VendorNote != null ? "\n" + _order.VendorNote : string.Empty), AppResources.Ok);
                CancelTasks();
                _navigationAdapter.GoBack();
                return;
            }

            else if (orderStep == OrderStep.Removed)
            {
                // Same dialog pattern for every status the helper maps to the Removed step.
                await _dialogAdapter.Show(AppResources.OrderStatus_RejectedOrCanceledTitle, AppResources.OrderStatus_RejectedOrCanceledContent + (_order?.VendorNote != null ? "\n" + _order?.VendorNote : string.Empty), AppResources.Ok);
                CancelTasks();
                _navigationAdapter.GoBack();
                return;
            }

            #endregion

            

            #region Driver

            // Driver position 
            if (!string.IsNullOrEmpty(_order.CustomerDeliveryRoute))
            {
                // CustomerDeliveryRoute is an auto-property with no notification, so the change is
                // raised explicitly here and in the else branch.
                CustomerDeliveryRoute = _order.CustomerDeliveryRoute;
                RaisePropertyChanged(() => CustomerDeliveryRoute);
                // Live driver positions are subscribed only when a driver is assigned and the
                // status is DriverAccepted, DriverArriving or DriverReceived.
                if (_order.DriverId != null && ( _order.StatusEnum == OrderStatus.DriverAccepted || _order.StatusEnum==OrderStatus.DriverArriving || _order.StatusEnum == OrderStatus.DriverReceived))
                {
                    try
                    {
                        // Removed before adding again so that repeated refreshes keep a single
                        // location handler.
                        hubConnection.Remove("updateDriverLocation");
                        hubConnection.On<DriverPosition>("updateDriverLocation", driverPosition =>
                        {
                            _dispatcherAdapter.RunOnUiThread(() =>
                            {
                                if (_order.Id == driverPosition.OrderId)
                                {
                                    // Stored as (latitude, longitude), the same order as the route
                                    // markers; positions for other orders are ignored.
                                    DriverMapPosition = new Tuple<double, double>(driverPosition.Location.Lat, driverPosition.Location.Lng);
                                }
                            });
                        });
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            else
            {
                CustomerDeliveryRoute = null;
                RaisePropertyChanged(() => CustomerDeliveryRoute);
            }
            #endregion

            if (_order.CustomerEstimatedDeliveryTime.HasValue)
            {
                if (_order.CustomerEstimatedDeliveryTime.HasValue)
                {
                    // The delivery estimate plus preparation time, which counts as 0 when absent.
                    // For example, 25 + 15 = 40 minutes.
                    var minutes = _order.CustomerEstimatedDeliveryTime.Value + _order.EstimatedPreparationTime.GetValueOrDefault();
                    if (minutes != 0)
                    {
                        // Before delivery starts, the absolute time is shown. For example, created
                        // at 12:10 plus 40 minutes gives "12:50". InvariantCulture fixes ":" as
                        // the separator.
                        if (Step < 3)
                        {

                            var routeEstimatedDateTime = _order.CreatedAt.Add(TimeSpan.FromMinutes(minutes));
                            // in - route

                            EstimatedTime = routeEstimatedDateTime.ToString("HH:mm", CultureInfo.InvariantCulture);
                        }
                        else if (Step == 3)
                        {
                            // In delivery, the arrival time counts from the start of delivery with
                            // the delivery estimate only, or falls back to creation time plus the
                            // full total. Started at 12:30 with 25 minutes gives 12:55; at
                            // 12:41:30 that leaves 13.5 minutes, which the cast truncates to 13.
                            var estimatedArrival = _order.DeliveryStartedAt.HasValue ? _order.DeliveryStartedAt.Value.LocalDateTime.Add(TimeSpan.FromMinutes(_order.CustomerEstimatedDeliveryTime.Value)) : _order.CreatedAt.Add(TimeSpan.FromMinutes(minutes));
                            var minutesLeft = (int)estimatedArrival.Subtract(DateTime.Now).TotalMinutes;
                            // incoming / arriving

                            EstimatedTime = minutesLeft > 0 ? $"{minutesLeft} {AppResources.Min}" : AppResources.OrderStatus_Arriving.ToUpper();
                        }

                        else if (Step == 4)
                        {
                            // When Step is -1, no branch matches and the previous estimate stays;
                            // a total of 0 minutes clears it.
                            EstimatedTime = AppResources.OrderStatus_Arriving.ToUpper();
                        }
                    }
                    else
                    {
                        EstimatedTime = null;
                    }
                }
            }
            else
            {
                EstimatedTime = null;
            }
        }

        /// <summary>
        /// One round fetches the order, replaces _order and recomputes only the estimate, using the
        /// Step set by the last RefreshOrderInfo. It then waits and starts the next round. A
        /// cancelled token makes ThrowIfCancellationRequested end the chain at the next check, at
        /// the latest after the delay.
        /// </summary>
        private async Task RefreshExpectedDeliveryTimeInLoop(CancellationToken cancellationToken)
        {
            if (_startedRefreshExpectedDeliveryTime)
                return;

            _startedRefreshExpectedDeliveryTime = true;

            cancellationToken.ThrowIfCancellationRequested();

            var response = await _apiManager.GetOrderDetails(_appVariables.User.Id, _order.Id, withMapUrls: false);
            // A failed fetch, a Canceled order or the not-found text leaves _order and the
            // estimate untouched, but the chain still continues.
            if (response.Success && response.Content?.StatusEnum != OrderStatus.Canceled && (response.RawContent == null || !response.RawContent.Contains("Orders not found for user")))
            {
                _order = response.Content;
                cancellationToken.ThrowIfCancellationRequested();

                if (_order.CustomerEstimatedDeliveryTime.HasValue)
                {
                    if (_order.CustomerEstimatedDeliveryTime.HasValue)
                    {
                        var minutes = _order.CustomerEstimatedDeliveryTime.Value + _order.EstimatedPreparationTime.GetValueOrDefault();
                        if (minutes != 0)
                        {
                            if (Step < 3)
                            {
                                var routeEstimatedDateTime = _order.CreatedAt.Add(TimeSpan.FromMinutes(minutes));
                                // in-route
                                EstimatedTime = routeEstimatedDateTime.ToString("HH:mm", CultureInfo.InvariantCulture);
                            }

                            else if (Step == 3)
                            {
                                var estimatedArrival = _order.DeliveryStartedAt.HasValue ? _order.DeliveryStartedAt.Value.LocalDateTime.Add(TimeSpan.FromMinutes(_order.CustomerEstimatedDeliveryTime.Value)) : _order.CreatedAt.Add(TimeSpan.FromMinutes(minutes));
                                var minutesLeft = (int)estimatedArrival.Subtract(DateTime.Now).TotalMinutes;
                                // incoming / arriving
                                EstimatedTime = minutesLeft > 0 ? $"{minutesLeft} {AppResources.Min}" : AppResources.OrderStatus_Arriving.ToUpper();
                            }

                            else if (Step == 4)
                            {
                                EstimatedTime = AppResources.OrderStatus_Arriving.ToUpper();
                            }
                        }
                        else
                        {
                            EstimatedTime = null;
                        }
                    }
                }
                else
                {
                    EstimatedTime = null;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Cleared before the delay so that the next round is not blocked by its own guard.
            _startedRefreshExpectedDeliveryTime = false;

            await Task.Delay(LoopDelayExpectedDeliveryTime);

            cancellationToken.ThrowIfCancellationRequested();

            // Uses the field's current token rather than the parameter, so sources recreated by a
            // later navigation govern the next round.
            await RefreshExpectedDeliveryTimeInLoop(_ctsRefreshExpectedDeliveryTime.Token);
        }

        #endregion

        #region Data binding

        /// <summary>
        /// Has no change notification; RefreshOrderInfo raises it itself after each assignment.
        /// </summary>
        public string CustomerDeliveryRoute { get; set; }
        public Tuple<double, double> RouteStartMapPosition
        {
            get => _routeStartMapPosition;
            set
            {
                _routeStartMapPosition = value;
                RaisePropertyChanged(() => RouteStartMapPosition);
            }
        }

        public Tuple<double, double> RouteEndMapPosition
        {
            get => _routeEndMapPosition;
            set
            {
                _routeEndMapPosition = value;
                RaisePropertyChanged(() => RouteEndMapPosition);
            }
        }

        public bool IfMapReady { get; set; }

        public string VendorCategory
        {
            get => _vendorCategory;
            set
            {
                _vendorCategory = value;
                RaisePropertyChanged(() => VendorCategory);
            }
        }

        public Tuple<double, double> DriverMapPosition
        {

            get => _driverMapPosition;
            set
            {
                _driverMapPosition = value;
                RaisePropertyChanged(() => DriverMapPosition);


            }
        }

        public bool LoaderVisible
        {
            get => _loaderVisible;
            set
            {
                _loaderVisible = value;
                RaisePropertyChanged(() => LoaderVisible);
            }
        }

        public OrderStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                RaisePropertyChanged(() => Status);
                // Also raises RouteStartMapPosition, so the view re-reads the start marker on
                // every status change.
                RaisePropertyChanged(() => RouteStartMapPosition);
            }
        }

        public DateTime? ScheduledDateTime
        {
            get => _scheduledDateTime;
            set
            {
                _scheduledDateTime = value;
                RaisePropertyChanged(() => ScheduledDateTime);
            }
        }

        public int Step
        {
            get => _step;
            set
            {
                _step = value;
                RaisePropertyChanged(() => Step);
            }
        }

        public string EstimatedTime
        {
            get => _estimatedTime;
            set
            {
                _estimatedTime = value;
                RaisePropertyChanged(() => EstimatedTime);
            }
        }

        public string SupportPhone
        {
            // Read straight from the app variables without notification.
            get => _appVariables.MiretraSupportPhone;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read builds a new command. It cancels background work, closes the hub, hands the
        /// order to the target view model through the default SimpleIoc container before
        /// navigating, and then navigates.
        /// </summary>
        public RelayCommand GoToCustomerCareCommand
        {
            get => new RelayCommand(async () =>
            {
                CancelTasks();
                await _hubsConnectionsHelper.CloseHubConnection(hubConnection);
                SimpleIoc.Default.GetInstance<CustomerCareVm>().ExposedOrder = _order;
                _navigationAdapter.Navigate(PageName.Help);
            });
        }
        public RelayCommand GoToDetailsCommand
        {
            // Same sequence as the customer care command, handing the order to OrderDetailsVm.
            get => new RelayCommand(async () =>
            {
                CancelTasks();
                await _hubsConnectionsHelper.CloseHubConnection(hubConnection);
                SimpleIoc.Default.GetInstance<OrderDetailsVm>().ExposedOrder = _order;
                _navigationAdapter.Navigate(PageName.OrderDetails);
            });
        }

        public RelayCommand GoBackCommand
        {
            // Cancels and closes the hub before going back, so nothing keeps updating this page's
            // properties afterwards.
            get => new RelayCommand(async () =>
            {
                CancelTasks();
                await _hubsConnectionsHelper.CloseHubConnection(hubConnection);
                _navigationAdapter.GoBack();
            });
        }

        /// <summary>
        /// Expects both sources to exist, which holds once either navigation hook has run.
        /// Cancelling stops the refresh chain at its next check.
        /// </summary>
        private void CancelTasks()
        {
            _ctsGetDriverPosition.Cancel();
            _ctsRefreshExpectedDeliveryTime.Cancel();
        }

        #endregion
    }
}
