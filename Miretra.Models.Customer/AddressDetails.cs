/*
 * Extends the API address with typed views. AreaModel maps the Area fields to and from an Area
 * object, DistrictModel builds a District from the District fields, and BuildingTypeEnum parses
 * the BuildingType string.
 */
using Miretra.Models.Enums;
using Miretra.Models.Helpers;
using System;

namespace Miretra.Models.Customer
{
    public class AddressDetails : Api.AddressDetails
    {
        public Area AreaModel
        {
            get
            {
                // Each read builds a new Area, so editing the returned object changes nothing here
                // until it is assigned back. When AreaId is empty, the Area text is used as the
                // Id.
                return new Area
                {
                    Id = !string.IsNullOrEmpty(AreaId) ? AreaId : Area,
                    Name = LanguageHelper.SelectProperLanguage(Area, AreaLangAr)
                };
            }
            set
            {
                // An empty incoming Id falls back to the incoming Name, so AreaId is set even when
                // the Area object has no Id.
                AreaId = !string.IsNullOrEmpty(value.Id) ? value.Id : value.Name;
                Area = value.Name;
                AreaLangAr = value.NameLangAr;
            }
        }

        public District DistrictModel
        {
            get
            {
                return new District
                {
                    Id = District,
                    Name = LanguageHelper.SelectProperLanguage(District, DistrictLangAr)
                };
            }
        }

        public BuildingType BuildingTypeEnum
        {
            get
            {
                // Enum.TryParse is case-sensitive here; a null or unmatched BuildingType leaves
                // result at the enum's zero value.
                Enum.TryParse(BuildingType, out BuildingType result);
                return result;
            }
        }

        public bool Available { get; set; }
    }
}
