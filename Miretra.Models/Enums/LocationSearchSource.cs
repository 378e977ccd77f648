/*
 * Source of a location search result. Google is 1, which leaves 0 unnamed.
 */
namespace Miretra.Models.Enums
{
    public enum LocationSearchSource
    {
        Google = 1
    }
}
