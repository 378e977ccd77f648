/*
 * Two log event categories: ShowAlert with value 0 and NoAction with value 1.
 */
namespace Miretra.Models.Enums
{
    public enum LogEventCategory
    {
        ShowAlert,
        NoAction
    }
}
