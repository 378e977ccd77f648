namespace Miretra.Models.Enums
{
    /// <summary>
    /// Payment methods. Member 0 is never sent (Order.PaymentType ignores default values).
    /// Names of one method share one value.
    /// </summary>
    public enum PaymentMethod
    {
        Unknown,
        Cash,
        COD = Cash,
        KNet,
        Knet = KNet,
        TapKnet = KNet,
        TapCreditCard,
        OnlinePaymentService = TapCreditCard,

        // names the driver's order details screen uses
        OnDelivery = Cash,
        Card = TapCreditCard,
        /// <summary>
        /// Continues after TapCreditCard, so Internal is 4 and SavedCard 5; the aliases above add
        /// no values.
        /// </summary>
        Internal = TapCreditCard + 1,
        SavedCard
    }
}
