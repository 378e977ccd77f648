/*
 * Contract exposing the running app's version string to shared code.
 */
namespace Miretra.IAdapters
{
    public interface IAppVersionAdapter
    {
        string AppVersion { get; }
    }
}
