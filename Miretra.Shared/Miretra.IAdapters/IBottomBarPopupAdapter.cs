/*
 * Contract with two calls that show an informational or an error message.
 */
namespace Miretra.IAdapters
{
    public interface IBottomBarPopupAdapter
    {
        void ShowInfo(string message);

        void ShowError(string message);
    }
}
