/*
 * Contract for app-wide settings, including the API address and subscription key and the map
 * function address and key that the HTTP and map helpers read.
 */
using Miretra.Models;

namespace Miretra.Shared.Interfaces
{
    public interface IAppVariables
    {
        string Debug { get; set; }
        bool FirstRun { get; set; }
        LatLon KuwaitCityLocation { get; set; }
        string CustomOrderCategoryName { get; set; }
        string ApiUrl { get; set; }
        string ApiSubscriptionKey { get; set; }
        string MapFunctionUrl { get; set; }
        string MapFunctionKey { get; set; }
    }
}
