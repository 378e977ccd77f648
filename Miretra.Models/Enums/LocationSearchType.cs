/*
 * Kind of location search result. Partner is 1, which leaves 0 unnamed.
 */
namespace Miretra.Models.Enums
{
    public enum LocationSearchType
    {
        Partner = 1
    }
}
