using Android.Content;
using Android.Util;
using Com.Bratator.Loaderviewlibrary;

namespace Miretra.Android.Driver.Controls
{
    /// <summary>
    /// A text view of the orders list: the loader view library's LoaderTextView, which shows a loading
    /// placeholder until its text is set.
    /// </summary>
    public class LoadingTextView : LoaderTextView
    {
        /// <summary>
        /// Layout inflation uses this (Context, IAttributeSet) constructor; without it the view
        /// cannot be declared in XML.
        /// </summary>
        public LoadingTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
