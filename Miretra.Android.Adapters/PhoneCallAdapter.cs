/*
 * Starts a direct call intent from the application context. The number is appended to "tel:" as
 * given, without any checks.
 */
using Android.App;
using Android.Content;
using Miretra.IAdapters;
using Uri = Android.Net.Uri;

namespace Miretra.Android.Adapters
{
    /// <summary>
    /// Calls the number (needs the CALL_PHONE permission).
    /// </summary>
    public class PhoneCallAdapter : IPhoneCallAdapter
    {
        public void Call(string phoneNumber)
        {
            var intent = new Intent(Intent.ActionCall, Uri.Parse("tel:" + phoneNumber));
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
