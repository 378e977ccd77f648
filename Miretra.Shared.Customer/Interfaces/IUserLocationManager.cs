/*
 * Controls location updates: Start and Stop, a Started flag, a settable UpdateInterval, and
 * LocationChanged delivering each Location.
 */
using System;
using Miretra.Models.Customer;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface IUserLocationManager
    {
        bool Started { get; }

        void StartUpdates();

        void StopUpdates();

        event EventHandler <Location> LocationChanged;

        TimeSpan UpdateInterval { get; set; }
    }
}
