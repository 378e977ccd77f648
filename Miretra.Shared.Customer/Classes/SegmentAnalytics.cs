/*
 * Sends Segment track events for customer actions in the app, such as page views, cart changes,
 * order creation, checkout steps, login, signup and support contacts. Each public method builds a
 * Segment Properties dictionary, usually with a "category" and a "label", and passes it to
 * Analytics.Client.Track with the current user id and the options from DefaultOptions.
 * DefaultOptions is rebuilt on every read from the device, language, AppsFlyer and app-variable
 * adapters. Order-related methods read the shared order held by the order creator. Custom orders
 * are split into pickup and buy flows by whether the first cart's TotalPrice equals zero.
 */
using System;
using Miretra.Shared.Customer.Interfaces;
using Segment;
using System.Collections.Generic;
using System.Linq;
using Miretra.Models.Enums;
using Miretra.Models.Customer;
using Miretra.Models.Api;
using Segment.Model;
using Miretra.IAdapters;
using Product = Miretra.Models.Customer.Product;
using Location = Miretra.Models.Customer.Location;
using Order = Miretra.Models.Customer.Order;

namespace Miretra.Shared.Customer.Classes
{
    public class SegmentAnalytics : IAnalytics
    {
        /// <summary>
        /// Holds the order in progress; most order events read its Order property at call time, so
        /// they report whatever that order holds when the event fires.
        /// </summary>
        private readonly IOrderCreator _orderCreator;
        private readonly ICustomerAppVariables _appVariables;
        private readonly IDeviceInfoAdapter _deviceInfoAdapter;
        private readonly IAppsFlyerAdapter _appsFlyerAdapter;
        private readonly ILanguageAdapter _languageAdapter;
        /// <summary>
        /// Category sent with marketplace events such as product, cart, vendor and search events.
        /// </summary>
        private readonly string _marketPlaceCategory = "MarketPlace";

        /// <summary>
        /// Stores the injected adapters without null checks; only SetCurrentPage guards against a
        /// null order creator.
        /// </summary>
        public SegmentAnalytics(ICustomerAppVariables appVariables,
            IDeviceInfoAdapter deviceInfoAdapter, IAppsFlyerAdapter appsFlyerAdapter, IOrderCreator orderCreator, ILanguageAdapter languageAdapter)
        {
            _orderCreator = orderCreator;
            _appVariables = appVariables;
            _deviceInfoAdapter = deviceInfoAdapter;
            _appsFlyerAdapter = appsFlyerAdapter;
            _languageAdapter = languageAdapter;
        }
        /// <summary>
        /// Builds a new Options instance on each read, so each Track call, even two in one method,
        /// carries the device, language, AppsFlyer id and identity as they are at that moment.
        /// </summary>
        private Options DefaultOptions
        {
            get
            {
                Options options = new Options();

                // The context carries device details, a locale and the app name. Any language
                // other than English is reported as "ar-kw".
                Context context = new Context
                {
                    {"device", new Dictionary<string, Object>()
                {
                    {"id", _deviceInfoAdapter.UniqueId},
                    {"manufacturer", _deviceInfoAdapter.Manufacturer},
                    {"model", _deviceInfoAdapter.Model },
                    {"type", _deviceInfoAdapter.Os }
                
                } },
                    {"locale", new Dictionary<string, string>()
                {

                        {"language", _languageAdapter.CurrentLanguage == Language.English ? "en-us" : "ar-kw"}
            }  },
                    {"app", new Dictionary<string, string>()
                {

                        {"name", "Miretra"}
            }  }
                };

                // SetContext returns the options it was called on; the result is assigned back so
                // the chained instance is the one used.
                options = options.SetContext(context);
                options.SetIntegration("AppsFlyer", true);
                // The indexer replaces the plain true value set by SetIntegration with a settings
                // dictionary holding the AppsFlyer id, so the entry sent is the dictionary.
                options.Integrations["AppsFlyer"] = new Dictionary<string, object>
                {
                    {
                        "appsFlyerId", _appsFlyerAdapter.AppsFlyerUID
                    }
                };
                // An anonymous id is attached only when there is no user id. For example, if User
                // is null, User?.Id is null, so every Track call sends a null user id plus the
                // stored anonymous id.
                if (string.IsNullOrEmpty(_appVariables.User?.Id))
                {
                    options.SetAnonymousId(_appVariables.SegmentAnonymousId);
                }
                

                return options;

            }

        }

