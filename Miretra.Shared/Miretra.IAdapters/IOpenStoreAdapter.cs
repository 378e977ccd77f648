/*
 * Contract with one call that sends the user to the store.
 */
namespace Miretra.IAdapters
{
    public interface IOpenStoreAdapter
    {
        void GoToStore();
    }
}
