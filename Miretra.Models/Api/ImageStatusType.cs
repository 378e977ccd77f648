/*
 * Declares an enum with no named members, so any variable of it holds 0 unless another number is
 * cast into it.
 */
namespace Miretra.Models.Api
{
    public enum ImageStatusType
    {
    }
}
