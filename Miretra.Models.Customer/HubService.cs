/*
 * Adds a ConnectionOpened flag to the API hub service data.
 */
using Miretra.Models.Api;

namespace Miretra.Models.Customer
{
    public class HubService : Api.HubService
    {
        public bool ConnectionOpened { get; set; }
    }
}
