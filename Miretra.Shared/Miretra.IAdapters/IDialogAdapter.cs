using System.Threading.Tasks;

namespace Miretra.IAdapters
{
    /// <summary>
    /// ShiftAwaitingVm leaves its screen only when Show returns true.
    /// </summary>
    public interface IDialogAdapter
    {
        /// <summary>
        /// Shows a message; with a cancel button it answers whether the user accepted.
        /// </summary>
        Task<bool> Show(string title, string message, string ok, string cancel = null);
    }
}
