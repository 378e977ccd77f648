using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Helpers;

namespace Miretra.Android.Driver.Fragments
{
    /// <summary>
    /// A page of an activity that shows part of the activity's view model (the order details' address pages),
    /// with the bindings it makes.
    /// </summary>
    public class BaseFragment<TActivity, TVm> : global::Android.Support.V4.App.Fragment
        where TActivity : global::Android.App.Activity
        where TVm : ViewModelBase
    {
        public BaseFragment(TActivity activity, TVm vm, int index)
        {
            BaseActivity = activity;
            BaseVm = vm;
            PageIndex = index;
        }

        public TActivity BaseActivity { get; }

        public TVm BaseVm { get; }

        public int PageIndex { get; }

        /// <summary>
        /// Keeps a reference to every binding this page creates, so subclasses add each binding
        /// here and the bindings live as long as the page does.
        /// </summary>
        protected List<Binding> Bindings { get; } = new List<Binding>();
    }
}
