/*
 * Watches for the user removing the app's task. Unless AllowQuit is set or a registered user
 * record shows nobody logged in, it marks Restarted, clears the navigation back stack and
 * relaunches MainActivity. In every case the service then stops itself.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Miretra.Android.Driver.Activities;
using Miretra.IAdapters;
using Miretra.Shared.Driver.Interfaces;
using GalaSoft.MvvmLight.Ioc;

namespace Miretra.Android.Driver.Services
{
    [Service]
    public class ForceQuitObserverService : Service
    {
        public static bool AllowQuit { get; set; }
        public static bool Restarted { get; private set; }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // NotSticky means the system does not recreate the service after killing it.
            return StartCommandResult.NotSticky;
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            var autoLogin = false;
            if (SimpleIoc.Default.IsRegistered<IDriverAppVariables>())
            {
				// True when the user is not logged in; if the variables are not registered it
				// stays false and the app is still relaunched.
				autoLogin = !SimpleIoc.Default.GetInstance<IDriverAppVariables>().User.LoggedIn;
            }

            if (!AllowQuit && !autoLogin)
            {
                Restarted = true;
                if (SimpleIoc.Default.IsRegistered<INavigationAdapter>())
                    SimpleIoc.Default.GetInstance<INavigationAdapter>().ClearBackStack();
                Intent intent = new Intent(Application.Context, typeof(MainActivity));
                // Starting an activity from a service context needs NewTask.
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);
            }
            
            StopSelf();
        }
    }
}
