/*
 * Tracks whether the driver's last location is within range of the current order's pickup or
 * destination and, on arrival, reports the matching order status to the API. Each new order data
 * or location fix recomputes both flags and raises OnDataChanged, then may send one status update.
 * The status is changed locally first, then sent, and put back if the call fails. The Requesting
 * flags and their events let listeners show progress and stop overlapping requests for the same
 * arrival.
 */
using System;
using Miretra.IAdapters;
using Miretra.Models.Driver.Enum;
using Miretra.Shared.Driver.Interfaces;
using Miretra.Shared.Interfaces;
using Miretra.Models.Api;
using System.Threading.Tasks;
using Miretra.Models.Enums;
using OrderStatus = Miretra.Models.Enums.OrderStatus;

namespace Miretra.Shared.Driver.Classes
{
    public class GeofenceProvider : IGeofenceProvider
    {
        private readonly IOrdersRefreshProvider _ordersRefreshProvider;
        private readonly ILocationAdapter _locationAdapter;
        private readonly IDistanceManager _distanceManager;
        private readonly IApiManager _apiManager;
        private readonly IDriverAppVariables _appVariables;

        #region GeofenceVariables

        /// <summary>
        /// Distances are in meters; the pickup radius is wider than the destination radius.
        /// </summary>
        private const double PickupAccuracy = 100; //meters
        private const double DestinationAccuracy = 50; //meters

        #endregion

        public event EventHandler<EventArgs> OnDataChanged;
        public bool IsNearPickup { get; private set; }
        public bool IsNearDestination { get; private set; }

        public event EventHandler<bool> OnRequestingArrivedPickupStatusChanged;
        public bool RequestingArrivedPickup { get; set; }
        public event EventHandler<bool> OnRequestingArrivedDesitinationStatusChanged;
        public bool RequestingArrivedDestination { get; set; }

        public GeofenceProvider(IOrdersRefreshProvider ordersRefreshProvider, 
            ILocationAdapter locationAdapter, IDistanceManager distanceManager,
            IApiManager apiManager, IDriverAppVariables appVariables)
        {
            _ordersRefreshProvider = ordersRefreshProvider;
            _locationAdapter = locationAdapter;
            _distanceManager = distanceManager;
            _apiManager = apiManager;
            _appVariables = appVariables;

            _ordersRefreshProvider.OnNewData += async (sender, args) =>
            {
                await RefreshGeofenceData();
            };
            
            _locationAdapter.LocationEstablished += async (sender, latLon) =>
            {
                await RefreshGeofenceData();
            };
        }

        private async Task RefreshGeofenceData()
        {
            if (_ordersRefreshProvider.CurrentOrder == null)
            {
                IsNearPickup = false;
                IsNearDestination = false;
                OnDataChanged?.Invoke(this, null);
                return;
            }

            var lastLocation = _locationAdapter.GetLastLocation();
            var distanceToPickup = _distanceManager.CalculateDifference(lastLocation, _ordersRefreshProvider.CurrentOrder?.From?.LocationPoint?.LatLon) * 1000;
            // The comparison is lifted over a nullable distance. A missing location or missing
            // coordinates give null, which makes the flag false.
            IsNearPickup = distanceToPickup < PickupAccuracy;
            var distanceToDestination = _distanceManager.CalculateDifference(lastLocation, _ordersRefreshProvider.CurrentOrder?.To?.LocationPoint?.LatLon) * 1000;
            IsNearDestination = distanceToDestination < DestinationAccuracy;
            OnDataChanged?.Invoke(this, null);

            var status = _ordersRefreshProvider.CurrentOrder?.StatusEnum;
            var prevStatus = _ordersRefreshProvider.CurrentOrder?.PrevStatusEnum;
            // This fires only while the order is heading to or at the vendor's store, the previous
            // status is not already arrived-to-store, and no pickup request is running. For
            // example, status DriverOnTheWayToStore within 100 m triggers one update.
            if ((status == OrderStatus.DriverOnTheWayToStore || status == OrderStatus.DeliveryArrivedAtVendorsStore || status == OrderStatus.DeliveryArrivedAtVendorsStore2) &&
                status != OrderStatus.DriverArrivedToStore && prevStatus != OrderStatus.DriverArrivedToStore && IsNearPickup && !RequestingArrivedPickup)
            {
                if (RequestingArrivedPickup) return;
                // The flag is raised before the await, so refreshes triggered by further location
                // events while the request is pending skip this branch.
                RequestingArrivedPickup = true;
                OnRequestingArrivedPickupStatusChanged?.Invoke(this, true);
                // The order reference is captured so that a failure restores the status on this
                // same object, even if CurrentOrder has been replaced during the request.
                var order = _ordersRefreshProvider.CurrentOrder;
                var currentStatus = _ordersRefreshProvider.CurrentOrder.Status;
                _ordersRefreshProvider.CurrentOrder.Status = OrderStatus.DriverArrivedToStore.ToString();
                var result = await _apiManager.UpdateOrderStatus(_ordersRefreshProvider.CurrentOrder,
                    _appVariables.User.Id, true);
                if (!result.Success)
                {
                    order.Status = currentStatus;
                }
                // The flag is cleared whatever the outcome, so a failed update is tried again on
                // the next refresh while the conditions still hold.
                RequestingArrivedPickup = false;
                OnRequestingArrivedPickupStatusChanged?.Invoke(this, false);
            }
            else if (status == OrderStatus.DeliveryArrivedAtCustomer && IsNearDestination && !RequestingArrivedDestination)
            {
                if (RequestingArrivedDestination) return;
                // Same optimistic update for the destination: a DeliveryArrivedAtCustomer order
                // within 50 m is moved to DriverArrivedToDestination, with its own flag and event.
                RequestingArrivedDestination = true;
                OnRequestingArrivedDesitinationStatusChanged?.Invoke(this, true);
                var order = _ordersRefreshProvider.CurrentOrder;
                var currentStatus = _ordersRefreshProvider.CurrentOrder.Status;
                _ordersRefreshProvider.CurrentOrder.Status = OrderStatus.DriverArrivedToDestination.ToString();
                var result = await _apiManager.UpdateOrderStatus(_ordersRefreshProvider.CurrentOrder,
                    _appVariables.User.Id, true);
                if (!result.Success)
                {
                    order.Status = currentStatus;
                }
                RequestingArrivedDestination = false;
                OnRequestingArrivedDesitinationStatusChanged?.Invoke(this, false);
            }
        }
    }
}
