/*
 * Extra instruction choices. Its only member, AvoidRingingDoorBell, has the value 0.
 */
namespace Miretra.Models.Enums
{
    public enum ExtraInstructions
    {
        AvoidRingingDoorBell
    }
}
