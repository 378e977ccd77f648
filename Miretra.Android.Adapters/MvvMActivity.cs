using System.Collections.Generic;
using Android.OS;
using Android.Support.V7.App;
using GalaSoft.MvvmLight.Helpers;
using Miretra.IAdapters;

namespace Miretra.Android.Adapters
{
    /// <summary>
    /// Base of the app's screens: maps the Android lifecycle onto the view model hooks and keeps the screen's bindings.
    /// On resume a screen is handed the case it is shown in, NavigationAdapter._navigatedTo (Forward when opened anew,
    /// BackTo when the screen above it closed); a later resume without a new case is Appearing (back from the background).
    /// </summary>
    public abstract class MvvMActivity : AppCompatActivity
    {
        protected List<Binding> Bindings = new List<Binding>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Registers this activity and makes it current before the subclass builds its screen.
            NavigationAdapter.Attach(this);
            OnCreated(savedInstanceState);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The activity that resumes becomes current again, for example when the screen above
            // it has closed.
            NavigationAdapter.Context = this;
            var navigationCase = NavigationAdapter._navigatedTo;
            // The case is read once and then reset, so a later resume with no navigation in
            // between reports Appearing.
            NavigationAdapter._navigatedTo = NavigationCase.Appearing;
            OnNavigatedTo(navigationCase);
        }

        protected override void OnPause()
        {
            // The subclass hook runs before base.OnPause, while the activity is still resumed.
            BeforePause();
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            BeforeDestroy();
            // Bindings are detached before the activity leaves the registry, so no view model
            // change reaches this screen after it is destroyed.
            foreach (var binding in Bindings)
                binding.Detach();
            Bindings.Clear();
            NavigationAdapter.Detach(this);
            base.OnDestroy();
        }

        /// <summary>
        /// Back closes the screen as INavigationAdapter.GoBack does.
        /// </summary>
        public override void OnBackPressed()
        {
            // Base is not called, so Android's own back handling never runs. The page is popped
            // and this activity finished instead.
            NavigationAdapter.Back(this);
        }

        protected virtual void OnCreated(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNavigatedTo(NavigationCase navigationCase)
        {
        }

        protected virtual void BeforePause()
        {
        }

        protected virtual void BeforeDestroy()
        {
        }
    }
}
