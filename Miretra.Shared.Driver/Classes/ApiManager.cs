/*
 * Wraps each driver API endpoint in a method that builds a JSON body, a query or a byte body,
 * sends it, and hands the checked answer on together with a delegate that calls the same method
 * again with the same arguments. Send makes a new client for every attempt and disposes it
 * afterwards. It reads the current user's session and push device id at each attempt. Stream
 * uploads are first read into a byte array, and their repeats go through the private byte
 * overloads, so a repeat sends the same bytes without reading the stream again. Only Login returns
 * an unauthorized answer without further handling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Miretra.Models;
using Miretra.Models.Driver.Enum;
using Miretra.Shared.Driver.Interfaces;
using Miretra.Shared.Interfaces;
using Newtonsoft.Json;
using Image = Miretra.Models.Api.Image;
using OrderFlags = Miretra.Models.Api.OrderFlags;
using OrderMapResponse = Miretra.Models.OrderMapResponse;
using Order = Miretra.Models.Driver.Order;
using User = Miretra.Models.Driver.User;

namespace Miretra.Shared.Driver.Classes
{
    /// <summary>
    /// The driver app's calls to the Miretra API (ApiUrl). Each call is made with the session and push device id
    /// of the current user; its answer goes through IHttpHelper.CheckForFailures and then
    /// InvokeAdditionalActionsIfNeeeded, which repeats the same call after a new login or a failed try.
    /// The API knows the driver by the session: order routes take the order's id only.
    /// </summary>
    public class ApiManager : IApiManager
    {
        /// <summary>
        /// Configures each client, checks each answer and decides on repeats; this class keeps no
        /// state of its own between calls.
        /// </summary>
        private readonly IHttpHelper _httpHelper;
        /// <summary>
        /// Read only through User at send time; when User is null, the session and the push device
        /// id reach GetConfiguredClient as null.
        /// </summary>
        private readonly IDriverAppVariables _appVariables;

        public ApiManager(IHttpHelper httpHelper, IDriverAppVariables appVariables)
        {
            _httpHelper = httpHelper;
            _appVariables = appVariables;
        }

        public async Task<ApiResponse<User>> Login(string login, string userId, string password, string pushDeviceId,
            bool trueLogin = false, bool handleBasicFailures = true)
        {
            // Newtonsoft keeps the anonymous members' names as written, so the body is
            // {"login":...,"userId":...,"password":...,"pushDeviceId":...,"trueLogin":...}.
            var response = await Send<User>(client => client.PostAsync("driver/login",
                Json(new { login, userId, password, pushDeviceId, trueLogin })));

            // A refused login goes back to the caller as it is: the handler of unauthorized answers logs in with this call.
            if (response.Code == HttpStatusCode.Unauthorized)
            {
                return response;
            }

            // The delegate runs all of Login again, so a repeated attempt also passes through the
            // Unauthorized check above.
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => Login(login, userId, password, pushDeviceId, trueLogin, handleBasicFailures), handleBasicFailures);
        }

        public async Task<ApiResponse> Logout(string pushDeviceId, bool trueLogout = false, bool handleBasicFailures = true)
        {
            var response = await Send(client => client.PostAsync("driver/logout", Json(new { pushDeviceId, trueLogout })));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => Logout(pushDeviceId, trueLogout, handleBasicFailures), handleBasicFailures);
        }

        public async Task<ApiResponse<User>> GetUser(string userId, bool handleBasicFailures = true)
        {
            // EscapeDataString stops a slash or a space in the id from changing the route: "a b/c"
            // becomes "driver/users/a%20b%2Fc". A null userId throws ArgumentNullException before
            // anything is sent.
            var response = await Send<User>(client => client.GetAsync("driver/users/" + Uri.EscapeDataString(userId)));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response, () => GetUser(userId, handleBasicFailures), handleBasicFailures);
        }

        public async Task<ApiResponse<List<Order>>> GetAssignedOrders(string userId, bool handleBasicFailures = true)
        {
            var response = await Send<List<Order>>(client => client.GetAsync("driver/users/" + Uri.EscapeDataString(userId) + "/orders"));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => GetAssignedOrders(userId, handleBasicFailures), handleBasicFailures);
        }

        public async Task<ApiResponse<OrderMapResponse>> GetRouteMap(int width, int height, int margin, LatLon latLon1, LatLon latLon2,
            bool handleBasicFailures = true)
        {
            // The invariant culture keeps the decimal point whatever the device's culture is. For
            // example, width 300, height 200, margin 10 and the points (29.37, 47.98) and (29.3,
            // 47.9) give
            // "driver/routemap?width=300&height=200&margin=10&lat1=29.37&lon1=47.98&lat2=29.3&lon2=47.9".
            var query = string.Format(CultureInfo.InvariantCulture,
                "driver/routemap?width={0}&height={1}&margin={2}&lat1={3}&lon1={4}&lat2={5}&lon2={6}",
                width, height, margin, latLon1.Lat, latLon1.Lon, latLon2.Lat, latLon2.Lon);
            var response = await Send<OrderMapResponse>(client => client.GetAsync(query));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => GetRouteMap(width, height, margin, latLon1, latLon2, handleBasicFailures), handleBasicFailures);
        }

        public async Task<ApiResponse> UpdateOrderStatus(Order order, string userId, bool handleBasicFailures = true)
        {
            // The body is built inside the lambda, and the repeat calls this method again with the
            // same order object. So each attempt sends the status and flags the order has at that
            // moment.
            var response = await Send(client => client.PutAsync(OrderRoute(order, "/status"), Json(new { status = order.Status, flags = order.Flags })));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => UpdateOrderStatus(order, userId, handleBasicFailures), handleBasicFailures);
        }

        public async Task<ApiResponse> UpdateOrder(Order order, string userId, OrderComplaint orderComplaint = OrderComplaint.none,
            bool handleBasicFailures = true)
        {
            // An empty part gives the bare order route "driver/orders/{id}". The complaint is sent
            // as its enum name, so the default gives "none". Flags are not part of this body.
            var response = await Send(client => client.PutAsync(OrderRoute(order, string.Empty),
                Json(new { status = order.Status, vendorNote = order.VendorNote, complaint = orderComplaint.ToString() })));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => UpdateOrder(order, userId, orderComplaint, handleBasicFailures), handleBasicFailures);
        }

        public async Task<ApiResponse> UpdateCart(Order order, string userId, OrderFlags newFlag = OrderFlags.None, bool showDefaultMessages = true)
        {
            // The flags sent are newFlag, not order.Flags, and they default to OrderFlags.None.
            // showDefaultMessages takes the place the other methods give to handleBasicFailures.
            var response = await Send(client => client.PutAsync(OrderRoute(order, "/cart"), Json(new { cart = order.Cart, flags = newFlag })));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => UpdateCart(order, userId, newFlag, showDefaultMessages), showDefaultMessages);
        }

        public async Task<ApiResponse> UpdateFlags(Order order, string userId, bool handleBasicFailures = true)
        {
            var response = await Send(client => client.PutAsync(OrderRoute(order, "/flags"), Json(new { flags = order.Flags })));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => UpdateFlags(order, userId, handleBasicFailures), handleBasicFailures);
        }

        public async Task<ApiResponse> UpdatePhotos(Order order, string userId, bool showDefaultMessages = true)
        {
            var response = await Send(client => client.PutAsync(OrderRoute(order, "/images"), Json(new { images = order.Images })));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => UpdatePhotos(order, userId, showDefaultMessages), showDefaultMessages);
        }

        public async Task<ApiResponse<Image>> UploadPhoto(Stream mediaStream, bool showDefaultMessages = true)
        {
            // ReadAll copies from the stream's current position to its end and leaves the caller's
            // stream open.
            return await UploadPhoto(await ReadAll(mediaStream), showDefaultMessages);
        }

        public async Task<ApiResponse> ReportPosition(LatLon latLon, string userId, bool handleBasicFailures = true)
        {
            // The body keys are lat and lng.
            var response = await Send(client => client.PostAsync("driver/users/" + Uri.EscapeDataString(userId) + "/position",
                Json(new { lat = latLon.Lat, lng = latLon.Lon })));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => ReportPosition(latLon, userId, handleBasicFailures), handleBasicFailures);
        }

        public async Task<ApiResponse<string>> UploadProductImage(Stream mediaStream)
        {
            return await UploadProductImage(await ReadAll(mediaStream));
        }

        public async Task<ApiResponse> ChargeWallet(decimal amount, string userId, bool handleBasicFailures = true)
        {
            // The amount goes out as a JSON number. RechargeWallet differs only in its route
            // ending.
            var response = await Send(client => client.PostAsync("driver/users/" + Uri.EscapeDataString(userId) + "/wallet/charge", Json(new { amount })));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => ChargeWallet(amount, userId, handleBasicFailures), handleBasicFailures);
        }

        public async Task<ApiResponse> RechargeWallet(decimal amount, string userId, bool handleBasicFailures = true)
        {
            var response = await Send(client => client.PostAsync("driver/users/" + Uri.EscapeDataString(userId) + "/wallet/recharge", Json(new { amount })));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response,
                () => RechargeWallet(amount, userId, handleBasicFailures), handleBasicFailures);
        }

        private async Task<ApiResponse<Image>> UploadPhoto(byte[] photo, bool showDefaultMessages)
        {
            var response = await Send<Image>(client => client.PostAsync("driver/images", Bytes(photo)));
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response, () => UploadPhoto(photo, showDefaultMessages), showDefaultMessages);
        }

        private async Task<ApiResponse<string>> UploadProductImage(byte[] image)
        {
            var response = await Send<string>(client => client.PostAsync("driver/products/images", Bytes(image)));
            // true is passed on every attempt, so basic failures of product image uploads are
            // always handled and the caller has no way to turn this off.
            return await _httpHelper.InvokeAdditionalActionsIfNeeeded(response, () => UploadProductImage(image), true);
        }

        /// <summary>
        /// The await stays inside the using: the request that request(client) starts runs on this
        /// client, so the client is disposed only after CheckForFailures has finished with the
        /// answer.
        /// </summary>
        private async Task<ApiResponse<T>> Send<T>(Func<HttpClient, Task<HttpResponseMessage>> request)
        {
            using (var client = _httpHelper.GetConfiguredClient(_appVariables.User?.Session, _appVariables.User?.PushDeviceId))
            {
                return await _httpHelper.CheckForFailures<T>(request(client));
            }
        }

        private async Task<ApiResponse> Send(Func<HttpClient, Task<HttpResponseMessage>> request)
        {
            using (var client = _httpHelper.GetConfiguredClient(_appVariables.User?.Session, _appVariables.User?.PushDeviceId))
            {
                return await _httpHelper.CheckForFailures(request(client));
            }
        }

        private static string OrderRoute(Order order, string part)
        {
            // The id is escaped as well: an id "A/1" with part "/status" gives
            // "driver/orders/A%2F1/status".
            return "driver/orders/" + Uri.EscapeDataString(order.Id) + part;
        }

        private static StringContent Json(object value)
        {
            // The body is sent with the content type application/json; charset=utf-8.
            return new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
        }

        private static ByteArrayContent Bytes(byte[] content)
        {
            var byteContent = new ByteArrayContent(content);
            byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return byteContent;
        }

        /// <summary>
        /// ToArray returns exactly the bytes copied; an empty stream gives an empty array, which is
        /// still uploaded.
        /// </summary>
        private static async Task<byte[]> ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                return memory.ToArray();
            }
        }
    }
}
