/*
 * Contract through which shared code reports an error message as text.
 */
namespace Miretra.IAdapters
{
    public interface IAppCenterEventAdapter
    {
        void SendError(string message);
    }
}
