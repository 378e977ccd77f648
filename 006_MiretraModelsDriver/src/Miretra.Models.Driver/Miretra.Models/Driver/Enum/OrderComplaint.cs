namespace Miretra.Models.Driver.Enum
{
    public enum OrderComplaint
    {
        None,

        WrongItems,

        OtherReason,

        CustomerUnavailable,

        none = None,

        OrderDeliveredWithComplaints = OtherReason,

        UnvailableAtDestination = CustomerUnavailable
    }
}
