namespace Miretra.IAdapters
{
    /// <summary>
    /// How a screen is reached or left; the platform hands it to the view models.
    /// </summary>
    public enum NavigationCase
    {
        Normal,
        OpenBySelf,
        Created,
        Appearing,
        Forward,
        GoingForwards = Forward,
        Back,
        GoingBack = Back,
        BackNavigation = Back,
        BackTo,
        CurrentVm,
        Background
    }
}
