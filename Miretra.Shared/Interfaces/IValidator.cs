/*
 * Declares four string checks, each taking one string and returning a bool.
 */
namespace Miretra.Shared.Interfaces
{
    public interface IValidator
    {
        bool IsNotEmptyDigit(string input);
        bool IsNotEmpty(string input);
        bool IsNotEmptyPhoneNumber(string phone);
        bool IsNotEmptyEmail(string email);
    }
}
