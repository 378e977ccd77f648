namespace Miretra.Models.Enums
{
    /// <summary>
    /// Why a request failed. HttpHelper sets the first name of each value; the customer and driver
    /// handlers read the others.
    /// </summary>
    public enum RequestFailureReason
    {
        UnexpectedResponse,
        FailureUnknown = UnexpectedResponse,
        NoInternet,
        NetworkUnreachable = NoInternet,
        FailureNoInternet = NoInternet,
        /// <summary>
        /// LocallyCached, ServerNotReachable and FailureRequestFailed are one value, so a switch
        /// can name only one of them.
        /// </summary>
        LocallyCached,
        ServerNotReachable = LocallyCached,
        FailureRequestFailed = LocallyCached,
        NotAuthenticated,
        OperationTimedOut,
        Timeout = OperationTimedOut
    }
}
