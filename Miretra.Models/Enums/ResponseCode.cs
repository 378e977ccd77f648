using System.Net;

namespace Miretra.Models.Enums
{
    /// <summary>
    /// Status codes compared with ApiResponse.Code: a failure that never reached the server has code 0.
    /// </summary>
    public static class ResponseCode
    {
        /// <summary>
        /// HttpStatusCode has no member 0, so this cannot match a real status.
        /// </summary>
        public const HttpStatusCode NetworkProblem = 0;
    }
}
