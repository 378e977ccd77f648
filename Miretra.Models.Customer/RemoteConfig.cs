/*
 * Extends the API config with categories, payment gateways and an introduction, and turns
 * KuwaitCityLocation into a LatLon.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miretra.Models.Customer
{
    public class RemoteConfig : Api.RemoteConfig
    {
        [JsonProperty(PropertyName = "Categories")]
        public List<Category> Categories { get; set; }

        [JsonProperty(PropertyName = "PaymentGateways")]
        public List<PaymentGateway> PaymentGateways { get; set; }

        [JsonProperty(PropertyName = "NewIntroduction")]
        public Introduction Introduction { get; set; }

        public LatLon KuwaitCityLocationLatLon
        {
            get
            {
                // The list holds longitude first, so index 1 is passed as latitude. Fewer than two
                // entries yields null, and any entries past the second are ignored.
                if (KuwaitCityLocation.Count < 2)
                {
                    return null;
                }

                return new LatLon(KuwaitCityLocation[1], KuwaitCityLocation[0]);
            }
        }
    }
}
