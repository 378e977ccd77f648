namespace Miretra.Models.Driver.Enum
{
	/// <summary>
	/// Driver.Order derives only Vendor, CustomPickp or CustomBuy.
	/// </summary>
	public enum OrderType
    {
        Vendor,// in cart is vendor, items and subtotal
        CustomPickp,  //Custom Order 
        CustomBuy, // Custom Order Buy
        DELIVERY = Vendor,

        // names the Android screens use for the same types: a partner's order is a vendor order
        Delivery = Vendor,
        FromPartner = Vendor,
        PickupOnly = CustomPickp,
        Buy = CustomBuy,
        Basic = Vendor, // a vendor order's products under their own categories
        Groceries = CustomBuy, // the orders list's icons: a custom buy is shopping,
        Laundry = CustomPickp, // a custom pickup is collected and brought, as laundry is

        // types the Android screens name that no order here has
        scm = CustomBuy + 1,
        Errand
	}
}
