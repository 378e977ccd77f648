/*
 * Prepares the stored user at app start and picks the first page to show. StartUp turns a null
 * session into an empty string and records the push token. If the user was logged in, it refreshes
 * the login in the background: success replaces the stored user while keeping password and push
 * id, and failure marks the user as logged out. GetStartPage returns the permissions page until
 * location permission is granted.
 */
using System.Threading.Tasks;
using Miretra.IAdapters;
using Miretra.Models.Driver;
using Miretra.Models.Enums;
using Miretra.Shared.Driver.Interfaces;
using GalaSoft.MvvmLight;

namespace Miretra.Shared.Driver.Vm
{
    public class SplashVm : ViewModelBase
    {
        private readonly IDriverAppVariables appVariables;
        private readonly IApiManager apiManager;
        private readonly ILocationAdapter locationAdapter;
        private readonly IAppVersionAdapter appVersionAdapter;

        public SplashVm(IDriverAppVariables appVariables, IApiManager apiManager, ILocationAdapter locationAdapter, IAppVersionAdapter appVersionAdapter)
        {
            this.appVariables = appVariables;
            this.apiManager = apiManager;
            this.locationAdapter = locationAdapter;
            this.appVersionAdapter = appVersionAdapter;
        }

        public void StartUp(string pushDeviceToken)
        {
            var user = appVariables.User;
            // A null session becomes an empty string, and any non-empty value is kept as it is.
            user.Session = string.IsNullOrEmpty(appVariables.User.Session) ? string.Empty : appVariables.User.Session;
            user.PushDeviceId = pushDeviceToken;
            appVariables.User = user;

            // StartUp returns without waiting for this login, so GetStartPage can run before the
            // result is stored.
            if (appVariables.User?.LoggedIn == true)
                Task.Run(async () =>
                {
                    var response = await apiManager.Login(null, appVariables.User.Id, appVariables.User.Password, appVariables.User.PushDeviceId, false, true);
                    if (response.Success)
                    {
                        response.Content.LoggedIn = true;
                        response.Content.PushDeviceId = appVariables.User.PushDeviceId;
                        response.Content.Password = appVariables.User.Password;
                        appVariables.User = response.Content;
                    }
                    else
                        appVariables.User.LoggedIn = false;
                });
        }

        public PageName GetStartPage()
        {
            if (!locationAdapter.HasLocationPermissions)
                return PageName.PermissionsPage;
            else
                return PageName.DarkMapPage;
        }

        public string VersionNumber => appVersionAdapter.AppVersion;
    }
}
