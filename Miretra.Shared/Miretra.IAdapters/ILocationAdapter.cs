/*
 * Contract for platform location: checking and asking for permissions, starting or stopping a
 * search whose found LatLon arrives through LocationEstablished, and reading the last location.
 */
using System;
using System.Threading.Tasks;
using Miretra.Models;

namespace Miretra.IAdapters
{
    public interface ILocationAdapter
    {
        event EventHandler<LatLon> LocationEstablished;

        bool HasLocationPermissions { get; }

        bool Started { get; }

        double AcceptableAccuracy { get; set; }

        bool StopAfterEstablished { get; set; }

        Task<bool> GetLocationPermissions();

        LatLon GetLastLocation();

        void StartSearchingForLocation();

        void StopSearchingForLocation();
    }
}
