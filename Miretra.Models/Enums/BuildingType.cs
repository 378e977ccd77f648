namespace Miretra.Models.Enums
{
    /// <summary>
    /// Building types, written into AddressDetails.BuildingType by name and parsed back.
    /// Names of one type share one value; a type that can't be parsed is member 0.
    /// </summary>
    public enum BuildingType
    {
        None,
        NotApplicable = None,
        unknown = None,
        Apartment,
        ApartmentAlone = Apartment,
        Building = Apartment,
        Internal_Building = Apartment,
        ApartmentBase,
        House,
        Villa = House,
        Office,
        Office_Building = Office,
        Unknown = None,
        /// <summary>
        /// Unknown above aliases 0, so without Office + 1 this member would take 1 and parse as
        /// Apartment. It is 5.
        /// </summary>
        Room_within_a_house = Office + 1
    }
}
