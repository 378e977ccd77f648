/*
 * Extends the API option with its suboptions, read from the JSON field named options.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miretra.Models.Driver
{
    public class ProductOption : Api.ProductOption
    {
        [JsonProperty(PropertyName = "options")]
        public List<ProductSuboption> Suboptions { get; set; }
    }
}
