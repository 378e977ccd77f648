/*
 * Builds the one-line instruction shown to the driver for the current order and raises
 * OnHintChanged after every refresh. A refresh runs whenever new order data arrives or a location
 * fix is established. It reads the order's expected driver action, the geofence flags and the
 * checklist state. When the last location is known, it appends a formatted distance to the pickup
 * or destination hints. The geofence flags are read as they stand, so the hint reflects whatever
 * the geofence provider last computed.
 */
using System;
using Miretra.IAdapters;
using Miretra.Models.Driver.Enum;
using Miretra.Shared.Driver.Interfaces;
using Miretra.Shared.Interfaces;
using Miretra.Models.Api;

namespace Miretra.Shared.Driver.Classes
{
    public class DriverHintsProvider : IDriverHintsProvider
    {
        private readonly IOrdersRefreshProvider _ordersRefreshProvider;
        private readonly ILocationAdapter _locationAdapter;
        private readonly IDistanceManager _distanceManager;
        private readonly IGeofenceProvider _geofenceProvider;
        private readonly IChecklistProvider _checklistProvider;

        public event EventHandler<EventArgs> OnHintChanged;
        public string CurrentOrderHint { get; private set; }

        public DriverHintsProvider(IOrdersRefreshProvider ordersRefreshProvider, ILocationAdapter locationAdapter,
            IDistanceManager distanceManager, IGeofenceProvider geofenceProvider, IChecklistProvider checklistProvider)
        {
            _ordersRefreshProvider = ordersRefreshProvider;
            _locationAdapter = locationAdapter;
            _distanceManager = distanceManager;
            _geofenceProvider = geofenceProvider;
            _checklistProvider = checklistProvider;
            
            // Both triggers share the same refresh; the handlers ignore their arguments and
            // re-read state from the providers.
            _ordersRefreshProvider.OnNewData += (sender, args) =>
            {
                RefreshHint();
            };
            
            _locationAdapter.LocationEstablished += (sender, latLon) =>
            {
                RefreshHint();
            };
        }

        private void RefreshHint()
        {
            // Without a current order, the hint is cleared and listeners are still notified.
            if (_ordersRefreshProvider.CurrentOrder == null)
            {
                CurrentOrderHint = string.Empty;
                OnHintChanged?.Invoke(this, null);
                return;
            }

            var lastLocation = _locationAdapter.GetLastLocation();
            var pickupDistanceTextToAdd = string.Empty;
            var destinationDistanceTextToAdd = string.Empty;
            if (lastLocation != null)
            {
                // The nullable distance is multiplied by 1000 before formatting. A null result
                // stays null through the multiplication and leaves the suffix empty.
                var distanceToPickup = _distanceManager.CalculateDifference(lastLocation, _ordersRefreshProvider.CurrentOrder.From?.LocationPoint?.LatLon) * 1000;
                if (distanceToPickup != null)
                {
                    pickupDistanceTextToAdd = " (" + _distanceManager.FormatDistance(distanceToPickup, "NA") + ")";
                }

                var distanceToDestination = _distanceManager.CalculateDifference(lastLocation, _ordersRefreshProvider.CurrentOrder.To?.LocationPoint?.LatLon) * 1000;
                if (distanceToDestination != null)
                {
                    destinationDistanceTextToAdd = " (" + _distanceManager.FormatDistance(distanceToDestination, "NA") + ")";
                }
            }
            // Branch order sets precedence because the proximity checks come first. For example,
            // WaitingForVendors away from the pickup yields the go-to-pickup hint, and at the
            // pickup with an unfinished checklist it yields the checklist hint. Only once the
            // checklist is done does it reach the pickup hint further down.
            var expectedAction = _ordersRefreshProvider.CurrentOrder?.DriverExpectedAction;
            if ((expectedAction == OrderDriverAction.AskForVendors || expectedAction == OrderDriverAction.WaitingForVendors) &&
                !_geofenceProvider.IsNearPickup)
            {
                CurrentOrderHint = AppResources.Main_GoToPickupHint + pickupDistanceTextToAdd;
            }
            else if (expectedAction == OrderDriverAction.GoToDestination && !_geofenceProvider.IsNearDestination)
            {
                CurrentOrderHint = AppResources.Main_GoToCustomerHint + destinationDistanceTextToAdd;
            }
            else if (expectedAction == OrderDriverAction.WaitingForVendors && !_checklistProvider.ChecklistCompleted(_ordersRefreshProvider.CurrentOrder))
            {
                CurrentOrderHint = AppResources.Main_CompleteChecklistHint;
            }
            else if ((expectedAction == OrderDriverAction.TaskPickup || expectedAction == OrderDriverAction.GoToDestination) &&
                     _ordersRefreshProvider.CurrentOrder.OrderPhotosMissing)
            {
                // For GoToDestination, the photo reminder appears only once the driver is near the
                // destination, since the distance branch above wins otherwise. TaskPickup reaches
                // it at any distance.
                CurrentOrderHint = AppResources.Main_AddOrderPhotosHint;
            }
            else if (expectedAction == OrderDriverAction.ShowOrder)
            {
                CurrentOrderHint = AppResources.Main_ShowOrderHint;
            }
            else if (expectedAction == OrderDriverAction.GoAndPickVendors)
            {
                CurrentOrderHint = AppResources.Main_GoToPickupHint + pickupDistanceTextToAdd;
            }
            else if (expectedAction == OrderDriverAction.AskForVendors)
            {
                CurrentOrderHint = AppResources.Main_GoToPickupHint + pickupDistanceTextToAdd;
            }
            else if (expectedAction == OrderDriverAction.WaitingForVendors)
            {
                CurrentOrderHint = AppResources.Main_PickupTheOrderHint;
            }
            else if (expectedAction == OrderDriverAction.TaskPickup)
            {
                CurrentOrderHint = AppResources.Main_GoToCustomerHint + destinationDistanceTextToAdd;
            }
            else if (expectedAction == OrderDriverAction.GoToDestination)
            {
                CurrentOrderHint = AppResources.Main_GoToCustomerHint + destinationDistanceTextToAdd;
            }
            else if (expectedAction == OrderDriverAction.DeliverToCustomer)
            {
                CurrentOrderHint = AppResources.Main_GiveTheOrderToTheCustomerHint;
            }
            else if (expectedAction == OrderDriverAction.NotForNow)
            {
                CurrentOrderHint = AppResources.Main_OrderOnHoldHint;
            }

            // If no branch matches, the previous hint text is kept, but the event is still raised.
            OnHintChanged?.Invoke(this, null);
        }
    }
}
