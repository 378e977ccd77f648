/*
 * Two states, Foreground with value 0 and Background with value 1.
 */
namespace Miretra.Models.Enums
{
    public enum BackgroundState
    {
        Foreground,
        Background
    }
}
