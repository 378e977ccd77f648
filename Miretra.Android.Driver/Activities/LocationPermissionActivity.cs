/*
 * Shows the portrait location-permission screen and forwards navigation to its view model. Tapping
 * the next layout runs the view model's next command. The first result of the system permission
 * request is handed to LocationAdapter.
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
    public class LocationPermissionActivity : MvvMActivity
    {
        /// <summary>
        /// Fetched through VmHelper on each access rather than stored in a field.
        /// </summary>
        private LocationPermissionVm Vm => VmHelper.GetInstance<LocationPermissionVm>();

        private RelativeLayout _layoutNext;
        /// <summary>
        /// Looked up once on first access and then cached. Reading it before SetContentView in
        /// OnCreated would return null.
        /// </summary>
        public RelativeLayout LayoutNext => _layoutNext ?? (_layoutNext = FindViewById<RelativeLayout>(Resource.Id.relativeLayoutNext));

        protected override void OnCreated(Bundle savedInstanceState)
        {
            // The layout must be set before InitializeBindings, because the bindings look up views
            // in it.
            SetContentView(Resource.Layout.location_permission_layout);
            InitializeBindings();
        }

        protected override void OnNavigatedTo(NavigationCase navigationCase)
        {
            Vm.OnNavigatedTo(navigationCase);
        }

        private void InitializeBindings()
        {
            LayoutNext.SetOnClickAction(v => Vm.NextCommand.Execute(null));
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Only the first grant result is used. A null or empty array is treated as denied.
            var result = grantResults == null || grantResults.Length == 0 ? Permission.Denied : grantResults[0];
            LocationAdapter.SetPermissionRequestResult(result);
        }
    }
}
