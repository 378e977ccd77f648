/*
 * Lets a C# delegate handle a view's clicks by wrapping it in a Java-bound listener that calls the
 * action with the clicked view.
 */
using Android.Views;
using System;

namespace Miretra.Android.Adapters.Helpers
{
    public static class ViewClickExtension
    {
        public static void SetOnClickAction(this View view, Action<View> action)
        {
            // A null view is ignored. A view holds only one click listener, so this replaces any
            // earlier one.
            view?.SetOnClickListener(new OnClickListener(action));
        }
    }

    class OnClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private readonly Action<View> _action;

        public OnClickListener(Action<View> action)
        {
            _action = action;
        }

        public void OnClick(View v)
        {
            _action?.Invoke(v);
        }
    }
}
