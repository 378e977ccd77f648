using System.Collections.Generic;

namespace Miretra.Models
{
    public class StartupActionPayload
    {
        public DeepLinkPayloadType Type { get; set; }
        public Dictionary<string, string> Values { get; set; }

        /// <summary>
        /// Each alias equals a push type, so both names parse and compare as one value; only six
        /// distinct values exist, 0 to 5.
        /// </summary>
        public enum DeepLinkPayloadType
        {
            OrderStatusChanged,
            OrderProductsChanged,
            Navigation,
            OpenWebView,
            CartAbandonmentRecovery,
            CustomOrder,

            // the names the customer app's handler uses: each is the push type declared above it in the same order
            Order = OrderStatusChanged,
            OrderHistory = OrderProductsChanged,
            General = Navigation,
            NotificationsWebView = OpenWebView,
            CartAbandonment = CartAbandonmentRecovery,
            CustomOrderLocation = CustomOrder
        }
    }
}