        /// <summary>
        /// Maps a page to one event, and pages not listed in the switch send nothing. The whole
        /// body is in a try/catch that discards any exception, so a failure while building or
        /// sending the event never reaches the caller. No other method here catches exceptions.
        /// </summary>
        public void SetCurrentPage(PageName pageName)
        {
            try
            {
                // The vendor label is "miretra" for custom orders and the vendor's name otherwise.
                // It stays empty when there is no order.
                var vendorName = string.Empty;
                if (_orderCreator?.Order != null)
                {
                    if (!_orderCreator.Order.CustomOrder)
                    {
                        vendorName = _orderCreator.Order.Vendor?.Name;
                    }
                    else
                    {
                        vendorName = "miretra";
                    }

                }
                // A missing vendor or vendor name leaves vendorName null, so it is reset to an
                // empty string to avoid sending a null label.
                if (string.IsNullOrEmpty(vendorName))
                {
                    vendorName = "";
                }

                switch (pageName)
                {
                    // The label is the order's CategoryId, or null when there is no order.
                    case PageName.ProductList:
                        Analytics.Client.Track(_appVariables.User?.Id
                            , "CategoryView"
                            , new Segment.Model.Properties { { "category", _marketPlaceCategory }, { "label", _orderCreator?.Order?.CategoryId } }, DefaultOptions);
                        break;
                    case PageName.ProductPage:
                        Analytics.Client.Track(_appVariables.User?.Id
                            , "VendorView"
                            , new Segment.Model.Properties { { "category", _marketPlaceCategory }, { "label", vendorName } }, DefaultOptions);
                        break;
                    // The label is the first cart's TotalPrice, or null when the order or its cart
                    // is missing or empty.
                    case PageName.ShoppingCart:
                        Analytics.Client.Track(_appVariables.User?.Id
                            , "CartView"
                            , new Segment.Model.Properties { { "category", _marketPlaceCategory }, { "label", _orderCreator?.Order?.Cart?.FirstOrDefault()?.TotalPrice } }, DefaultOptions);
                        break;
                    case PageName.CustomAddProduct:
                        Analytics.Client.Track(_appVariables.User?.Id
                            , "CustomProductView"
                            , new Segment.Model.Properties { { "category", "CustomAddProduct" } }, DefaultOptions);
                        break;

                }
            }
            catch (Exception)
            {
                //Do nothing
            }
           
        }

