/*
 * Checks properties computed from raw fields of the customer and driver order models. It covers
 * status strings turned into enums and order type from flags and subtotal. It also covers delivery
 * time, the driver's next action along a status sequence, building types, location texts, promo
 * descriptions and cart totals. Each test builds objects with initializers and asserts getter
 * results, while the Customer and Driver aliases pick the two model namespaces.
 */
using System;
using System.Linq;
using Miretra.Models.Driver.Enum;
using Miretra.Models.Enums;
using Xunit;
using ApiFlags = Miretra.Models.Api.OrderFlags;
using Customer = Miretra.Models.Customer;
using Driver = Miretra.Models.Driver;

namespace Miretra.Tests.Models
{
    public class ModelsTests
    {
        [Fact]
        public void CustomerOrderReadsStatusAndCustomFlag()
        {
            // A PrevStatus that names no status gives Unknown instead of throwing, unlike the
            // driver model's StatusEnum below.
            var order = new Customer.Order { Status = "Placed", PrevStatus = "not a status", Flags = ApiFlags.CustomOrder | ApiFlags.PICKUP_ARRIVED };

            Assert.Equal(OrderStatus.Placed, order.StatusEnum);
            Assert.Equal(OrderStatus.Unknown, order.PrevStatusEnum);
            Assert.True(order.CustomOrder);
            // With no flags set, the order is not custom.
            Assert.False(new Customer.Order().CustomOrder);
        }

        [Fact]
        public void DriverOrderTypeComesFromFlagsAndSubtotal()
        {
            // The CustomOrder flag with a subtotal is a custom buy; with the default subtotal of
            // zero it is a custom pickup. Without that flag the order is a vendor order, whatever
            // its subtotal.
            Assert.Equal(OrderType.CustomBuy, new Driver.Order { Flags = ApiFlags.CustomOrder, SubtotalValue = 3 }.OrderType);
            Assert.Equal(OrderType.CustomPickp, new Driver.Order { Flags = ApiFlags.CustomOrder }.OrderType);
            Assert.Equal(OrderType.Vendor, new Driver.Order { Flags = ApiFlags.PICKUP_ARRIVED, SubtotalValue = 3 }.OrderType);
        }

        [Fact]
        public void DriverOrderDeliveryTimeAddsPreparationAndDelivery()
        {
            var created = new DateTime(2026, 12, 10, 12, 0, 0);

            // Thirty plus fifteen gives 45 minutes. With no preparation time the result is the
            // creation time itself, so the delivery estimate alone adds nothing.
            Assert.Equal(created.AddMinutes(45), new Driver.Order { CreatedAt = created, CustomerEstimatedDeliveryTime = 30, EstimatedPreparationTime = 15 }.DeliveryTime);
            Assert.Equal(created, new Driver.Order { CreatedAt = created, CustomerEstimatedDeliveryTime = 30 }.DeliveryTime);
        }

        [Fact]
        public void StatusesWrittenByTheDriverLeadToTheNextAction()
        {
            // Starting at SendingToTheRecipient, the expected action is arriving at the pickup,
            // and nothing is picked up yet.
            var order = new Driver.Order { Status = OrderStatus.SendingToTheRecipient.ToString() };
            var steps = new[]
            {
                (OrderStatus.ARRIVED_PICKUP, OrderDriverAction.OrderPickedUp),
                (OrderStatus.PICKED_UP, OrderDriverAction.NavigateToDestination),
                (OrderStatus.GOING_TO_DESTINATION, OrderDriverAction.ArrivedDestination),
                (OrderStatus.ARRIVED_DESTINATION, OrderDriverAction.OrderDelivered),
                (OrderStatus.DELIVERED, OrderDriverAction.None)
            };

            Assert.Equal(OrderDriverAction.ArrivedPickup, order.DriverExpectedAction);
            Assert.False(order.PickedUp);
            foreach (var (status, action) in steps)
            {
                // Each step records the old status in PrevStatus before writing the next, so both
                // fields advance together.
                order.PrevStatus = order.Status;
                order.Status = status.ToString();
                Assert.Equal(action, order.DriverExpectedAction);
            }

            // After the sequence has passed the pickup, PickedUp reads true.
            Assert.True(order.PickedUp);
            Assert.Equal(OrderStatus.none, new Driver.Order().StatusEnum);
            // A missing status gives none, but an unknown one throws ArgumentException, as
            // Enum.Parse does.
            Assert.Throws<ArgumentException>(() => new Driver.Order { Status = "lost" }.StatusEnum);
        }

