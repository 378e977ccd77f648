/*
 * Wraps the GPS provider of the Android LocationManager and listens for its updates itself. Every
 * update is stored as the last location, but only one within AcceptableAccuracy raises
 * LocationEstablished. When StopAfterEstablished is set, updates are stopped before the event is
 * raised. A permission request stays pending until the activity passes the user's answer to
 * SetPermissionRequestResult.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Miretra.IAdapters;
using Miretra.Models;

namespace Miretra.Android.Adapters
{
    /// <summary>
    /// The device location through the Android LocationManager. The permission is asked of the current activity;
    /// that activity hands the answer back through SetPermissionRequestResult.
    /// </summary>
    public class LocationAdapter : Java.Lang.Object, ILocationAdapter, ILocationListener
    {
        /// <summary>
        /// Identifies this request in the activity's permission result callback.
        /// </summary>
        private const int PermissionRequestCode = 1001;

        /// <summary>
        /// The field is static so the static SetPermissionRequestResult can complete it. A new
        /// request replaces one that has not finished.
        /// </summary>
        private static TaskCompletionSource<bool> permissionRequest;

        private LatLon lastLocation;

        public event EventHandler<LatLon> LocationEstablished;

        /// <summary>
        /// Only fine location is checked, although both fine and coarse are requested.
        /// </summary>
        public bool HasLocationPermissions => ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.AccessFineLocation) == Permission.Granted;

        public bool Started { get; private set; }

        /// <summary>
        /// Accuracy limit in metres, 100 by default. A fix of 150 m is stored but not announced.
        /// </summary>
        public double AcceptableAccuracy { get; set; } = 100;

        public bool StopAfterEstablished { get; set; }

        private static LocationManager Manager => (LocationManager)Application.Context.GetSystemService(Context.LocationService);

        public static void SetPermissionRequestResult(Permission result)
        {
            // Does nothing when no request was made, and TrySetResult ignores a second answer.
            permissionRequest?.TrySetResult(result == Permission.Granted);
        }

        public Task<bool> GetLocationPermissions()
        {
            if (HasLocationPermissions)
                return Task.FromResult(true);

            permissionRequest = new TaskCompletionSource<bool>();
            var activity = (Activity)NavigationAdapter.Context;
            activity.RunOnUiThread(() => ActivityCompat.RequestPermissions(activity,
                new[] { Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation }, PermissionRequestCode));
            return permissionRequest.Task;
        }

        public LatLon GetLastLocation()
        {
            // A location received from updates wins over the provider's cached one. Without
            // permission the stored value, possibly null, is returned.
            if (lastLocation != null || !HasLocationPermissions)
                return lastLocation;

            var location = Manager.GetLastKnownLocation(LocationManager.GpsProvider);
            return location == null ? null : new LatLon(location.Latitude, location.Longitude, location.Accuracy);
        }

        public void StartSearchingForLocation()
        {
            if (!HasLocationPermissions)
                return;

            // Asks for updates about every 5000 ms with no minimum distance, delivered to
            // OnLocationChanged.
            Manager.RequestLocationUpdates(LocationManager.GpsProvider, 5000, 0, this);
            Started = true;
        }

        public void StopSearchingForLocation()
        {
            Manager.RemoveUpdates(this);
            Started = false;
        }

        public void OnLocationChanged(Location location)
        {
            lastLocation = new LatLon(location.Latitude, location.Longitude, location.Accuracy);
            // With AcceptableAccuracy 100, a fix of 40 m passes and one of 120 m returns here.
            if (location.Accuracy > AcceptableAccuracy)
                return;

            if (StopAfterEstablished)
                StopSearchingForLocation();
            LocationEstablished?.Invoke(this, lastLocation);
        }
    }
}
