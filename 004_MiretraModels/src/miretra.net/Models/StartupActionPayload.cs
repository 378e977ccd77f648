using System.Collections.Generic;

namespace Miretra.Models
{
    public class StartupActionPayload
    {
        public DeepLinkPayloadType Type { get; set; }
        public Dictionary<string, string> Values { get; set; }

        public enum DeepLinkPayloadType
        {
            OrderStatusChanged,
            OrderProductsChanged,
            Navigation,
            OpenWebView,
            CartAbandonmentRecovery,
            CustomOrder
        }
    }
}