        /// <summary>
        /// Needs a non-null Order, because it is read without a null check. A non-vendor
        /// (non-custom) order sends VendorOrderCreated and returns. Custom orders send either
        /// CustomPickupOrderCreated or CustomBuyOrderCreated.
        /// </summary>
        public void TrackOrderCreated()
        {
            var order = _orderCreator.Order;
            if (!order.CustomOrder)
            {
                Analytics.Client.Track(_appVariables.User?.Id, "VendorOrderCreated", VendorOrderAttributes(order), DefaultOptions);
                return;
            }

            // The comparison is on a nullable decimal. A first-cart total of 0 means pickup and
            // 12.5 means buy. A null or empty cart gives null, and null == 0 is false while null
            // != 0 is true, so such an order is reported as a buy order.
            if (order.CustomOrder && order.Cart?.FirstOrDefault()?.TotalPrice == default(decimal))
                Analytics.Client.Track(_appVariables.User?.Id, "CustomPickupOrderCreated", CustomOrderAttributes(order, "CustomPickup"), DefaultOptions);
            else if (order.CustomOrder && order.Cart?.FirstOrDefault()?.TotalPrice != default(decimal))
            {
                Analytics.Client.Track(_appVariables.User?.Id, "CustomBuyOrderCreated", CustomOrderAttributes(order, "CustomBuy"), DefaultOptions);
            }
        }
        public void TrackCustomPickupOrderValid()
        {
            Analytics.Client.Track(_appVariables.User?.Id, "CustomPickupOrderValid", new Segment.Model.Properties
                {
                    { "category", "CustomPickup" }
                }, DefaultOptions);
        }
        public void TrackCustomBuyOrderValid()
        {
            Analytics.Client.Track(_appVariables.User?.Id, "CustomBuyOrderValid", new Segment.Model.Properties
                {
                    { "category", "CustomBuy" }
                }, DefaultOptions);
        }
        /// <summary>
        /// Only custom orders produce an event, split into pickup and buy the same way as in
        /// TrackOrderCreated. The label is the totalValue passed in, not the cart total. Vendor
        /// orders send nothing here.
        /// </summary>
        public void TrackCheckoutValid(int hashCode, decimal totalValue, decimal deliveryFee, decimal serviceFee)
        {
            if (_orderCreator.Order.CustomOrder && _orderCreator.Order.Cart?.FirstOrDefault()?.TotalPrice == default(decimal))
            {

                Analytics.Client.Track(_appVariables.User?.Id, "CustomPickupCheckoutValid", new Segment.Model.Properties
                {
                    { "category", "CustomPickup" },
                    { "label", totalValue },
                    { "deliveryFees", deliveryFee },
                    { "serviceFees", serviceFee },
                    { "promoCode", _orderCreator.Order?.PromoCode },


                }, DefaultOptions);
            }
            else if (_orderCreator.Order.CustomOrder && _orderCreator.Order.Cart?.FirstOrDefault()?.TotalPrice != default(decimal))
            {
                Analytics.Client.Track(_appVariables.User?.Id, "CustomBuyCheckoutValid", new Segment.Model.Properties
                {
                    { "category", "CustomBuy" },
                    { "label", totalValue },
                    { "deliveryFees", deliveryFee },
                    { "serviceFees", serviceFee },
                    { "promoCode", _orderCreator.Order?.PromoCode }
                }, DefaultOptions);
            }
        }
        /// <summary>
        /// Sends the product name as the label, or null when the product is null.
        /// </summary>
        public void TrackAddtoCart(Product product)
        {
            Analytics.Client.Track(_appVariables.User?.Id, "AddtoCart", new Segment.Model.Properties { { "category", _marketPlaceCategory }, { "label", product?.Name } }, DefaultOptions);
        }

        public void TrackRemovefromCart(Product product)
        {
            Analytics.Client.Track(_appVariables.User?.Id, "RemovefromCart", new Segment.Model.Properties { { "category", _marketPlaceCategory }, { "label", product?.Name } }, DefaultOptions);
        }

        public void TrackProduct(Product product)
        {
            Analytics.Client.Track(_appVariables.User?.Id, "ProductView", new Segment.Model.Properties { { "category", _marketPlaceCategory }, { "label", product?.Name } }, DefaultOptions);
        }

        /// <summary>
        /// The only call that null-checks Analytics.Client. The label is the first cart's total,
        /// and grandTotal is the caller's totalValue.
        /// </summary>
        public void TrackVendorCheckout(int hashCode, decimal totalValue)
        {
            Analytics.Client?.Track(_appVariables.User?.Id, "VendorCheckout", new Segment.Model.Properties {
                { "category", _marketPlaceCategory },
                { "label", _orderCreator.Order?.Cart?.FirstOrDefault().TotalPrice },
                { "promoCode", _orderCreator.Order?.PromoCode },
                { "grandTotal", totalValue },
            }, DefaultOptions);
        }

