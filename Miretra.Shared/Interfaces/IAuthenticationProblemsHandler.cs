/*
 * Contract for showing failure dialogs and recovering from unauthorized API responses, optionally
 * by reissuing the request.
 */
using System;
using System.Threading.Tasks;
using Miretra.Models;
using Miretra.Models.Enums;

namespace Miretra.Shared.Interfaces
{
    public interface IAuthenticationProblemsHandler
    {
        Task ShowDialogOnError(RequestFailureReason reason);

        Task ShowDialogOnError(ApiResponse apiResponse);

        Task<ApiResponse<T>> HandleUnauthorized<T>(ApiResponse<T> response, Func<Task<ApiResponse<T>>> baseFunction, bool handleBasicFailures);
    }
}
