/*
 * Builds an Order step by step: Create starts a new order, and the Add methods set its category,
 * addresses and vendor. Create must run first because each Add method writes into Order, and
 * calling Create again discards the previous order.
 */
using System.Collections.Generic;
using Miretra.Models.Customer;
using Miretra.Shared.Customer.Interfaces;

namespace Miretra.Shared.Customer.Classes
{
    public class OrderCreator : IOrderCreator
    {
        private readonly ICustomerAppVariables _appVariables;

        public OrderCreator(ICustomerAppVariables appVariables) => _appVariables = appVariables;

        public Order Order { get; set; }

        /// <summary>
        /// UserId and Phone come from the current User. When no user is stored, the User getter
        /// returns a not-logged-in default, so these take that object's values. The order starts
        /// with one cart holding an empty product list.
        /// </summary>
        public void Create() => Order = new Order
        {
            UserId = _appVariables.User?.Id,
            Phone = _appVariables.User?.Phone,
            Cart = new List<Cart>
            {
                new Cart
                {
                    Products = new List<Product>()
                }
            }
        };

        public void AddCategory(Category category)
        {
            Order.CategoryName = category.Name;
            Order.CategoryId = category.Id;
        }

        public void AddDeliveryAddress(Location deliveryAddress) => Order.To = deliveryAddress;

        public void AddPickupAddress(Location pickupAddress) => Order.From = pickupAddress;

        public void AddVendor(Vendor vendor) => Order.Vendor = vendor;
    }
}
