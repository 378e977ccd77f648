/*
 * Adds CurrentLangName, which LanguageHelper selects from Name and NameLangAr.
 */
using Miretra.Models.Api;
using Miretra.Models.Helpers;

namespace Miretra.Models.Customer
{
    public class ProductSuboption : Api.ProductSuboption
    {
        public string CurrentLangName
        {
            get => LanguageHelper.SelectProperLanguage(Name, NameLangAr);
        }
    }
}
