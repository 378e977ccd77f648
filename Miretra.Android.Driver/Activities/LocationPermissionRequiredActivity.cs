/*
 * Shows the portrait screen saying location permission is required and forwards navigation to its
 * view model. Tapping the next layout runs the command that goes to the app permissions.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Miretra.Android.Adapters;
using Miretra.Android.Adapters.Helpers;
using Miretra.IAdapters;
using Miretra.Shared.Driver.Vm;

namespace Miretra.Android.Driver.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class LocationPermissionRequiredActivity : MvvMActivity
    {
        /// <summary>
        /// Unlike the permission screen, this view model is fetched once when the activity is
        /// constructed and then kept.
        /// </summary>
        private readonly LocationPermissionRequiredVm Vm = VmHelper.GetInstance<LocationPermissionRequiredVm>();

        private RelativeLayout _layoutNext;
        public RelativeLayout LayoutNext => _layoutNext ?? (_layoutNext = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutNext));

        protected override void OnCreated(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.location_permission_required_layout);
            InitializeBindings();
        }

        protected override void OnNavigatedTo(NavigationCase navigationCase)
        {
            Vm.OnNavigatedTo(navigationCase);
        }

        private void InitializeBindings()
        {
            LayoutNext.SetOnClickAction(v => Vm.GoToAppPermissionsCommand.Execute(null));
        }
    }
}
