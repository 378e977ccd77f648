/*
 * Replaces the base Description with a computed label and adds a settable DisplayType.
 */
using Miretra.LocalizedResources;
using Miretra.Models.Api;
using Miretra.Models.Enums;

namespace Miretra.Models.Customer
{
    public class PromoCode : Api.PromoCode
    {
        public PromoCodeType DisplayType { get; set; }

        /// <summary>
        /// This hides the base Description, so code holding an Api.PromoCode reference reads the
        /// base value instead.
        /// </summary>
        public new string Description
        {
            get
            {
                // The checks run in order: free delivery wins, then a nonzero PercentDiscount (10
                // gives "10%"), then a nonzero ValueDiscount followed by AppResources.KD. If none
                // applies, the Code itself is returned.
                if (!FreeDelivery)
                {
                    if (PercentDiscount != 0)
                    {
                        return PercentDiscount.ToString() + "%";
                    }

                    if (ValueDiscount != 0)
                    {
                        return ValueDiscount.ToString() + " " + AppResources.KD;
                    }

                    return Code;
                }

                return AppResources.PromoCodes_FreeDelivery;
            }
        }
    }
}
