/*
 * Contract for building configured API clients and turning request outcomes into ApiResponse
 * values with failure handling.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Miretra.Models;

namespace Miretra.Shared.Interfaces
{
    public interface IHttpHelper
    {
        HttpClient GetConfiguredClient(string session, string pushDeviceId);
        /// <summary>
        /// Awaits the request and reports success, status, raw body and failure reason instead of
        /// throwing.
        /// </summary>
        Task<ApiResponse<TRawContent>> CheckForFailures<TRawContent>(Task<HttpResponseMessage> requestTask, HttpStatusCode expectedSuccessStatusCode = HttpStatusCode.OK, [System.Runtime.CompilerServices.CallerMemberName]string caller = null);
        Task<ApiResponse> CheckForFailures(Task<HttpResponseMessage> requestTask, HttpStatusCode expectedSuccessStatusCode = HttpStatusCode.OK, [System.Runtime.CompilerServices.CallerMemberName]string caller = null);
        Task<ApiResponse> HandleBasicFailures(ApiResponse apiResponse);

        /// <summary>
        /// Applies follow-up handling to a response; baseFunction lets the implementation reissue
        /// the original request.
        /// </summary>
        Task<ApiResponse<T>> InvokeAdditionalActionsIfNeeeded<T>(ApiResponse<T> response, Func<Task<ApiResponse<T>>> baseFunction, bool handleBasicFailures);
        Task<ApiResponse> InvokeAdditionalActionsIfNeeeded(ApiResponse response, Func<Task<ApiResponse>> baseFunction, bool handleBasicFailures);
    }
}
