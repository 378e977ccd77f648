/*
 * Contract for periodic order refreshing: start, stop or force an update, read current and active
 * orders, and hear of new data.
 */
using System;
using System.Collections.Generic;

using Miretra.Models.Driver;

namespace Miretra.Shared.Driver.Interfaces
{
    public interface IOrdersRefreshProvider
    {
        event EventHandler<EventArgs> OnNewData;

        Order CurrentOrder { get; }
        List<Order> ActiveOrders { get; }
        bool Started { get; }

        void ForceUpdate();

        void StartUpdates();
        void StopUpdates();
    }
}
