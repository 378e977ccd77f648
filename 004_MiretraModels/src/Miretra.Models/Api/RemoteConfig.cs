using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class RemoteConfig
    {
        [JsonProperty(PropertyName = "KuwaitCityLocation")]
        public List<double> KuwaitCityLocation { get; set; }
    }
}
