/*
 * Stores and reads strings in the app's default shared preferences. Apply writes in the
 * background, and reading a missing key returns null.
 */
using Android.App;
using Android.Preferences;
using Miretra.IAdapters;

namespace Miretra.Android.Adapters
{
    /// <summary>
    /// Settings kept in the app's shared preferences.
    /// </summary>
    public class SettingsAdapter : ISettingsAdapter
    {
        /// <summary>
        /// The value comes first and the key second, the reverse of PutString.
        /// </summary>
        public void SaveValue(string value, string key)
        {
            var editor = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();
            editor.PutString(key, value);
            editor.Apply();
        }

        public string ReadValue(string key)
        {
            return PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetString(key, null);
        }
    }
}
