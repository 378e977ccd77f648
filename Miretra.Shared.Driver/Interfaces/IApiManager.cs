/*
 * Declares the server calls the driver app makes: login and logout, user lookup, fetching assigned
 * orders and a route map, order status, detail, cart, flag and photo updates, photo and
 * product-image uploads, position reports, and wallet charge and recharge. Every call is
 * asynchronous and returns an ApiResponse, typed when data comes back. Most methods take a flag
 * named handleBasicFailures or showDefaultMessages that defaults to true; OrdersRefreshProvider
 * passes false when polling assigned orders.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Miretra.Models;
using Miretra.Models.Driver;
using Miretra.Models.Driver.Enum;
using Miretra.Models.Api;
using Image = Miretra.Models.Api.Image;
using User = Miretra.Models.Driver.User;
using Order = Miretra.Models.Driver.Order;
using OrderMapResponse = Miretra.Models.OrderMapResponse;
using Miretra.Shared.Driver.Classes;

namespace Miretra.Shared.Driver.Interfaces
{
    public interface IApiManager
    {
        Task<ApiResponse<User>> Login(
            string login,
            string userId,
            string password,
            string pushDeviceId,
            bool trueLogin = false,
            bool handleBasicFailures = true);
        Task<ApiResponse> Logout(
            string pushDeviceId,
            bool trueLogout = false,
            bool handleBasicFailures = true);

        Task<ApiResponse<User>> GetUser(string userId, bool handleBasicFailures = true);

        /// <summary>
        /// OrdersRefreshProvider reads Code, RawContent, Content and Success from this response and
        /// may overwrite Content and Success itself.
        /// </summary>
        Task<ApiResponse<List<Order>>> GetAssignedOrders(string userId, bool handleBasicFailures = true);
        Task<ApiResponse<OrderMapResponse>> GetRouteMap(int width, int height, int margin, LatLon latLon1, LatLon latLon2, bool handleBasicFailures = true);

        Task<ApiResponse> UpdateOrderStatus(Order order, string userId, bool handleBasicFailures = true);
        Task<ApiResponse> UpdateOrder(Order order, string userId, OrderComplaint orderComplaint = OrderComplaint.none, bool handleBasicFailures = true);
        Task<ApiResponse> UpdateCart(Order order, string userId, OrderFlags newFlag=OrderFlags.None, bool showDefaultMessages = true);
        Task<ApiResponse> UpdateFlags(Order order, string userId, bool handleBasicFailures = true);
        Task<ApiResponse> UpdatePhotos(Order order, string userId, bool showDefaultMessages = true);
        Task<ApiResponse<Image>> UploadPhoto(Stream mediaStream, bool showDefaultMessages = true);

        Task<ApiResponse> ReportPosition(LatLon latLon, string userId, bool handleBasicFailures = true);



        /// <summary>
        /// The only upload without a default-messages flag; it returns a string rather than an
        /// Image.
        /// </summary>
        Task<ApiResponse<string>> UploadProductImage(Stream mediaStream);
        Task<ApiResponse> ChargeWallet(decimal amount, string userId, bool handleBasicFailures = true);
        Task<ApiResponse> RechargeWallet(decimal amount, string userId, bool handleBasicFailures = true);
    }
}
