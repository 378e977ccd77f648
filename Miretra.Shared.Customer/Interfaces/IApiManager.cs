/*
 * Declares the asynchronous server calls the customer app makes: vendor and product search,
 * geolocation, areas, user accounts, orders, addresses, promo codes, configuration and payments.
 * Every method returns a Task of ApiResponse. It is typed when data comes back and untyped when
 * the call only reports an outcome. Every method except UploadProductImage ends with a
 * handleBasicFailures flag that defaults to true, so a caller must pass false to change it.
 */
using Miretra.Models;
using Miretra.Models.Customer;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Miretra.Models.Enums;

namespace Miretra.Shared.Customer.Interfaces
{
    public interface IApiManager
    {
        Task<ApiResponse<List<Vendor>>> SearchForVendorsWithProducts(string searchPattern, string categoryName, string area, bool handleBasicFailures = true);

        /// <summary>
        /// Takes the same inputs as ICachedLocationsSearchManager.SetupNewLocationsSearch,
        /// including getMoreItems defaulting to false.
        /// </summary>
        Task<ApiResponse<List<VendorLocation>>> GetSearchLocations(string searchPattern, LatLon latLon, bool getMoreItems = false, bool handleBasicFailures = true);

        /// <summary>
        /// GetLocationFromAddress starts from free text, UpdateUserLocation from coordinates tied
        /// to a userId, and GetAddress from coordinates alone; all three yield a Location.
        /// </summary>
        Task<ApiResponse<Location>> GetLocationFromAddress(string searchAddress, bool handleBasicFailures = true);

        Task<ApiResponse<Location>> UpdateUserLocation(string userId, LatLon latLon, bool handleBasicFailures = true);
        Task<ApiResponse<Location>> GetAddress(LatLon latLon, bool handleBasicFailures = true);

        /// <summary>
        /// categoryId defaults to null, while IAreasCache takes a category string that defaults to
        /// empty instead.
        /// </summary>
        Task<ApiResponse<List<Area>>> GetAreas(string categoryId = null, bool handleBasicFailures = true);

        Task<ApiResponse<List<Vendor>>> GetVendors(string categoryId, string areaId, bool handleBasicFailures = true);

        Task<ApiResponse<List<Keyword>>> GetVendorKeywords(bool handleBasicFailures = true);

        Task<ApiResponse<HubService>> GetHubService(string hubName, bool handleBasicFailures = true);

        Task<ApiResponse<List<Product>>> GetProducts(string vendorId, bool handleBasicFailures = true);

        Task<ApiResponse> RegisterUser(string name, string email, string phone, bool handleBasicFailures = true);

        /// <summary>
        /// Unlike RegisterUser, this takes a userId and adds a shouldLogout flag defaulting to
        /// false.
        /// </summary>
        Task<ApiResponse> UpdateUserProfile(string userId, string name, string email, string phone, bool handleBasicFailures = true, bool shouldLogout = false);

        Task<ApiResponse> ChangePassword(string userId, string newPassword, bool handleBasicFailures = true);

        /// <summary>
        /// Needs both a login and a userId, plus a pushDeviceId, and returns the User on success.
        /// </summary>
        Task<ApiResponse<User>> Login(string login, string userId, string password, string pushDeviceId, bool handleBasicFailures = true);

        Task<ApiResponse> NewPassword(string login, bool handleBasicFailures = true);

        /// <summary>
        /// This is the only method without handleBasicFailures; it takes a raw Stream instead of a
        /// model and returns a string.
        /// </summary>
        Task<ApiResponse<string>> UploadProductImage(Stream mediaStream);

        /// <summary>
        /// removeCreds defaults to true, so a plain Logout(user) uses it unless false is passed.
        /// </summary>
        Task<ApiResponse> Logout(User user, bool handleBasicFailures = true, bool removeCreds = true);

        /// <summary>
        /// PostNewOrder and ValidateOrder both take a whole Order; posting returns an Order, while
        /// validation returns an OrderValidationResult.
        /// </summary>
        Task<ApiResponse<Order>> PostNewOrder(Order order, bool handleBasicFailures = true);
        Task<ApiResponse<OrderValidationResult>> ValidateOrder(Order order, bool handleBasicFailures = true);

        /// <summary>
        /// Paged by limit and offset, which default to 15 and 0.
        /// </summary>
        Task<ApiResponse<OrdersList>> GetUserOrders(string userId, int limit = 15, int offset = 0, bool handleBasicFailures = true);

        /// <summary>
        /// withMapUrls defaults to true.
        /// </summary>
        Task<ApiResponse<Order>> GetOrderDetails(string userId, string orderId, bool handleBasicFailures = true, bool withMapUrls = true);

        /// <summary>
        /// Takes four size values and a margin as ints alongside the user and order ids.
        /// </summary>
        Task<ApiResponse<OrderMapResponse>> GetRouteMap(string userId, string orderId, int width, int height, int maxRouteWidth, int maxRouteHeight, int margin, bool handleBasicFailures = true);

        Task<ApiResponse<UserPosition>> GetDriverPosition(string driverId, bool handleBasicFailures = true);

        Task<ApiResponse> PostSupportRequest(SupportRequest supportRequest, bool handleBasicFailures = true);

        Task<ApiResponse<Location>> AddUserAddress(Location address, string userId, bool handleBasicFailures = true);

        Task<ApiResponse> DeleteUserAddress(string userId, string addressId, bool handleBasicFailures = true);

        Task<ApiResponse<Vendor>> GetVendor(string vendorId, bool handleBasicFailures = true);

        Task<ApiResponse> UpdateUserSavedAddress(string userId, Location address, bool handleBasicFailures = true);

        Task<ApiResponse<PromoCode>> VerifyPromoCode(string promoCode, bool handleBasicFailures = true);
        /// <summary>
        /// VerifyPromoCode needs only the code; AddPromoCode also ties it to a userId.
        /// </summary>
        Task<ApiResponse<PromoCode>> AddPromoCode(string userId, string promoCode, bool handleBasicFailures = true);

        Task<ApiResponse<RemoteConfig>> GetConfigData(bool handleBasicFailures = true);

        Task<ApiResponse<string>> CreateNewOnlinePayment(Order order, string userId, bool handleBasicFailures = true);

        Task<ApiResponse<List<SpecialOffer>>> GetSpecialOffers(bool handleBasicFailures = true);

        /// <summary>
        /// Returns a string result instead of an updated Order.
        /// </summary>
        Task<ApiResponse<string>> ChangePaymentType(string orderId, string userId, PaymentMethod paymentMethod, bool handleBasicFailures = true);
    }
}
