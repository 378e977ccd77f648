namespace Miretra.Models.Driver.Enum
{
	public enum OrderType
    {
        Vendor,// in cart is vendor, items and subtotal
        CustomPickp,  //Custom Order 
        CustomBuy, // Custom Order Buy
        DELIVERY = Vendor
	}
}
