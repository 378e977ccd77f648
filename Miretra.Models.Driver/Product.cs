/*
 * Extends the API product with a check mark, special instructions and options; PriceWithAdditions
 * adds every suboption price across all options to the base price, counting null option or
 * suboption lists as zero.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Miretra.Models.Driver
{
    public class Product : Api.Product
    {
        /// <summary>
        /// Product options and suboptions total sum
        /// </summary>
        public decimal PriceWithAdditions => Price + (Options?.Sum(o => o.Suboptions?.Sum(s => s.Price) ?? 0) ?? 0);


        public bool Checked { get; set; }

        [JsonProperty(PropertyName = "specialInstructions")]
        public string SpecialInstructions { get; set; }

        [JsonProperty(PropertyName = "options")]
        public List<ProductOption> Options { get; set; }
    }
}
