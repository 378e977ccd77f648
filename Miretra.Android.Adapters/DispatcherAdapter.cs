/*
 * Runs an action on the current activity's UI thread, or at once on the calling thread when no
 * activity is current.
 */
using System;
using Android.App;
using Miretra.IAdapters;

namespace Miretra.Android.Adapters
{
    public class DispatcherAdapter : IDispatcherAdapter
    {
        public void RunOnUiThread(Action action)
        {
            if (NavigationAdapter.Context is Activity activity)
                activity.RunOnUiThread(action);
            else
                action();
        }
    }
}
