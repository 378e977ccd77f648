/*
 * Screens are grouped into start, ordering, orders and account sections. Apart from the aliases,
 * every value is implicit, so each member counts up from the one before it.
 */
namespace Miretra.Models.Enums
{
    /// <summary>
    /// Screens of the customer and driver apps. Member names are the page names sent in pushes.
    /// Names that stand for the same screen share one value.
    /// </summary>
    public enum PageName
    {
        /// <summary>
        /// Undefined is 0, which is the value of any PageName that was never set.
        /// </summary>
        Undefined,

        // start
        HomePage,
        /// <summary>
        /// Home and DarkMapPage equal HomePage, so parsing any of the three names gives 1. ToString
        /// on that value may return any one of those names.
        /// </summary>
        Home = HomePage,
        DarkMapPage = HomePage,
        /// <summary>
        /// An implicit member takes the previous member's value plus one. After the aliases,
        /// counting resumes from DarkMapPage, which is 1, so OnboardingPage is 2.
        /// </summary>
        OnboardingPage,
        LocationNotGrantedPage,
        LocationPermission,
        PermissionsPage = LocationPermission,
        LocationPermissionRequired,
        LocationPermissionsRequired = LocationPermissionRequired,
        Welcome,
        LoginPage,
        Login = LoginPage,
        LOGIN = LoginPage,
        SignIn = LoginPage,
        SignupPage,
        LoginRegister,
        LoginRegisterChoice,
        LoginNotCompleted,
        WaitForSmsCode,
        ConfirmSms,
        Ready,
        MainMenuChoice,
        ShiftAwaitingPage,
        Break,

        // ordering
        Categories,
        CategorySubcategories,
        Areas,
        AreasPage = Areas,
        VendorsLandingPage,
        Vendor,
        Filters,
        ChooseTime,
        OfflineProductsPage,
        ProductList,
        Products = ProductList,
        Product,
        ProductPage = Product,
        CustomProduct,
        CustomProductPage = CustomProduct,
        CustomAddProduct = CustomProduct,
        CartPage,
        ShoppingCart = CartPage,
        CalculatingShippingLandingPage,
        Checkout,
        OrderSummary,
        Summary,
        OrderPlacement,
        Shared_PromoCode,
        MyCoupons = Shared_PromoCode,
        PromoSelection = Shared_PromoCode,
        Shared_PaymentWebView,
        PaymentWebView = Shared_PaymentWebView,
        Shared_MapPin,
        MapPin = Shared_MapPin,
        SpecifyAddress,
        CustomOrder,
        CustomOrderTutorial,
        CustomOrderProducts,
        OrderByRequest,

        // orders
        OrdersList,
        OrderStatus,
        Customer_OrderStatus = OrderStatus,
        OrderDetails,
        OrdersDetails = OrderDetails,
        ActiveOrderDetails = OrderDetails,
        OrdersHistory,
        AddOrderPhoto,
        ReviewView,
        SupportEmailView,
        Help,

        // account
        MyAccount,
        Profile,
        ChangePassword,
        Addresses,
        EditUserAddress,
        ReferralCode,
        NotificationsWebView
    }
}
