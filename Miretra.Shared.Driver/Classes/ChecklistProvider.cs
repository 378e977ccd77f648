/*
 * Keeps, per order id, the names of the products the driver has ticked off, stored in the app
 * variables, and decides whether an order's checklist is complete. Every change is written back by
 * reassigning OrdersChecklists, because that assignment is what persists the dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Miretra.Models.Driver;
using Miretra.Shared.Driver.Interfaces;

namespace Miretra.Shared.Driver.Classes
{
    public class ChecklistProvider : IChecklistProvider
    {
        private readonly IDriverAppVariables driverAppVariables;

        public ChecklistProvider(IDriverAppVariables driverAppVariables)
        {
            this.driverAppVariables = driverAppVariables;
        }

        public void CheckProduct(Order order, Product product)
        {
            var ordersChecklists = driverAppVariables.OrdersChecklists;
            if (!ordersChecklists.ContainsKey(order.Id))
            {
                ordersChecklists.Add(order.Id, new List<string>());
            }

            // Products are matched by name. Checking a product twice adds no duplicate, and two
            // products sharing a name share one tick.
            if (!ordersChecklists[order.Id].Contains(product.Name))
            {
                ordersChecklists[order.Id].Add(product.Name);
            }

            driverAppVariables.OrdersChecklists = ordersChecklists;
        }

        public void UncheckProduct(Order order, Product product)
        {
            var ordersChecklists = driverAppVariables.OrdersChecklists;
            if (ordersChecklists.ContainsKey(order.Id) && ordersChecklists[order.Id].Contains(product.Name))
            {
                ordersChecklists[order.Id].Remove(product.Name);
                driverAppVariables.OrdersChecklists = ordersChecklists;
            }
        }

        public bool ChecklistCompleted(Order order)
        {
            var ordersChecklists = driverAppVariables.OrdersChecklists;
            if (order == null || !ordersChecklists.ContainsKey(order.Id))
            {
                return false;
            }

            // Only the first cart is inspected. Vendor-delivered products count as checked, an
            // empty product list yields true, and a missing cart or product list yields false.
            return order.Cart?.FirstOrDefault()?.Products
                ?.All(p => ordersChecklists[order.Id].Contains(p.Name) || p.VendorDelivered) ?? false;
        }

        public List<string> GetCheckedProducts(Order order)
        {
            var ordersChecklists = driverAppVariables.OrdersChecklists;
            if (order == null || !ordersChecklists.ContainsKey(order.Id))
            {
                return new List<string>();
            }

            // Returns the stored list itself; changes made to it are persisted only when
            // OrdersChecklists is assigned again.
            return ordersChecklists[order.Id];
        }
    }
}
