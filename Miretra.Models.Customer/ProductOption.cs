/*
 * Adds a language-selected name and Suboptions. The Suboptions list is read from each option's
 * JSON key "options", the same key Product uses for its own option list.
 */
using Miretra.Models.Api;
using Miretra.Models.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miretra.Models.Customer
{
    public class ProductOption : Api.ProductOption
    {
        public string CurrentLangName
        {
            get => LanguageHelper.SelectProperLanguage(Name, NameLangAr);
        }

        [JsonProperty(PropertyName = "options")]
        public List<ProductSuboption> Suboptions { get; set; }
    }
}
