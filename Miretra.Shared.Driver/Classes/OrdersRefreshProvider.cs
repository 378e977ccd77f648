/*
 * Polls the server every 20 seconds for the logged-in user's assigned orders, caches them sorted
 * with the current order picked out, and raises OnNewData after each successful fetch.
 * StartUpdates launches the background loop; StopUpdates clears Started and the cache, and the
 * loop ends at its next check. ForceUpdate runs one extra fetch with the same handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

using Miretra.Shared.Driver.Interfaces;

using Miretra.Models;
using Miretra.Models.Driver;
using System.Net;

namespace Miretra.Shared.Driver.Classes
{
    public class OrdersRefreshProvider : IOrdersRefreshProvider
    {
        private readonly IApiManager apiManager;
        private readonly IDriverAppVariables appVariables;
        private readonly IOrderStatusHelper orderStatusHelper;
		
        /// <summary>
        /// True while a ForceUpdate fetch is in flight; further calls return at once.
        /// </summary>
        private bool IsForced { get; set; } = false;

        public event EventHandler<EventArgs> OnNewData;
        public Order CurrentOrder { get; private set; }
        public List<Order> ActiveOrders { get; private set; }
        public bool Started { get; private set; } = false;
        /// <summary>
        /// Bumped by each StartUpdates; a loop runs only while its number matches, so an old loop
        /// ends after a stop and restart.
        /// </summary>
        private int startedLoop = 0;
        private readonly TimeSpan Interval = TimeSpan.FromSeconds(20);

        public OrdersRefreshProvider(IApiManager apiManager, IDriverAppVariables appVariables, IOrderStatusHelper orderStatusHelper)
        {
            this.apiManager = apiManager;
            this.appVariables = appVariables;
            this.orderStatusHelper = orderStatusHelper;
        }

        public void StartUpdates()
        {
            if (Started) throw new InvalidOperationException("Orders updates are already started.");

            Started = true;
            var loop = ++startedLoop;
            Task.Run(async () => { await LoopRefreshOrders(loop); });
        }

        public void StopUpdates()
        {
            Started = false;
            ActiveOrders = null;
            CurrentOrder = null;
        }

        private async Task LoopRefreshOrders(int loop)
        {
            if (!Started || loop != startedLoop) return;

            var apiResponse = await this.apiManager.GetAssignedOrders(this.appVariables.User.Id, false);

            // A session-null reply starts another pass at once, with no delay and without awaiting
            // it.
            if (apiResponse.RawContent?.Contains("UserSessionNull") == true)
            {
                LoopRefreshOrders(loop);
                return;
            }

            // A 404 saying there are no active orders, or a 204 with the session-null marker,
            // becomes a successful empty list, which clears the cache and notifies subscribers.
            if ((apiResponse.Code == HttpStatusCode.NotFound &&
                apiResponse.RawContent.Contains("No active orders") == true) ||
                (apiResponse.Code == HttpStatusCode.NoContent &&
                apiResponse.RawContent.Contains("UserSessionNull") == true))
            {
                apiResponse.Content = new List<Order>();
                apiResponse.Success = true;
            }

            if (apiResponse.Success == true)
            {
                // Active orders come first because true sorts above false in descending order,
                // then by earliest DeliveryTime: active 14:00, active 12:00 and inactive 10:00
                // give 12:00, 14:00, 10:00.
                ActiveOrders = apiResponse.Content
                    .OrderByDescending(x => orderStatusHelper.IsActive(x.StatusEnum))
                    .ThenBy(x => x.DeliveryTime).ToList();
                // The soonest active order, or null if none is active.
                CurrentOrder = ActiveOrders.Any(x => orderStatusHelper.IsActive(x.StatusEnum)) ? ActiveOrders.FirstOrDefault(x => orderStatusHelper.IsActive(x.StatusEnum)) : null;

                OnNewData?.Invoke(this, EventArgs.Empty);
            }

            await Task.Delay(Interval);

            // Rechecked after the delay so a stop during the wait ends the loop.
            if (Started) LoopRefreshOrders(loop);
        }

		
		//IOrdersRefreshProvider
        public async void ForceUpdate()
        {
            if (IsForced == true) return;
			
            IsForced = true;

            var apiResponse = await this.apiManager.GetAssignedOrders(this.appVariables.User.Id, false);

            if ((apiResponse.Code == HttpStatusCode.NotFound && 
                apiResponse.RawContent.Contains("No active orders") == true) ||
                (apiResponse.Code == HttpStatusCode.NoContent && 
                 apiResponse.RawContent.Contains("UserSessionNull") == true))
            {
                apiResponse.Content = new List<Order>();
                apiResponse.Success = true;
            }

            if (apiResponse.Success == true)
            {

                ActiveOrders = apiResponse.Content
                    .OrderByDescending(x => orderStatusHelper.IsActive(x.StatusEnum))
                    .ThenBy(x => x.DeliveryTime).ToList();
                CurrentOrder = ActiveOrders.Any(x => orderStatusHelper.IsActive(x.StatusEnum)) ? ActiveOrders.FirstOrDefault(x => orderStatusHelper.IsActive(x.StatusEnum)) : null;

                OnNewData?.Invoke(this, EventArgs.Empty);
            }
			
			IsForced = false;
        }
    }
}
