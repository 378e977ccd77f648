/*
 * Wraps the API product category with an Id equal to Name, language-selected name and short name,
 * and nested Subcategories of the same type, so categories can form a tree.
 */
using Miretra.Models.Api;
using Miretra.Models.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miretra.Models.Customer
{
    public class ProductCategory : Api.ProductCategory
    {
        public string Id
        {
            get { return Name; }
        }

        public string CurrentLangName
        {
            get => LanguageHelper.SelectProperLanguage(Name, NameLangAr);
        }

        public string CurrentLangShortName
        {
            get => LanguageHelper.SelectProperLanguage(ShortName, ShortNameLangAr);
        }

        [JsonProperty(PropertyName = "subcategories")]
        public List<ProductCategory> Subcategories { get; set; }
    }
}
