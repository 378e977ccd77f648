/*
 * Reports whether the driver is near pickup or destination, and holds two settable arrived-request
 * flags, each with its own bool-carrying change event.
 */
using System;

namespace Miretra.Shared.Driver.Interfaces
{
    public interface IGeofenceProvider
    {
        event EventHandler<EventArgs> OnDataChanged;

        bool IsNearPickup { get; }
        bool IsNearDestination { get; }

        event EventHandler<bool> OnRequestingArrivedPickupStatusChanged;
        bool RequestingArrivedPickup { get; set; }

        event EventHandler<bool> OnRequestingArrivedDesitinationStatusChanged;
        bool RequestingArrivedDestination { get; set; }
    }
}
