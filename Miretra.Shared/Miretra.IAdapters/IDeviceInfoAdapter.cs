/*
 * Contract exposing the device's operating system, unique id, manufacturer and model.
 */
namespace Miretra.IAdapters
{
    public interface IDeviceInfoAdapter
    {
        string Os { get; }

        string UniqueId { get; }

        string Manufacturer { get; }

        string Model { get; }
    }
}
