/*
 * Contract for saving and reading string values by key; SaveValue takes the value first.
 */
namespace Miretra.IAdapters
{
    public interface ISettingsAdapter
    {
        void SaveValue(string value, string key);

        string ReadValue(string key);
    }
}
