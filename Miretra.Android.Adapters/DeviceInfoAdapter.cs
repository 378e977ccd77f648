/*
 * Reports the fixed OS name "Android", the device's secure Android ID, and the build's
 * manufacturer and model strings.
 */
using Android.App;
using Android.OS;
using Android.Provider;
using Miretra.IAdapters;

namespace Miretra.Android.Adapters
{
    public class DeviceInfoAdapter : IDeviceInfoAdapter
    {
        public string Os => "Android";

        public string UniqueId => Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);

        public string Manufacturer => Build.Manufacturer;

        public string Model => Build.Model;
    }
}
