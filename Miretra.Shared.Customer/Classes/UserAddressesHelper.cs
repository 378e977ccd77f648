/*
 * Compares address Locations and keeps the user's saved-location list. Both change checks compare
 * a candidate against DefaultDataLocationAddress, which callers must set first, and a null on
 * either side counts as changed. AddUserAddressIfNotFound relies on CheckIfAddressAlreadySaved to
 * make sure SavedLocations exists before it appends to it.
 */
using Miretra.Models.Customer;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Classes
{
    public class UserAddressesHelper : IUserAddressesHelper
    {
        private readonly ICustomerAppVariables _appVariables;

        public Location DefaultDataLocationAddress { get; set; }

        public UserAddressesHelper(ICustomerAppVariables appVariables)
        {
            _appVariables = appVariables;
        }

        /// <summary>
        /// Any difference in area name, street or building type means changed. When the types
        /// match, only the fields for that type are compared. Example: two apartments that differ
        /// only by flat number give true, while two offices that differ only by flat number give
        /// false.
        /// </summary>
        public bool CheckIfImportantDataLocationAddressChanged(Location changedAddress)
        {
            if (changedAddress == null || DefaultDataLocationAddress == null) return true;

            // DetailedAddress and AreaModel are read without null checks, so both Locations must
            // have them set or this throws NullReferenceException.
            if (changedAddress.DetailedAddress.AreaModel.Name != DefaultDataLocationAddress.DetailedAddress.AreaModel.Name ||
                changedAddress.DetailedAddress.Street != DefaultDataLocationAddress.DetailedAddress.Street ||
                changedAddress.DetailedAddress.BuildingTypeEnum != DefaultDataLocationAddress.DetailedAddress.BuildingTypeEnum)
            {
                return true;
            }

            if (changedAddress.DetailedAddress.BuildingTypeEnum == DefaultDataLocationAddress.DetailedAddress.BuildingTypeEnum)
            {
                switch (changedAddress.DetailedAddress.BuildingTypeEnum)
                {
                    //apartment
                    case Models.Enums.BuildingType.Building:
                        if (changedAddress.DetailedAddress.Floor != DefaultDataLocationAddress.DetailedAddress.Floor ||
                            changedAddress.DetailedAddress.FlatNumber != DefaultDataLocationAddress.DetailedAddress.FlatNumber ||
                            changedAddress.DetailedAddress.StreetNumber != DefaultDataLocationAddress.DetailedAddress.StreetNumber)
                        {
                            return true;
                        }

                        break;

                    //house
                    case Models.Enums.BuildingType.House:
                        if (changedAddress.DetailedAddress.StreetNumber != DefaultDataLocationAddress.DetailedAddress.StreetNumber)
                        {
                            return true;
                        }

                        break;

                    //office
                    case Models.Enums.BuildingType.Office:
                        if (changedAddress.DetailedAddress.Floor != DefaultDataLocationAddress.DetailedAddress.Floor)
                        {
                            return true;
                        }

                        break;

                    // Building types other than Building, House and Office always count as
                    // changed.
                    default:
                        return true;
                }

                // Reached when the type is the same and none of that type's compared fields
                // differ.
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the address was appended, and false when an equal one was already
        /// saved.
        /// </summary>
        public bool AddUserAddressIfNotFound(Location address)
        {
            // Besides searching, this call creates SavedLocations when it is null, so the Add
            // below never runs on a null list.
            var found = CheckIfAddressAlreadySaved(address);
            if (!found) _appVariables.User.SavedLocations.Add(address);

            // Assigning User to itself runs its setter again, even when nothing was added.
            _appVariables.User = _appVariables.User;
            return !found;
        }

        /// <summary>
        /// A match needs an equal Name, every listed DetailedAddress field and the exact latitude
        /// and longitude. Because of the null-conditional reads, two addresses that both lack
        /// DetailedAddress or coordinates compare equal on those fields. The address must not be
        /// null, since its Name is read directly.
        /// </summary>
        public bool CheckIfAddressAlreadySaved(Location address)
        {
            if (_appVariables.User.SavedLocations == null) _appVariables.User.SavedLocations = new System.Collections.Generic.List<Location>();
            var found = false;
            foreach (var savedLocation in _appVariables.User.SavedLocations)
            {
                if (savedLocation.Name == address.Name && savedLocation.DetailedAddress?.AreaModel?.Id == address.DetailedAddress?.AreaModel?.Id &&
                    savedLocation.DetailedAddress?.Avenue == address.DetailedAddress?.Avenue && savedLocation.DetailedAddress?.Block == address.DetailedAddress?.Block &&
                    savedLocation.DetailedAddress?.BuildingType == address.DetailedAddress?.BuildingType && savedLocation.DetailedAddress?.FlatNumber == address.DetailedAddress?.FlatNumber &&
                    savedLocation.DetailedAddress?.Floor == address.DetailedAddress?.Floor && savedLocation.DetailedAddress?.Street == address.DetailedAddress?.Street &&
                    savedLocation.DetailedAddress?.StreetNumber == address.DetailedAddress?.StreetNumber && savedLocation.LocationPoint?.LatLon?.Lat == address.LocationPoint?.LatLon?.Lat &&
                    savedLocation.LocationPoint?.LatLon?.Lon == address.LocationPoint?.LatLon?.Lon)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// This map-pin variant ignores building type, floor and flat number and compares only area
        /// name, street and street number. Example: moving the pin to another flat in the same
        /// building gives false.
        /// </summary>
        public bool CheckIfImportantDataLocationAddressChangedFromMapPin(Location changedAddress)
        {
            if (changedAddress == null || DefaultDataLocationAddress == null) return true;

            if (changedAddress.DetailedAddress.AreaModel.Name != DefaultDataLocationAddress.DetailedAddress.AreaModel.Name ||
                changedAddress.DetailedAddress.Street != DefaultDataLocationAddress.DetailedAddress.Street ||
                changedAddress.DetailedAddress.StreetNumber != DefaultDataLocationAddress.DetailedAddress.StreetNumber)
            {
                return true;
            }

            return false;
        }
    }
}
