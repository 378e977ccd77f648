/*
 * Repeatedly turns the device position into an address Location and publishes it. StartUpdates
 * begins a one-fix GPS search. When a fix arrives, it is sent to the server for logged-in users,
 * then matched to a saved location within 200 m, or else sent to the API for an address. The
 * result becomes the user's CurrentAddress and is raised through LocationChanged. A timer for
 * UpdateInterval then starts the next search, so the cycle repeats until StopUpdates clears
 * Started, which every callback checks.
 */
using System;
using System.Linq;
using Miretra.IAdapters;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Helpers;
using Miretra.Shared.Classes;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Customer.Classes
{
    public class UserLocationManager : IUserLocationManager
    {
        private readonly ILocationAdapter _locationAdapter;
        private readonly IApiManager _apiManager;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IDistanceManager _distanceManager;
        /// <summary>
        /// Set to true only after an API address has been handled; a saved-location match leaves it
        /// false.
        /// </summary>
        private bool LocationGot;
        private Timer _timer;
        /// <summary>
        /// This radius is in meters and is compared with the calculated distance multiplied by 1000
        /// in FindNearSavedLocation.
        /// </summary>
        private int _savedPlaceRadius = 200;

        public UserLocationManager(ILocationAdapter locationAdapter, IApiManager apiManager, ICustomerAppVariables appVariables, IDistanceManager distanceManager)
        {
            _locationAdapter = locationAdapter;
            _apiManager = apiManager;
            _appVariables = appVariables;
            _distanceManager = distanceManager;
            _locationAdapter.AcceptableAccuracy = 150;
        }

        public event EventHandler<Location> LocationChanged;
        public bool Started { get; private set; }
        public TimeSpan UpdateInterval { get; set; }

        public void StartUpdates()
        {
            // Repeated calls neither restart the search nor add a second subscription.
            if (Started) return;
            StartSearchingForGpsLocation();
            Started = true;
        }

        private void StartSearchingForGpsLocation()
        {
            // Removing the handler before adding it keeps exactly one subscription when the timer
            // restarts the search.
            _locationAdapter.LocationEstablished -= OnLocationEstablished;
            _locationAdapter.LocationEstablished += OnLocationEstablished;
            // Each search ends after one fix, so repeated updates come only from the timer.
            _locationAdapter.StopAfterEstablished = true;
            LocationGot = false;
            _locationAdapter.StartSearchingForLocation();
        }

        private async void OnLocationEstablished(object sender, LatLon latLon)
        {
            // Drops fixes that arrive after StopUpdates, or after an API address was already
            // handled in this search.
            if (!Started || LocationGot) return;

            if (_appVariables.User.LoggedIn)
            {
                _apiManager.UpdateUserLocation(_appVariables.User.Id, latLon, false);
            }

            var foundSavedLocation = FindNearSavedLocation(latLon);
            if (foundSavedLocation != null)
            {
                if (_appVariables.User != null)
                {
                    _appVariables.User.CurrentAddress = foundSavedLocation;
                    _appVariables.User = _appVariables.User;
                }

                LocationChanged?.Invoke(this, foundSavedLocation);
            }
            else
            {
                var response = await _apiManager.GetAddress(latLon, false);
                // Started is checked again after the await because StopUpdates may have run in the
                // meantime. Without this check, a stopped manager would still change
                // CurrentAddress and raise LocationChanged.
                if (!Started) return;

                if (response.Success)
                {
                    if (_appVariables.User != null)
                    {
                        _appVariables.User.CurrentAddress = response.Content;
                        _appVariables.User = _appVariables.User;
                    }

                    LocationChanged?.Invoke(this, response.Content);

                    LocationGot = true;
                }
            }

            // The timer is re-armed even when the address lookup failed, so a failure is retried
            // after UpdateInterval. Disposing the previous timer first leaves only one pending.
            _timer?.Dispose();
            _timer = new Timer(UpdateInterval);
            _timer.Elapsed -= OnElapsed;
            _timer.Elapsed += OnElapsed;
            _timer.Start();
        }

        private void OnElapsed(object sender, EventArgs eventArgs)
        {
            // The timer is disposed on its first tick, so it acts once; the next timer is created
            // after the next fix.
            _timer?.Dispose();
            if (!Started) return;
            StartSearchingForGpsLocation();
        }

        private Location FindNearSavedLocation(LatLon latLon)
        {
            if (!_appVariables.User.LoggedIn || _appVariables.User.SavedLocations == null || _appVariables.User.SavedLocations.Count == 0) return null;
            // Locations whose distance comes back null sort last, because they are given
            // double.MaxValue.
            var orderedLocations = _appVariables.User.SavedLocations.OrderBy(a => _distanceManager.CalculateDifference(latLon, a?.LocationPoint?.LatLon) ?? double.MaxValue);
            var closestLocation = orderedLocations.FirstOrDefault();
            // Example: a distance of 0.15 becomes 150, which is within 200 and matches; 0.25
            // becomes 250 and gives null. The match is deep-cloned, so changes to CurrentAddress
            // don't alter the saved entry.
            var distance = (1000 * _distanceManager.CalculateDifference(latLon, closestLocation?.LocationPoint?.LatLon)) ?? double.MaxValue;
            return distance <= _savedPlaceRadius ? closestLocation.DeepClone() : null;
        }

        public void StopUpdates()
        {
            Started = false;
            _locationAdapter.LocationEstablished -= OnLocationEstablished;
            _locationAdapter.StopSearchingForLocation();
            // The Elapsed handler is removed before disposal, so a tick that is already in flight
            // does not start a new search.
            if (_timer != null) _timer.Elapsed -= OnElapsed;
            _timer?.Dispose();
        }
    }
}
