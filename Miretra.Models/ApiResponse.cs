/*
 * Wraps a call's outcome. The non-generic base class keeps the success flag, the HTTP status code,
 * the raw content string and a failure reason, and the generic subclass adds typed Content.
 */
using System.Net;
using Miretra.Models.Enums;

namespace Miretra.Models
{
    public class ApiResponse<TContent> : ApiResponse
    {
        public TContent Content {get; set;}

        /// <summary>
        /// Map copies the four base fields into a new response and runs mapping on Content even
        /// when Success is false, so mapping must cope with a default or null Content. The original
        /// response is left unchanged.
        /// </summary>
        public ApiResponse<TFinalContent> Map<TFinalContent>(System.Func<TContent, TFinalContent> mapping)
        {
            return new ApiResponse<TFinalContent>
            {
                Success = Success,
                Code = Code,
                FailureReason = FailureReason,
                RawContent = RawContent,
                Content = mapping(Content)
            };
        }
    }
    
    public class ApiResponse
    {
        public bool Success { get; set; }
        public HttpStatusCode Code { get; set; }
        public string RawContent { get; set; }
        public RequestFailureReason FailureReason { get; set; }
    }
}
