/*
 * Asks for location permission and routes to Welcome when it is granted, or to the
 * permission-required page when it is refused.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.Models.Enums;
using System;
using System.Runtime.CompilerServices;

namespace Miretra.Shared.Customer.Vm
{
    public class LocationPermissionVm : ViewModelBase
    {
        private readonly ILocationAdapter _locationAdapter;
        private readonly INavigationAdapter _navigationAdapter;

        public LocationPermissionVm(ILocationAdapter locationAdapter,
            INavigationAdapter navigationAdapter)
        {
            _locationAdapter = locationAdapter;
            _navigationAdapter = navigationAdapter;
        }

        public void OnNavigatedTo()
        {
            // Clearing the back stack on arrival leaves no earlier page to go back to.
            _navigationAdapter.ClearBackStack();
        }

        public RelayCommand NextCommand => new RelayCommand(async () =>
        {
            // Awaits the permission request, and its result alone picks the next page.
            var grantedPermissions = await _locationAdapter.GetLocationPermissions();

            _navigationAdapter.Navigate(grantedPermissions ? PageName.Welcome : PageName.LocationPermissionRequired);
        });
    }
}
