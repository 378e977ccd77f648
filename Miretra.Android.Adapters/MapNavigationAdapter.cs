/*
 * Starts turn-by-turn navigation in the app that handles google.navigation URIs. The coordinates
 * are formatted with the invariant culture so decimals always use a dot.
 */
using System.Globalization;
using Android.App;
using Android.Content;
using Miretra.IAdapters;
using Miretra.Models;
using Uri = Android.Net.Uri;

namespace Miretra.Android.Adapters
{
    /// <summary>
    /// Opens the maps app's turn-by-turn navigation to the destination.
    /// </summary>
    public class MapNavigationAdapter : IMapNavigationAdapter
    {
        public void OpenExternalNavigation(LatLon destination)
        {
            // For example, Lat 1.5 and Lon 2.25 give "google.navigation:q=1.5,2.25".
            var uri = Uri.Parse(string.Format(CultureInfo.InvariantCulture, "google.navigation:q={0},{1}", destination.Lat, destination.Lon));
            var intent = new Intent(Intent.ActionView, uri);
            // NewTask is needed because the application context, not an activity, starts the
            // intent.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
