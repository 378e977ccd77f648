namespace Miretra.IAdapters
{
    /// <summary>
    /// How a screen is reached or left; the platform hands it to the view models.
    /// A screen opened anew gets Forward, a screen shown again when the one above it closes gets BackTo,
    /// a screen coming back from the background gets Appearing, a screen left by going back gets Back;
    /// names of one case share one value.
    /// </summary>
    public enum NavigationCase
    {
        Forward,
        /// <summary>
        /// These aliases share Forward's value, so a switch cannot list them as separate cases.
        /// </summary>
        GoingForwards = Forward,
        Normal = Forward,
        Created = Forward,
        OpenBySelf = Forward,
        BackTo,
        /// <summary>
        /// These aliases share BackTo's value, so comparing against any of them tests the same
        /// case.
        /// </summary>
        CurrentVm = BackTo,
        GoingBack = BackTo,
        Appearing,
        Back,
        BackNavigation = Back,
        Background
    }
}
