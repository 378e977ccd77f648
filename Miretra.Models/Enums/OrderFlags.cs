namespace Miretra.Models.Enums
{
    /// <summary>
    /// Order flags as the customer models name them; the values are those of Api.OrderFlags.
    /// </summary>
    public enum OrderFlags
    {
        CustomOrder = 2
    }
}
