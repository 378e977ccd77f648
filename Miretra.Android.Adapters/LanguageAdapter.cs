using Android.App;
using Java.Util;
using Miretra.IAdapters;
using Miretra.Models.Enums;

namespace Miretra.Android.Adapters
{
    /// <summary>
    /// The language of the device's locale: Arabic for "ar", English otherwise. A language picked in the app becomes
    /// the default locale and the one the app's resources are read in.
    /// </summary>
    public class LanguageAdapter : ILanguageAdapter
    {
        /// <summary>
        /// Any locale language other than "ar" counts as English.
        /// </summary>
        public Language CurrentLanguage => Locale.Default.Language == "ar" ? Language.Ar : Language.English;

        public void ChangeLanguage(Language language)
        {
            // Only Arabic or English can be set. Any other Language value becomes "en".
            Locale.Default = new Locale(language == Language.Ar ? "ar" : "en");
            var resources = Application.Context.Resources;
            resources.Configuration.SetLocale(Locale.Default);
            // Pushes the new locale into the application's resources, so strings read after this
            // come in the chosen language.
            resources.UpdateConfiguration(resources.Configuration, resources.DisplayMetrics);
        }
    }
}
