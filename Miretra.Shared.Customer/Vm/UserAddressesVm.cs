/*
 * Shows the user's saved addresses and opens the edit page for an existing or a new one, passing
 * the address through EditUserAddressVm.ExposedAddress in both directions. _addressToEdit records
 * which entry was opened, so OnBackNavigatedTo can tell an edit from an add. An edit replaces that
 * entry in place, and an add goes through IUserAddressesHelper. UserAddresses is always rebuilt as
 * a fresh copy of User.SavedLocations rather than being edited directly.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Miretra.IAdapters;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Vm
{
    public class UserAddressesVm : ViewModelBase
    {
        readonly ICustomerAppVariables _appVariables;
        readonly INavigationAdapter _navigationAdapter;
        readonly IUserAddressesHelper _userAddressesHelper;

        ObservableCollection<Location> _userAddresses;
        Location _addressToEdit;

        public UserAddressesVm(
            ICustomerAppVariables appVariables,
            INavigationAdapter navigationAdapter,
            IUserAddressesHelper userAddressesHelper)
        {
            _appVariables = appVariables;
            _navigationAdapter = navigationAdapter;
            _userAddressesHelper = userAddressesHelper;
        }

        public void OnNavigatedTo()
        {
            // Makes sure SavedLocations exists before it is shown or edited, and writes the user
            // back through the User setter so the change is stored via ICustomerAppVariables.
            if (_appVariables.User.SavedLocations == null)
            {
                var user = _appVariables.User;
                user.SavedLocations = new System.Collections.Generic.List<Location>();
                _appVariables.User = user;
            }

            UserAddresses = new ObservableCollection<Location>(_appVariables.User.SavedLocations ?? new System.Collections.Generic.List<Location>());
        }

        public void OnBackNavigatedTo()
        {
            // Whatever the edit page left in ExposedAddress is the result. Null is treated as
            // nothing saved, and the list is only refreshed.
            var addedAddress = SimpleIoc.Default.GetInstance<EditUserAddressVm>().ExposedAddress;

            if (addedAddress != null)
            {
                if (_addressToEdit != null)
                {
                    // Removing and inserting at the same index keeps the address's position. For
                    // example, editing the second of three addresses leaves the new version
                    // second.
                    var editedIndex = _appVariables.User.SavedLocations.IndexOf(_addressToEdit);
                    // Cleared right away so a later return from the edit page is not taken as
                    // another edit of the same entry.
                    _addressToEdit = null;

                    var user = _appVariables.User;
                    user.SavedLocations.RemoveAt(editedIndex);
                    user.SavedLocations.Insert(editedIndex, addedAddress);
                    _appVariables.User = user;
                }
                else
                {
                    _userAddressesHelper.AddUserAddressIfNotFound(addedAddress);
                }
            }

            // Rebuilt after either case so the view sees the stored list, including any address
            // the helper added.
            UserAddresses = _appVariables.User.SavedLocations != null ?
                new ObservableCollection<Location>(_appVariables.User.SavedLocations) : new ObservableCollection<Location>();
        }

        public ObservableCollection<Location> UserAddresses
        {
            get => _userAddresses;
            set
            {
                _userAddresses = value;
                RaisePropertyChanged(() => UserAddresses);
            }
        }

        public RelayCommand<Location> EditAddressCommand => new RelayCommand<Location>((item) =>
        {
            // Copies Area into AreaId before the item is handed to the edit page.
            item.DetailedAddress.AreaId = item.DetailedAddress.Area;
            _addressToEdit = item;
            SimpleIoc.Default.GetInstance<EditUserAddressVm>().ExposedAddress = item;
            _navigationAdapter.Navigate(PageName.EditUserAddress);
        });

        public RelayCommand AddAddressCommand => new RelayCommand(() =>
        {
            // Clearing both the remembered entry and ExposedAddress makes the return path take the
            // add branch.
            _addressToEdit = null;
            SimpleIoc.Default.GetInstance<EditUserAddressVm>().ExposedAddress = null;
            _navigationAdapter.Navigate(PageName.EditUserAddress);
       });

        public RelayCommand GoBackCommand => new RelayCommand(() =>
        {
            _navigationAdapter.GoBack();
        });
    }
}
