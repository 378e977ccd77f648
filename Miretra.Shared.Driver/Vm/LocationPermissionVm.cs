/*
 * First location-permission step: when it opens itself, it clears the back stack so nothing lies
 * behind it. Its Next command requests the permission and goes to the orders list if it is
 * granted, or to the permission-required page if not.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Miretra.IAdapters;
using Miretra.Models.Enums;

namespace Miretra.Shared.Driver.Vm
{
    public class LocationPermissionVm : ViewModelBase
    {
        private readonly ILocationAdapter _locationAdapter;
        private readonly INavigationAdapter _navigationAdapter;

        public LocationPermissionVm(ILocationAdapter locationAdapter, INavigationAdapter navigationAdapter)
        {
            _locationAdapter = locationAdapter;
            _navigationAdapter = navigationAdapter;
        }

        public void OnNavigatedTo (NavigationCase navigationCase)
        {
            // Other navigation cases leave the back stack as it is.
            if (navigationCase == NavigationCase.OpenBySelf)
            {
                _navigationAdapter.ClearBackStack();
            }
        }

        public RelayCommand NextCommand => new RelayCommand(
            async () => {
                var result = await _locationAdapter.GetLocationPermissions();
                _navigationAdapter.Navigate(result ? PageName.OrdersList : PageName.LocationPermissionsRequired);
            });
    }
}
