namespace Miretra.Models.Enums
{
    /// <summary>
    /// How a promo code is shown: the active (selected, saved) one is applied at checkout.
    /// </summary>
    public enum PromoCodeType
    {
        /// <summary>
        /// Used and NotSelected are 0, so a default value reads as Used.
        /// </summary>
        Used,
        NotSelected = Used,
        Active,
        Selected = Active,
        Saved = Active,
        FullyUsed,
        Unavailable
    }
}
