/*
 * Validates customer locations. One check accepts any location with non-zero coordinates; the
 * other also requires area, street and street number, plus a flat number or floor depending on the
 * building type.
 */
using Miretra.Shared.Classes;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Models.Enums;

namespace Miretra.Shared.Customer.Classes
{
    public class CustomerValidator : Validator, ICustomerValidator
    {
        public bool IsValidCustomOrderAddress(Miretra.Models.Customer.Location address)
        {
            // Both Lat and Lon must be non-zero, so a point exactly on the equator or the prime
            // meridian fails. For example, Lat 29.3 with Lon 0 returns false.
            if (address?.LocationPoint?.LatLon != null &&
                address.LocationPoint.LatLon.Lat != 0 &&
                address.LocationPoint.LatLon.Lon != 0)
            {
                return true;
            }

            return false;
        }
        public bool IsValidAddress(Miretra.Models.Customer.Location address)
        {
            if (address?.LocationPoint?.LatLon != null &&
               address.LocationPoint.LatLon.Lat != 0 &&
               address.LocationPoint.LatLon.Lon != 0)
            {
                if (IsNotEmpty(address.DetailedAddress?.AreaModel?.Id))
                {
                    if (IsNotEmpty(address.DetailedAddress?.Street))
                    {
                        if (IsNotEmpty(address.DetailedAddress?.StreetNumber))
                        {
                            // Only Internal_Building needs a flat number; any other building type
                            // passes this test.
                            if (address.DetailedAddress?.BuildingTypeEnum != BuildingType.Internal_Building ||
                                IsNotEmpty(address.DetailedAddress?.FlatNumber))
                            {
                                // Internal_Building and Office_Building also need a non-empty
                                // Floor. For example, an Office_Building with Floor "" returns
                                // false, while any other type needs neither a flat number nor a
                                // floor.
                                if ((address.DetailedAddress?.BuildingTypeEnum != BuildingType.Internal_Building &&
                                    address.DetailedAddress?.BuildingTypeEnum != BuildingType.Office_Building) ||
                                    !string.IsNullOrEmpty(address.DetailedAddress?.Floor))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
