/*
 * Product flags. FreeProduct is 1, and the default value 0 has no name.
 */
namespace Miretra.Models.Api
{
    public enum ProductFlags
    {
        FreeProduct = 1
    }
}
