// Stand-in for the GalaSoft.MvvmLight.Views namespace, which the apps import and use nothing of.
namespace GalaSoft.MvvmLight.Views
{
    public interface INavigationService
    {
    }
}
