/*
 * Shows short messages as snackbars over the content view of the activity that NavigationAdapter
 * holds as current. Info and error messages differ only in background colour, and both go through
 * one shared routine on the UI thread.
 */
using Android.App;
using Android.Graphics;
using Android.Support.Design.Widget;
using Miretra.IAdapters;

namespace Miretra.Android.Adapters
{
    /// <summary>
    /// Messages at the bottom of the current activity, as snackbars.
    /// </summary>
    public class BottomBarPopupAdapter : IBottomBarPopupAdapter
    {
        /// <summary>
        /// Snackbar.Make takes this as a custom duration in milliseconds, so each message stays
        /// about three seconds.
        /// </summary>
        private const int Duration = 3000;

        public void ShowInfo(string message)
        {
            Show(message, new Color(unchecked((int)0xFF323232)));
        }

        public void ShowError(string message)
        {
            Show(message, new Color(unchecked((int)0xFFC62828)));
        }

        private static void Show(string message, Color background)
        {
            // The cast requires the current Context to be an activity. RunOnUiThread lets callers
            // on any thread show the snackbar.
            var activity = (Activity)NavigationAdapter.Context;
            activity.RunOnUiThread(() =>
            {
                var snackbar = Snackbar.Make(activity.FindViewById(global::Android.Resource.Id.Content), message, Duration);
                snackbar.View.SetBackgroundColor(background);
                snackbar.Show();
            });
        }
    }
}
