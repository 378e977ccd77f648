using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miretra.Models.Api
{
    /// <summary>
    /// Every JSON name equals its property name, so renaming a property still needs the same
    /// JsonProperty.
    /// </summary>
    public class RemoteConfig
    {
        /// <summary>
        /// A list of numbers, not a pair. A missing key leaves it null, so check the count before
        /// indexing.
        /// </summary>
        [JsonProperty(PropertyName = "KuwaitCityLocation")]
        public List<double> KuwaitCityLocation { get; set; }

        /// <summary>
        /// The lowest app version that may still be used (ICustomerAppVariables.MandatoryVersion); none when empty.
        /// </summary>
        [JsonProperty(PropertyName = "MandatoryVersion")]
        public string MandatoryVersion { get; set; }

        /// <summary>
        /// The phone number the support call dials (ICustomerAppVariables.MiretraSupportPhone).
        /// </summary>
        [JsonProperty(PropertyName = "MiretraSupportPhone")]
        public string MiretraSupportPhone { get; set; }

        /// <summary>
        /// The category a custom order goes out with, as its id and its name (IAppVariables.CustomOrderCategoryName).
        /// </summary>
        [JsonProperty(PropertyName = "CustomOrderCategoryName")]
        public string CustomOrderCategoryName { get; set; }

        /// <summary>
        /// The texts shown when custom orders are closed now, and when they are not taken at all (inactive).
        /// </summary>
        [JsonProperty(PropertyName = "CustomOrderCloseMessageEN")]
        public string CustomOrderCloseMessageEN { get; set; }

        /// <summary>
        /// Arabic counterpart of the close message above.
        /// </summary>
        [JsonProperty(PropertyName = "CustomOrderCloseMessageAR")]
        public string CustomOrderCloseMessageAR { get; set; }

        /// <summary>
        /// The inactive texts come as a title and a message, each in English and Arabic.
        /// </summary>
        [JsonProperty(PropertyName = "CustomOrderInactiveTitleEN")]
        public string CustomOrderInactiveTitleEN { get; set; }

        [JsonProperty(PropertyName = "CustomOrderInactiveTitleAR")]
        public string CustomOrderInactiveTitleAR { get; set; }

        [JsonProperty(PropertyName = "CustomOrderInactiveMessageEN")]
        public string CustomOrderInactiveMessageEN { get; set; }

        [JsonProperty(PropertyName = "CustomOrderInactiveMessageAR")]
        public string CustomOrderInactiveMessageAR { get; set; }
    }
}
