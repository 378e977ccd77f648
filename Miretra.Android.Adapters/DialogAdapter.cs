using System.Threading.Tasks;
using Android.App;
using Miretra.IAdapters;

namespace Miretra.Android.Adapters
{
    /// <summary>
    /// An alert dialog on the current activity; the answer is true when the user taps the ok button.
    /// </summary>
    public class DialogAdapter : IDialogAdapter
    {
        public Task<bool> Show(string title, string message, string ok, string cancel = null)
        {
            // The task completes only from a button tap and stays pending until then.
            // SetCancelable(false) stops back and outside taps from closing the dialog.
            var answer = new TaskCompletionSource<bool>();
            var activity = (Activity)NavigationAdapter.Context;
            activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(activity)
                    .SetTitle(title)
                    .SetMessage(message)
                    .SetCancelable(false)
                    .SetPositiveButton(ok, (sender, args) => answer.TrySetResult(true));
                // Without a cancel label only the ok button shows, so the answer can only ever be
                // true.
                if (cancel != null)
                    builder.SetNegativeButton(cancel, (sender, args) => answer.TrySetResult(false));
                builder.Show();
            });
            return answer.Task;
        }
    }
}
