namespace Miretra.Models.Enums
{
    /// <summary>
    /// The two points of an order: where it is picked up and where it is delivered.
    /// </summary>
    public enum PointType
    {
        /// <summary>
        /// Values are set explicitly, so reordering the members keeps Pickup at 0 and Delivery at
        /// 1.
        /// </summary>
        Pickup = 0,
        Delivery = 1
    }
}
