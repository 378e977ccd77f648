/*
 * Contract exposing the AppsFlyer user identifier string to shared code.
 */
namespace Miretra.IAdapters
{
    public interface IAppsFlyerAdapter
    {
        string AppsFlyerUID { get; }
    }
}