        /// <summary>
        /// Needs a non-null Order. The pickup/buy check uses the same nullable comparison as in
        /// TrackOrderCreated, so orderType always ends up as one of the two values. After
        /// ProductSpecify, four more events always fire, one for each product field.
        /// </summary>
        public void TrackCustomOrderProductSpecify(Product product)
        {
            string orderType = string.Empty;
            if (_orderCreator.Order.Cart?.FirstOrDefault()?.TotalPrice == default(decimal))
            {
                orderType = "CustomPickup";
            }
            else if (_orderCreator.Order.Cart?.FirstOrDefault()?.TotalPrice != default(decimal))
            {
                orderType = "CustomBuy";
            }
            if (!string.IsNullOrEmpty(orderType))
                Analytics.Client.Track(_appVariables.User?.Id, "ProductSpecify", new Segment.Model.Properties
                    {
                        { "category", orderType },
                        { "label", product?.Name }
                    }, DefaultOptions);

            Analytics.Client.Track(_appVariables.User?.Id, "ProductName", new Segment.Model.Properties { { "category", "CustomAddProduct" }, { "label", product?.Name } }, DefaultOptions);
            Analytics.Client.Track(_appVariables.User?.Id, "ProductDescription", new Segment.Model.Properties { { "category", "CustomAddProduct" }, { "label", product?.Description } }, DefaultOptions);
            Analytics.Client.Track(_appVariables.User?.Id, "ProductAmount", new Segment.Model.Properties { { "category", "CustomAddProduct" }, { "label", product?.Quantity } }, DefaultOptions);
            Analytics.Client.Track(_appVariables.User?.Id, "ProductPrice", new Segment.Model.Properties { { "category", "CustomAddProduct" }, { "label", product?.Price } }, DefaultOptions);
            // AddImage is sent only when the product has an ImageUrl. An empty string still counts
            // as having one.
            if (product?.ImageUrl != null)
                Analytics.Client.Track(_appVariables.User?.Id, "AddImage", new Segment.Model.Properties { { "category", "CustomAddProduct" } }, DefaultOptions);
        }

        /// <summary>
        /// Needs a non-null Order and a non-null location, because location is dereferenced
        /// directly. The label is the area id of the detailed address.
        /// </summary>
        public void TrackCustomOrderPickupSpecify(Location location)
        {
            string orderType = string.Empty;
            if (_orderCreator.Order.Cart?.FirstOrDefault()?.TotalPrice == default(decimal))
            {
                orderType = "CustomPickup";
            }
            else if (_orderCreator.Order.Cart?.FirstOrDefault()?.TotalPrice != default(decimal))
            {
                orderType = "CustomBuy";
            }
            if (!string.IsNullOrEmpty(orderType))
                Analytics.Client.Track(_appVariables.User?.Id, "PickupSpecify", new Segment.Model.Properties
                    {
                        { "category", orderType },
                        { "label", location.DetailedAddress?.AreaModel?.Id }
                    }, DefaultOptions);
        }

        public void TrackCustomOrderDeliverySpecify(Location location)
        {
            // Builds a multi-line address in which each part is preceded by a newline.
            // string.Format renders null parts as empty. For example, area 5 with no street gives
            // "\nArea: 5, \nStreet: , ...".
            string deliveryAddress = string.Format("\nArea: {0}, \nStreet: {1}, \nStreet number: {2}, \nBlock: {3}, \nFlat number: {4}, \nFloor: {5}"
                , location?.DetailedAddress?.AreaModel?.Id, location?.DetailedAddress?.Street, location?.DetailedAddress?.StreetNumber, location?.DetailedAddress?.Block, location?.DetailedAddress?.FlatNumber,
                location?.DetailedAddress?.Floor);
            string orderType = string.Empty;
            if (_orderCreator.Order.Cart?.FirstOrDefault()?.TotalPrice == default(decimal))
            {
                orderType = "CustomPickup";
            }
            else if (_orderCreator.Order.Cart?.FirstOrDefault()?.TotalPrice != default(decimal))
            {
                orderType = "CustomBuy";
            }
            if (!string.IsNullOrEmpty(orderType))
                Analytics.Client.Track(_appVariables.User?.Id, "DeliverySpecify", new Segment.Model.Properties
                    {
                        { "category", orderType },
                        { "label", deliveryAddress }
                    }, DefaultOptions);
        }

