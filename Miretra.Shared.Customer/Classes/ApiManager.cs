/*
 * Builds each customer API request from a relative path, a query string and an optional JSON or
 * image body, then passes it to one of two Send helpers. Each public method gives Send two
 * lambdas. The first issues the HTTP call on a freshly configured client. The second calls the
 * same public method again with the same arguments, so a repeated call rebuilds the request from
 * scratch. The client is disposed as soon as the raw response has been checked, before any
 * follow-up action runs. Ids in the path go through Escape, and query parameters go through Query,
 * which drops null values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Miretra.Models;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Interfaces;
using Miretra.Shared.Interfaces;
using Newtonsoft.Json;

namespace Miretra.Shared.Customer.Classes
{
    /// <summary>
    /// The customer app's calls to the Miretra API. Every request goes through a client configured by
    /// IHttpHelper with the current user's session and push device id; every answer is checked by
    /// IHttpHelper.CheckForFailures and then handed to InvokeAdditionalActionsIfNeeeded, which may log in
    /// again on 401 and repeat the same call.
    /// </summary>
    public class ApiManager : IApiManager
    {
        /// <summary>
        /// Supplies configured clients and the response checks that every call passes through.
        /// </summary>
        private readonly IHttpHelper _httpHelper;
        /// <summary>
        /// Read on every request for the current user's session and push device id.
        /// </summary>
        private readonly ICustomerAppVariables _appVariables;

        /// <summary>
        /// Stores both dependencies without checking them. A null one fails only when the first
        /// request is made.
        /// </summary>
        public ApiManager(IHttpHelper httpHelper, ICustomerAppVariables appVariables)
        {
            _httpHelper = httpHelper;
            _appVariables = appVariables;
        }

        #region catalogue

        /// <summary>
        /// Because the second lambda calls GetConfigData again, a repeated call gets a new client
        /// and reads the session again through ConfiguredClient.
        /// </summary>
        public Task<ApiResponse<RemoteConfig>> GetConfigData(bool handleBasicFailures = true)
            => Send<RemoteConfig>(c => c.GetAsync("config"),
                () => GetConfigData(handleBasicFailures), handleBasicFailures);

        /// <summary>
        /// A null categoryId is dropped by Query, so the request path becomes just "areas".
        /// </summary>
        public Task<ApiResponse<List<Area>>> GetAreas(string categoryId = null, bool handleBasicFailures = true)
            => Send<List<Area>>(c => c.GetAsync("areas" + Query(("categoryId", categoryId))),
                () => GetAreas(categoryId, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse<List<Vendor>>> GetVendors(string categoryId, string areaId, bool handleBasicFailures = true)
            => Send<List<Vendor>>(c => c.GetAsync("vendors" + Query(("categoryId", categoryId), ("areaId", areaId))),
                () => GetVendors(categoryId, areaId, handleBasicFailures), handleBasicFailures);

        /// <summary>
        /// Escape turns a null vendorId into an empty segment, which gives the path "vendors/".
        /// </summary>
        public Task<ApiResponse<Vendor>> GetVendor(string vendorId, bool handleBasicFailures = true)
            => Send<Vendor>(c => c.GetAsync("vendors/" + Escape(vendorId)),
                () => GetVendor(vendorId, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse<List<Product>>> GetProducts(string vendorId, bool handleBasicFailures = true)
            => Send<List<Product>>(c => c.GetAsync("vendors/" + Escape(vendorId) + "/products"),
                () => GetProducts(vendorId, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse<List<Keyword>>> GetVendorKeywords(bool handleBasicFailures = true)
            => Send<List<Keyword>>(c => c.GetAsync("keywords"),
                () => GetVendorKeywords(handleBasicFailures), handleBasicFailures);

        /// <summary>
        /// Each argument that is not null becomes its own query parameter. For example,
        /// searchPattern "tea &amp; milk" becomes searchPattern=tea%20%26%20milk, so the ampersand
        /// cannot split the query.
        /// </summary>
        public Task<ApiResponse<List<Vendor>>> SearchForVendorsWithProducts(string searchPattern, string categoryName, string area, bool handleBasicFailures = true)
            => Send<List<Vendor>>(c => c.GetAsync("search" + Query(("searchPattern", searchPattern), ("categoryName", categoryName), ("area", area))),
                () => SearchForVendorsWithProducts(searchPattern, categoryName, area, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse<List<SpecialOffer>>> GetSpecialOffers(bool handleBasicFailures = true)
            => Send<List<SpecialOffer>>(c => c.GetAsync("special-offers"),
                () => GetSpecialOffers(handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse<PromoCode>> VerifyPromoCode(string promoCode, bool handleBasicFailures = true)
            => Send<PromoCode>(c => c.GetAsync("promo-codes/" + Escape(promoCode)),
                () => VerifyPromoCode(promoCode, handleBasicFailures), handleBasicFailures);

        #endregion

        #region locations

        /// <summary>
        /// If latLon is null, both lat and lon are dropped. getMoreItems is always sent as "true"
        /// or "false". Numbers are formatted with the invariant culture, so 29.37 keeps its dot
        /// even on a device that uses a decimal comma.
        /// </summary>
        public Task<ApiResponse<List<VendorLocation>>> GetSearchLocations(string searchPattern, LatLon latLon, bool getMoreItems = false, bool handleBasicFailures = true)
            => Send<List<VendorLocation>>(c => c.GetAsync("locations/search" + Query(("searchPattern", searchPattern), ("lat", latLon?.Lat), ("lon", latLon?.Lon), ("getMoreItems", getMoreItems))),
                () => GetSearchLocations(searchPattern, latLon, getMoreItems, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse<Location>> GetLocationFromAddress(string searchAddress, bool handleBasicFailures = true)
            => Send<Location>(c => c.GetAsync("locations/geocode" + Query(("address", searchAddress))),
                () => GetLocationFromAddress(searchAddress, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse<Location>> GetAddress(LatLon latLon, bool handleBasicFailures = true)
            => Send<Location>(c => c.GetAsync("locations/reverse" + Query(("lat", latLon?.Lat), ("lon", latLon?.Lon))),
                () => GetAddress(latLon, handleBasicFailures), handleBasicFailures);

        #endregion

        #region user

        /// <summary>
        /// The anonymous object serializes its properties under their names as written (name,
        /// email, phone). Success here means status 201, not 200.
        /// </summary>
        public Task<ApiResponse> RegisterUser(string name, string email, string phone, bool handleBasicFailures = true)
            => Send(c => c.PostAsync("users", Json(new { name, email, phone })),
                () => RegisterUser(name, email, phone, handleBasicFailures), handleBasicFailures, HttpStatusCode.Created);

        public Task<ApiResponse<User>> Login(string login, string userId, string password, string pushDeviceId, bool handleBasicFailures = true)
            => Send<User>(c => c.PostAsync("users/login", Json(new { login, userId, password, pushDeviceId })),
                () => Login(login, userId, password, pushDeviceId, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse> NewPassword(string login, bool handleBasicFailures = true)
            => Send(c => c.PostAsync("users/new-password", Json(new { login })),
                () => NewPassword(login, handleBasicFailures), handleBasicFailures);

        /// <summary>
        /// With a null user, the id becomes an empty path segment and pushDeviceId serializes as
        /// null, because default settings include null values.
        /// </summary>
        public Task<ApiResponse> Logout(User user, bool handleBasicFailures = true, bool removeCreds = true)
            => Send(c => c.PostAsync("users/" + Escape(user?.Id) + "/logout", Json(new { pushDeviceId = user?.PushDeviceId, removeCreds })),
                () => Logout(user, handleBasicFailures, removeCreds), handleBasicFailures);

        public Task<ApiResponse> UpdateUserProfile(string userId, string name, string email, string phone, bool handleBasicFailures = true, bool shouldLogout = false)
            => Send(c => c.PutAsync("users/" + Escape(userId), Json(new { name, email, phone, shouldLogout })),
                () => UpdateUserProfile(userId, name, email, phone, handleBasicFailures, shouldLogout), handleBasicFailures);

        /// <summary>
        /// The new password is sent under the JSON key "password".
        /// </summary>
        public Task<ApiResponse> ChangePassword(string userId, string newPassword, bool handleBasicFailures = true)
            => Send(c => c.PutAsync("users/" + Escape(userId) + "/password", Json(new { password = newPassword })),
                () => ChangePassword(userId, newPassword, handleBasicFailures), handleBasicFailures);

        /// <summary>
        /// If latLon is null, lat and lon are still sent, as JSON nulls.
        /// </summary>
        public Task<ApiResponse<Location>> UpdateUserLocation(string userId, LatLon latLon, bool handleBasicFailures = true)
            => Send<Location>(c => c.PutAsync("users/" + Escape(userId) + "/location", Json(new { lat = latLon?.Lat, lon = latLon?.Lon })),
                () => UpdateUserLocation(userId, latLon, handleBasicFailures), handleBasicFailures);

        /// <summary>
        /// The whole address object is the body, and 201 Created is the expected status.
        /// </summary>
        public Task<ApiResponse<Location>> AddUserAddress(Location address, string userId, bool handleBasicFailures = true)
            => Send<Location>(c => c.PostAsync("users/" + Escape(userId) + "/addresses", Json(address)),
                () => AddUserAddress(address, userId, handleBasicFailures), handleBasicFailures, HttpStatusCode.Created);

        /// <summary>
        /// The address id goes into the path, and the full address is also sent as the body.
        /// </summary>
        public Task<ApiResponse> UpdateUserSavedAddress(string userId, Location address, bool handleBasicFailures = true)
            => Send(c => c.PutAsync("users/" + Escape(userId) + "/addresses/" + Escape(address?.Id), Json(address)),
                () => UpdateUserSavedAddress(userId, address, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse> DeleteUserAddress(string userId, string addressId, bool handleBasicFailures = true)
            => Send(c => c.DeleteAsync("users/" + Escape(userId) + "/addresses/" + Escape(addressId)),
                () => DeleteUserAddress(userId, addressId, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse<PromoCode>> AddPromoCode(string userId, string promoCode, bool handleBasicFailures = true)
            => Send<PromoCode>(c => c.PostAsync("users/" + Escape(userId) + "/promo-codes", Json(new { code = promoCode })),
                () => AddPromoCode(userId, promoCode, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse> PostSupportRequest(SupportRequest supportRequest, bool handleBasicFailures = true)
            => Send(c => c.PostAsync("support-requests", Json(supportRequest)),
                () => PostSupportRequest(supportRequest, handleBasicFailures), handleBasicFailures, HttpStatusCode.Created);

        /// <summary>
        /// This method has no handleBasicFailures parameter and always passes true. The repeat
        /// lambda resends the same stream object.
        /// </summary>
        public Task<ApiResponse<string>> UploadProductImage(Stream mediaStream)
            => Send<string>(c =>
                {
                    // The stream is rewound before each send, including a repeated one. Without
                    // this, a second attempt would start from where the first read stopped. A
                    // stream that cannot seek is sent from its current position.
                    if (mediaStream.CanSeek)
                    {
                        mediaStream.Position = 0;
                    }

                    var content = new StreamContent(mediaStream);
                    // Every upload is labelled image/jpeg, whatever the stream actually contains.
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/jpeg");
                    return c.PostAsync("images", content);
                },
                () => UploadProductImage(mediaStream), true, HttpStatusCode.Created);

        #endregion

        #region orders

        /// <summary>
        /// Posts the whole order and expects 200, unlike PostNewOrder, which expects 201.
        /// </summary>
        public Task<ApiResponse<OrderValidationResult>> ValidateOrder(Order order, bool handleBasicFailures = true)
            => Send<OrderValidationResult>(c => c.PostAsync("orders/validate", Json(order)),
                () => ValidateOrder(order, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse<Order>> PostNewOrder(Order order, bool handleBasicFailures = true)
            => Send<Order>(c => c.PostAsync("orders", Json(order)),
                () => PostNewOrder(order, handleBasicFailures), handleBasicFailures, HttpStatusCode.Created);

        /// <summary>
        /// Integers are never null, so limit and offset are always sent. With the defaults, the
        /// query is ?limit=15&amp;offset=0.
        /// </summary>
        public Task<ApiResponse<OrdersList>> GetUserOrders(string userId, int limit = 15, int offset = 0, bool handleBasicFailures = true)
            => Send<OrdersList>(c => c.GetAsync("users/" + Escape(userId) + "/orders" + Query(("limit", limit), ("offset", offset))),
                () => GetUserOrders(userId, limit, offset, handleBasicFailures), handleBasicFailures);

        /// <summary>
        /// withMapUrls is always present in the query, as "true" or "false".
        /// </summary>
        public Task<ApiResponse<Order>> GetOrderDetails(string userId, string orderId, bool handleBasicFailures = true, bool withMapUrls = true)
            => Send<Order>(c => c.GetAsync("users/" + Escape(userId) + "/orders/" + Escape(orderId) + Query(("withMapUrls", withMapUrls))),
                () => GetOrderDetails(userId, orderId, handleBasicFailures, withMapUrls), handleBasicFailures);

        /// <summary>
        /// All five size parameters are integers and are always appended, in the order given.
        /// </summary>
        public Task<ApiResponse<OrderMapResponse>> GetRouteMap(string userId, string orderId, int width, int height, int maxRouteWidth, int maxRouteHeight, int margin, bool handleBasicFailures = true)
            => Send<OrderMapResponse>(c => c.GetAsync("users/" + Escape(userId) + "/orders/" + Escape(orderId) + "/route-map"
                                                      + Query(("width", width), ("height", height), ("maxRouteWidth", maxRouteWidth), ("maxRouteHeight", maxRouteHeight), ("margin", margin))),
                () => GetRouteMap(userId, orderId, width, height, maxRouteWidth, maxRouteHeight, margin, handleBasicFailures), handleBasicFailures);

        /// <summary>
        /// The order id goes into the path through order?.Id, so a null order yields an empty
        /// segment. The same order is also sent as the body.
        /// </summary>
        public Task<ApiResponse<string>> CreateNewOnlinePayment(Order order, string userId, bool handleBasicFailures = true)
            => Send<string>(c => c.PostAsync("users/" + Escape(userId) + "/orders/" + Escape(order?.Id) + "/payments", Json(order)),
                () => CreateNewOnlinePayment(order, userId, handleBasicFailures), handleBasicFailures, HttpStatusCode.Created);

        /// <summary>
        /// With default serializer settings, the method is sent as its number. For example,
        /// PaymentMethod.KNet goes out as {"paymentMethod":2}.
        /// </summary>
        public Task<ApiResponse<string>> ChangePaymentType(string orderId, string userId, PaymentMethod paymentMethod, bool handleBasicFailures = true)
            => Send<string>(c => c.PutAsync("users/" + Escape(userId) + "/orders/" + Escape(orderId) + "/payment-type", Json(new { paymentMethod })),
                () => ChangePaymentType(orderId, userId, paymentMethod, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse<UserPosition>> GetDriverPosition(string driverId, bool handleBasicFailures = true)
            => Send<UserPosition>(c => c.GetAsync("drivers/" + Escape(driverId) + "/position"),
                () => GetDriverPosition(driverId, handleBasicFailures), handleBasicFailures);

        public Task<ApiResponse<HubService>> GetHubService(string hubName, bool handleBasicFailures = true)
            => Send<HubService>(c => c.GetAsync("hubs/" + Escape(hubName)),
                () => GetHubService(hubName, handleBasicFailures), handleBasicFailures);

        #endregion

        #region support methods

        /// <summary>
        /// Reads User each time it is called, so a session that changes between a call and its
        /// repeat is picked up. A null user passes null for both the session and the device id.
        /// </summary>
        private HttpClient ConfiguredClient()
            => _httpHelper.GetConfiguredClient(_appVariables.User?.Session, _appVariables.User?.PushDeviceId);

        /// <summary>
        /// Starts the request on a new client, lets CheckForFailures compare the result with
        /// expectedStatusCode (200 unless the caller says otherwise), then hands the checked
        /// response to the follow-up step. CallerMemberName fills caller with the public method's
        /// name, for example "GetVendor", because Send is called directly from that method's body.
        /// </summary>
        private async Task<ApiResponse<T>> Send<T>(Func<HttpClient, Task<HttpResponseMessage>> request, Func<Task<ApiResponse<T>>> sameCallAgain,
            bool handleBasicFailures, HttpStatusCode expectedStatusCode = HttpStatusCode.OK, [CallerMemberName] string caller = null)
        {
            ApiResponse<T> response;
            using (var client = ConfiguredClient())
            {
                // request(client) starts the call, and CheckForFailures is awaited inside the
                // using block. This keeps the client alive until the response has been read.
                response = await _httpHelper.CheckForFailures<T>(request(client), expectedStatusCode, caller);
            }

            // This runs after the client is disposed. Any repeat goes through sameCallAgain, which
            // builds its own client.
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response, sameCallAgain, handleBasicFailures);
        }

        /// <summary>
        /// Same flow as Send&lt;T&gt;, for calls whose answer has no typed body.
        /// </summary>
        private async Task<ApiResponse> Send(Func<HttpClient, Task<HttpResponseMessage>> request, Func<Task<ApiResponse>> sameCallAgain,
            bool handleBasicFailures, HttpStatusCode expectedStatusCode = HttpStatusCode.OK, [CallerMemberName] string caller = null)
        {
            ApiResponse response;
            using (var client = ConfiguredClient())
            {
                response = await _httpHelper.CheckForFailures(request(client), expectedStatusCode, caller);
            }

            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response, sameCallAgain, handleBasicFailures);
        }

        /// <summary>
        /// Serializes the body with JsonConvert and sends it as UTF-8 with the content type
        /// application/json.
        /// </summary>
        private static StringContent Json(object body)
            => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        /// <summary>
        /// Maps null to an empty string, then percent-encodes the value. For example, "a/b" becomes
        /// "a%2Fb", so a slash inside an id stays part of a single segment.
        /// </summary>
        private static string Escape(string pathSegment) => Uri.EscapeDataString(pathSegment ?? string.Empty);

        /// <summary>
        /// Builds a query string from name and value pairs. Pairs with a null value are dropped.
        /// Booleans become lower-case "true" or "false" rather than the "True" that
        /// Convert.ToString gives. Other values use the invariant culture, and only the values are
        /// escaped. For example, ("categoryId", null) and ("areaId", "5") give "?areaId=5".
        /// </summary>
        private static string Query(params (string Name, object Value)[] parameters)
        {
            var set = parameters.Where(p => p.Value != null)
                .Select(p => p.Name + "=" + Uri.EscapeDataString(p.Value is bool b
                    ? (b ? "true" : "false")
                    : Convert.ToString(p.Value, CultureInfo.InvariantCulture)))
                .ToList();

            // When every value was null, this returns an empty string, so the path gets no stray
            // "?".
            return set.Count == 0 ? string.Empty : "?" + string.Join("&", set);
        }

        #endregion
    }
}