        [Fact]
        public void DriverOrderProgressFollowsTheExpectedAction()
        {
            Assert.Equal(0, new Driver.Order { Status = "order_accepted_on_road" }.OrderProgress);
            // Only the destination status gives a nonzero share here: 4 of 8. The other two
            // strings give 0.
            Assert.Equal(4d / 8, new Driver.Order { Status = "order_at_destination" }.OrderProgress);
            Assert.Equal(0, new Driver.Order { Status = "ReadyToBeSentToRecipient" }.OrderProgress);
        }

        [Fact]
        public void BuildingTypeIsParsedFromItsName()
        {
            // Villa reads as House and Internal_Building as Apartment. An unknown name gives None
            // on the customer model but unknown on the driver model, which also gives unknown when
            // no name is set.
            Assert.Equal(BuildingType.House, new Customer.AddressDetails { BuildingType = BuildingType.Villa.ToString() }.BuildingTypeEnum);
            Assert.Equal(BuildingType.Apartment, new Customer.AddressDetails { BuildingType = "Internal_Building" }.BuildingTypeEnum);
            Assert.Equal(BuildingType.None, new Customer.AddressDetails { BuildingType = "Tent" }.BuildingTypeEnum);
            Assert.Equal(BuildingType.Office, new Driver.AddressDetails { BuildingType = "Office_Building" }.BuildingTypeEnum);
            Assert.Equal(BuildingType.unknown, new Driver.AddressDetails { BuildingType = "Tent" }.BuildingTypeEnum);
            Assert.Equal(BuildingType.unknown, new Driver.AddressDetails().BuildingTypeEnum);
        }

        [Fact]
        public void LocationsReadExtraInstructionsAndContact()
        {
            var location = new Customer.Location { ExtraInstructions = "AvoidRingingDoorBell", Contact = "965 5000 1234" };

            Assert.Equal(ExtraInstructions.AvoidRingingDoorBell, location.ExtraInstructionsEnum);
            // Spaces are removed and a plus sign is put in front. A contact of one blank comes
            // back unchanged.
            Assert.Equal("+96550001234", location.Contact);
            Assert.Equal(" ", new Customer.Location { Contact = " " }.Contact);
            // Underscores become spaces, and a missing value stays null.
            Assert.Equal("Avoid Ringing Door Bell", new Driver.Location { ExtraInstructions = "Avoid_Ringing_Door_Bell" }.ExtraInstructionsReadable);
            Assert.Null(new Driver.Location().ExtraInstructionsReadable);
        }

        [Fact]
        public void PromoCodeDescribesItsDiscount()
        {
            // Free delivery wins over a percentage, a percentage over a value, and the code is the
            // fallback when no discount is set.
            Assert.Equal("Free delivery", new Customer.PromoCode { FreeDelivery = true, PercentDiscount = 10 }.Description);
            Assert.Equal("10%", new Customer.PromoCode { PercentDiscount = 10, ValueDiscount = 2 }.Description);
            Assert.Equal("2 KD", new Customer.PromoCode { ValueDiscount = 2 }.Description);
            Assert.Equal("WELCOME", new Customer.PromoCode { Code = "WELCOME" }.Description);
        }

        [Fact]
        public void CustomerTotalsCountOnlyOrderedProductsWithTheirOptions()
        {
            var option = new Customer.ProductOption { Suboptions = new[] { new Customer.ProductSuboption { Price = 0.5m } }.ToList() };
            var cart = new Customer.Cart
            {
                Products = new[]
                {
                    new Customer.Product { Price = 2, Quantity = 2, SelectedOptions = new[] { option }.ToList() },
                    new Customer.Product { Price = 9, Quantity = 0 }
                }.ToList()
            };

            // The zero-quantity product adds nothing: the quantity is 2, and the total is 2 × (2 +
            // 0.5) = 5.
            Assert.Equal(2, cart.Quantity);
            Assert.Equal(5, cart.TotalPrice);
        }
    }
}
