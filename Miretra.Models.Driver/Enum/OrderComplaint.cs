namespace Miretra.Models.Driver.Enum
{
    /// <summary>
    /// Aliases share values, so ToString may return any of a value's names; compare values, not
    /// names.
    /// </summary>
    public enum OrderComplaint
    {
        None,

        WrongItems,

        OtherReason,

        CustomerUnavailable,

        none = None,

        OrderDeliveredWithComplaints = OtherReason,

        UnvailableAtDestination = CustomerUnavailable,

        // names the order details' issue dialog uses, by what each of its messages says
        MissingProducts = WrongItems,
        Other = OtherReason,
        CannotReachLocation = CustomerUnavailable
    }
}
