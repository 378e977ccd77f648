/*
 * Chooses between an English and an Arabic string based on the current thread's culture; the
 * two-argument method forwards to the tuple extension.
 */
using System.Globalization;

namespace Miretra.Models.Helpers
{
    public static class LanguageHelper
    {
        public static string SelectProperLanguage(string english, string arabic)
        {
            return (english, arabic).SelectProperLanguage();
        }

        public static string SelectProperLanguage(this (string english, string arabic) values)
        {
            // Only the two-letter code is compared, so ar-KW or ar-SA give the arabic value and
            // any other culture, such as fr-FR, gives the english one. There is no fallback when
            // the chosen value is null.
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ar")
                return values.arabic;
            return values.english;
        }
    }
}
