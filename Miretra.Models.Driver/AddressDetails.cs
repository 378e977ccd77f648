/*
 * Extends the API address with a typed building type, falling back to unknown when the string is
 * empty or unparseable.
 */
using System;
using Miretra.Models.Enums;

namespace Miretra.Models.Driver
{
    public class AddressDetails : Api.AddressDetails
    {
        public BuildingType BuildingTypeEnum => string.IsNullOrEmpty(BuildingType) ? Enums.BuildingType.unknown : System.Enum.TryParse(BuildingType, out Enums.BuildingType enumVal) ? enumVal : Enums.BuildingType.unknown;
    }
}
