/*
 * Shows the break screen in portrait and hands every way out to the view model: tapping the whole
 * layout or pressing back runs its go-back command, and pausing reports a Back navigation to it.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Miretra.Android.Adapters;
using Miretra.Android.Adapters.Helpers;
using Miretra.Shared.Driver.Vm;

namespace Miretra.Android.Driver.Activities
{
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class BreakActivity : MvvMActivity
    {

        #region Property

        public BreakVm Vm => VmHelper.GetInstance<BreakVm>();

        #endregion

        #region Control

        public RelativeLayout LayoutBreak => _layoutBreak ?? (_layoutBreak = FindViewById<RelativeLayout>(Resource.Id.layoutBreak));
        RelativeLayout _layoutBreak;

        #endregion

        #region Life Cycle

        protected override void OnCreated(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.Break);
            InitializeBindings();
        }


        protected override void BeforePause()
        {
            // Reports Back rather than Background, so any pause of this screen reaches the view
            // model as a return from it.
            Vm.OnNavigatedFrom(IAdapters.NavigationCase.Back);
        }

        public override void OnBackPressed()
        {
            // The base method is not called, so the activity is not finished here; leaving depends
            // on the command.
            Vm.GoBackCommand.Execute(null);
        }

        private void InitializeBindings()
        {
            LayoutBreak.SetOnClickAction(v => Vm.GoBackCommand.Execute(null));
        }


        #endregion
    }
}
