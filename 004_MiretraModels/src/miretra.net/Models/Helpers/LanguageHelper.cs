using System.Globalization;

namespace Miretra.Models.Helpers
{
    public static class LanguageHelper
    {
        public static string SelectProperLanguage(this (string english, string arabic) values)
        {
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ar")
                return values.arabic;
            return values.english;
        }
    }
}
