namespace Miretra.Models.Driver.Enum
{
    public enum OrderComplaint
    {
        None,

        WrongItems,

        OtherReason,

        CustomerUnavailable
    }
}
