using Java.Util;
using Miretra.IAdapters;
using Miretra.Models.Enums;

namespace Miretra.Android.Adapters
{
    /// <summary>
    /// The language of the device's locale: Arabic for "ar", English otherwise.
    /// </summary>
    public class LanguageAdapter : ILanguageAdapter
    {
        public Language CurrentLanguage => Locale.Default.Language == "ar" ? Language.Ar : Language.English;

        public void ChangeLanguage(Language language)
        {
            Locale.Default = new Locale(language == Language.Ar ? "ar" : "en");
        }
    }
}
