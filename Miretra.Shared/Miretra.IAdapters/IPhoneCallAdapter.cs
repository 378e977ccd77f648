/*
 * Contract for starting a phone call to the given number.
 */
namespace Miretra.IAdapters
{
    public interface IPhoneCallAdapter
    {
        void Call(string phoneNumber);
    }
}
