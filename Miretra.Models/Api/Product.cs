/*
 * Describes a product as it arrives in JSON. Newtonsoft.Json maps each camel-case key onto the
 * matching property. Every text field has an Arabic twin whose name ends in LangAr, so a screen
 * can choose the text by language without a second request. Keys that are missing leave their
 * defaults: null for text, 0 for numbers and false for flags.
 */
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    public class Product
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "nameLangAr")]
        public string NameLangAr { get; set; }

        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }

        [JsonProperty(PropertyName = "categoryLangAr")]
        public string CategoryLangAr { get; set; }

        [JsonProperty(PropertyName = "subcategory")]
        public string Subcategory { get; set; }

        [JsonProperty(PropertyName = "subcategoryLangAr")]
        public string SubcategoryLangAr { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "descriptionLangAr")]
        public string DescriptionLangAr { get; set; }

        [JsonProperty(PropertyName = "imageUrl")]
        public string ImageUrl { get; set; }

        [JsonProperty(PropertyName = "barcode")]
        public string Barcode { get; set; }

        /// <summary>
        /// Price is a decimal, so money amounts keep their exact base-10 digits instead of picking
        /// up binary rounding.
        /// </summary>
        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }

        /// <summary>
        /// Quantity is also a decimal, so it can carry a fractional amount and not only whole
        /// units.
        /// </summary>
        [JsonProperty(PropertyName = "quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty(PropertyName = "preparationTime")]
        public int PreparationTime { get; set; }

        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        [JsonProperty(PropertyName = "vendorDelivered")]
        public bool VendorDelivered { get; set; }

        /// <summary>
        /// With default serializer settings this enum is read and written as its number, so
        /// FreeProduct travels as 1 and an unset value as 0.
        /// </summary>
        [JsonProperty(PropertyName = "flags")]
        public ProductFlags Flags { get; set; }
    }
}