        /// <summary>
        /// Sends the note text as the label unchanged. A null or empty note is still tracked.
        /// </summary>
        public void TrackSpecialNoteAdded(string specialNote)
        {
            Analytics.Client.Track(_appVariables.User?.Id, "SpecialNoteAdd", new Segment.Model.Properties { { "category", _marketPlaceCategory }, { "label", specialNote } }, DefaultOptions);
        }
        /// <summary>
        /// Sends the referral code as the label under the "Share &amp; Earn" category.
        /// </summary>
        public void TrackShareButton(string referralCode, bool IsOpenedFromNotification = false)
        {
            Analytics.Client.Track(_appVariables.User?.Id, "ShareButton", new Segment.Model.Properties { { "category", "Share & Earn" }, { "label", referralCode } }, DefaultOptions);
        }
        /// <summary>
        /// Builds the order properties for vendor orders. grandTotal is the first cart's TotalPrice
        /// plus Fee, with a null Fee counted as 0, plus UsedWalletCredits. For example, 10 + 1.5 +
        /// 2 gives 13.5. If TotalPrice or UsedWalletCredits is null, the lifted sum is null and
        /// grandTotal becomes 0.
        /// </summary>
        private Properties VendorOrderAttributes(Order order)
        {
            var grantTotalValue = (order?.Cart?.FirstOrDefault()?.TotalPrice) + (order?.Fee ?? decimal.Zero) + order?.UsedWalletCredits;

            decimal grandTotal = grantTotalValue ?? default;
            var productNames = "";

            // With more than one product, each name is put in front of the names collected so far.
            // Products A then B therefore give "B, A, ", in reverse order with a trailing comma.
            // One product gives just its name, and no products leave the label empty.
            if (order.Cart?.FirstOrDefault().Products.Count > 1)
            {
                foreach (var prod in order.Cart?.FirstOrDefault()?.Products)
                {
                    productNames = prod.Name + ", " + productNames;
                }

            }
            else if (order.Cart?.FirstOrDefault().Products.Count == 1)
            {
                productNames = order.Cart?.FirstOrDefault()?.Products?.FirstOrDefault().Name;
            }

            return new Segment.Model.Properties { { "category", _marketPlaceCategory }, { "label", productNames }, { "categoryName", order?.CategoryId },
                {"cartValue", order?.Cart?.FirstOrDefault()?.TotalPrice }, { "promoCode", order?.PromoCode } , {"grandTotal", grandTotal },
            };
        }
        /// <summary>
        /// Builds the same total and product-name label as VendorOrderAttributes. It adds the
        /// delivery address taken from order.To and the pickup area taken from order.From. The
        /// category is the caller's "CustomPickup" or "CustomBuy".
        /// </summary>
        private Properties CustomOrderAttributes(Order order, string category)
        {
            var grantTotalValue = (order?.Cart?.FirstOrDefault()?.TotalPrice) + (order?.Fee ?? decimal.Zero) + order?.UsedWalletCredits;

            decimal grandTotal = grantTotalValue ?? default;
            var productNames = "";

            if (order.Cart?.FirstOrDefault().Products.Count > 1)
            {
                foreach (var prod in order.Cart?.FirstOrDefault()?.Products)
                {
                    productNames = prod.Name + ", " + productNames;
                }

            }
            else if (order.Cart?.FirstOrDefault().Products.Count == 1)
            {
                productNames = order.Cart?.FirstOrDefault()?.Products?.FirstOrDefault().Name;
            }

            // Formats the delivery address with the same layout as
            // TrackCustomOrderDeliverySpecify, with null parts left blank.
            var deliveryAdress = string.Format("\nArea: {0}, \nStreet: {1}, \nStreet number: {2}, \nBlock: {3}, \nFlat number: {4}, \nFloor: {5}"
                 , order.To?.DetailedAddress?.AreaModel?.Id, order.To?.DetailedAddress?.Street, order.To?.DetailedAddress?.StreetNumber, order.To?.DetailedAddress?.Block, order.To?.DetailedAddress?.FlatNumber,
                 order.To?.DetailedAddress?.Floor);
            // pickupArea reads DetailedAddress.AreaId, while deliveryAddress uses AreaModel.Id.
            // The fee fields come straight from the order and may be null.
            return new Segment.Model.Properties
                {
                    { "category", category },
                    { "label", productNames },
                    { "pickupArea", order?.From?.DetailedAddress.AreaId },
                    { "deliveryAddress", deliveryAdress },
                    { "deliveryFees", order?.DeliveryFee },
                    { "serviceFees", order?.ServiceFee },
                    { "promoCode", order?.PromoCode },
                    { "grandTotal", grandTotal },
                };
        }

        /// <summary>
        /// Sends a customer-care event with a category and no label.
        /// </summary>
        public void TrackWhatsAppButtonClick()
        {
            Analytics.Client.Track(_appVariables.User?.Id, "WhatsAppButtonClick",
            new Segment.Model.Properties { { "category", "Customer Care" } }, DefaultOptions);
        }

