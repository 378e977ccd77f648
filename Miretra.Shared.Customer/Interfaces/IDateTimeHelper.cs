/*
 * Offers a single date check that returns only a bool.
 */
namespace Miretra.Shared.Customer.Interfaces
{
    public interface IDateTimeHelper
    {
        bool ScheduledIntroMessageDateCheck();
    }
}
