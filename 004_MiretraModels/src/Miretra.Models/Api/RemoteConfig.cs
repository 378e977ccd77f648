using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class RemoteConfig
    {
        [JsonProperty(PropertyName = "KuwaitCityLocation")]
        public List<double> KuwaitCityLocation { get; set; }

        /// <summary>
        /// The lowest app version that may still be used (ICustomerAppVariables.MandatoryVersion); none when empty.
        /// </summary>
        [JsonProperty(PropertyName = "MandatoryVersion")]
        public string MandatoryVersion { get; set; }
    }
}
