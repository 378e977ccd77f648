/*
 * Screen shown while location permission is missing. Each time it is navigated to, it checks the
 * permission and, once granted, moves on to the orders list. Its command only opens the app
 * settings so the user can grant it.
 */
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.Models.Enums;

namespace Miretra.Shared.Driver.Vm
{
    public class LocationPermissionRequiredVm : ViewModelBase
    {
        private readonly ILocationAdapter _locationAdapter;
        private readonly INavigationAdapter _navigationAdapter;

        public LocationPermissionRequiredVm(ILocationAdapter locationAdapter, INavigationAdapter navigationAdapter)
        {
            _locationAdapter = locationAdapter;
            _navigationAdapter = navigationAdapter;
        }

        public void OnNavigatedTo(NavigationCase navigationCase)
        {
            if (_locationAdapter.HasLocationPermissions)
            {
                // When the orders list is already in the back stack, the stack is cleared first,
                // so the newly opened list has none of the earlier entries behind it.
                if (_navigationAdapter.Backstack.Contains(PageName.OrdersList))
                {
                    _navigationAdapter.ClearBackStack();
                }

                _navigationAdapter.Navigate(PageName.OrdersList);
            }
        }

        public RelayCommand GoToAppPermissionsCommand => new RelayCommand(
            () => {
                _navigationAdapter.NavigateToAppSettings();
            });
    }
}
