/*
 * Adds to Api.Keyword an Id equal to Name and a name that LanguageHelper selects from Name and
 * NameLangAr.
 */
using Miretra.Models.Helpers;

namespace Miretra.Models.Customer
{
    public class Keyword : Api.Keyword
    {
        public string Id
        {
            get { return Name; }
        }

        public string CurrentLangName
        {
            get => LanguageHelper.SelectProperLanguage(Name, NameLangAr);
        }
    }
}
