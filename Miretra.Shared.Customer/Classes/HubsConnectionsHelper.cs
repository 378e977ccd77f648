/*
 * Opens and closes SignalR hub connections, starting or stopping only in the states where that
 * applies and reporting the outcome as a bool.
 */
using System;
using System.Threading.Tasks;
using Miretra.IAdapters;
using Miretra.Models.Customer;
using Miretra.Shared.Customer.Interfaces;
using Microsoft.AspNetCore.SignalR.Client;

namespace Miretra.Shared.Customer.Classes
{
    public class HubsConnectionsHelper : IHubsConnectionsHelper
    {
        private readonly IDialogAdapter _dialogAdapter;

        public HubsConnectionsHelper(IDialogAdapter dialogAdapter) => _dialogAdapter = dialogAdapter;

        public async Task<bool> OpenHubConnection(HubConnection hubConnection, HubService hubService)
        {
            try
            {
                // Only a Disconnected connection is started. A connection that is connecting,
                // connected or reconnecting returns true without waiting.
                if (hubConnection.State == HubConnectionState.Disconnected)
                {
                    await hubConnection.StartAsync();
                }

                return true;
            }
            catch (Exception)
            {
                // Any failure to start shows a connection-failure dialog, waits for it, and then
                // returns false.
                await _dialogAdapter.Show("Connection failure", "We received network connections problem. Please try again later.", "OK");
                return false;
            }
        }

        public async Task<bool> CloseHubConnection(HubConnection hubConnection)
        {
            try
            {
                // Only a Connected connection is stopped. Any other state returns true, and a
                // failed stop returns false.
                if (hubConnection.State == HubConnectionState.Connected)
                {
                    try
                    {
                        await hubConnection.StopAsync();
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // The outer catch returns false for anything thrown outside the stop call itself.
                return false;
            }
        }
    }
}
