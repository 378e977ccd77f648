namespace Miretra.Models.Driver.Enum
{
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

        // types the Android screens name that no order here has
        Groceries = CustomBuy + 1,
        Laundry,
        Basic,
        scm,
        Errand
	}
}