        public void TrackCustomerCareFormSubmission()
        {
            // Uses the same event name as TrackSignupFormSubmission. The two are told apart only
            // by the category: "Customer Care" here and "Signup" there.
            Analytics.Client.Track(_appVariables.User?.Id, "FormSubmission",
            new Segment.Model.Properties { { "category", "Customer Care" } }, DefaultOptions);
        }


        /// <summary>
        /// Login and forgot-password events share the "Login" category.
        /// </summary>
        public void TrackLoginButtonClick()
        {
            Analytics.Client.Track(_appVariables.User?.Id, "LoginButtonClick",
            new Segment.Model.Properties { { "category", "Login" } }, DefaultOptions);
        }

        public void TrackForgotPasswordClick()
        {
            Analytics.Client.Track(_appVariables.User?.Id, "ForgotPasswordClick",
            new Segment.Model.Properties { { "category", "Login" } }, DefaultOptions);
        }

        public void TrackSignupFormSubmission()
        {
            Analytics.Client.Track(_appVariables.User?.Id, "FormSubmission",
            new Segment.Model.Properties { { "category", "Signup" } }, DefaultOptions);
        }

        /// <summary>
        /// Sends a signup event with no label once verification is complete.
        /// </summary>
        public void TrackVerificationComplete()
        {
            Analytics.Client.Track(_appVariables.User?.Id, "VerificationComplete",
            new Segment.Model.Properties { { "category", "Signup" } }, DefaultOptions);
        }
        

        /// <summary>
        /// Checkout events share the "Checkout" category. Only the payment method, wallet and promo
        /// code events carry a label.
        /// </summary>
        public void TrackCheckoutChangeLocation()
        {
            Analytics.Client.Track(_appVariables.User?.Id, "ChangeLocation",
            new Segment.Model.Properties { { "category", "Checkout" } }, DefaultOptions);
        }

        public void TrackCheckoutAddNewAddress()
        {
            Analytics.Client.Track(_appVariables.User?.Id, "AddNewAddress",
            new Segment.Model.Properties { { "category", "Checkout" } }, DefaultOptions);
        }

        public void TrackCheckoutPaymentMethod(string paymentMethod)
        {
            Analytics.Client.Track(_appVariables.User?.Id, "PaymentMethod",
            new Segment.Model.Properties { { "category", "Checkout" }, { "label", paymentMethod } }, DefaultOptions);
        }

        /// <summary>
        /// The wallet amount is sent as a decimal label, not as text.
        /// </summary>
        public void TrackCheckoutWalletUse(decimal walletAmount)
        {
            Analytics.Client.Track(_appVariables.User?.Id, "WalletUse",
            new Segment.Model.Properties { { "category", "Checkout" }, { "label", walletAmount } }, DefaultOptions);
        }

        public void TrackCheckoutPromocode(string promocode)
        {
            Analytics.Client.Track(_appVariables.User?.Id, "Promocode",
            new Segment.Model.Properties { { "category", "Checkout" }, { "label", promocode } }, DefaultOptions);
        }

        /// <summary>
        /// Sends two events for one search: the typed pattern first, then the name of the product
        /// that was clicked.
        /// </summary>
        public void TrackProductSearch(Product product, string searchPattern)
        {
            Analytics.Client.Track(_appVariables.User?.Id, "SearchBarKeyword",
            new Segment.Model.Properties { { "category", this._marketPlaceCategory }, { "label", searchPattern } }, DefaultOptions);
            Analytics.Client.Track(_appVariables.User?.Id, "SearchResultsClick",
            new Segment.Model.Properties { { "category", this._marketPlaceCategory }, { "label", product?.Name } }, DefaultOptions);
        }

        /// <summary>
        /// The event name ends with Item2 and the label is Item1 as text. For example, (50, "Home")
        /// sends "ScrollDepthHome" with label "50". A null tuple or a null Item2 throws.
        /// </summary>
        public void TrackScrollDepth(Tuple<int, string> scrollParameters)
        {
            Analytics.Client.Track(_appVariables.User?.Id, $"ScrollDepth{scrollParameters.Item2.ToString()}",
            new Segment.Model.Properties { { "category", this._marketPlaceCategory }, { "label", $"{scrollParameters.Item1}" } }, DefaultOptions);
        }

        /// <summary>
        /// Sends no event.
        /// </summary>
        public void TrackCartAbandonment()
        {

        }


    }
}
