using Android.Util;
using Miretra.IAdapters;

namespace Miretra.Android.Adapters
{
    /// <summary>
    /// Errors the shared code reports go to the device log.
    /// </summary>
    public class AppCenterEventAdapter : IAppCenterEventAdapter
    {
        /// <summary>
        /// Logged at error level under the "Miretra" tag, so a logcat filter on that tag shows
        /// everything reported here.
        /// </summary>
        public void SendError(string message)
        {
            Log.Error("Miretra", message);
        }
    }
}
