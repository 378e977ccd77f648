/*
 * Opens and closes SignalR HubConnection instances supplied by the caller. Opening also takes a
 * HubService, and both calls return a Task of bool.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Miretra.Models.Customer;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface IHubsConnectionsHelper
    {
        Task<bool> OpenHubConnection(HubConnection hubConnection, HubService hubService);

        Task<bool> CloseHubConnection(HubConnection hubConnection);
    }
}
