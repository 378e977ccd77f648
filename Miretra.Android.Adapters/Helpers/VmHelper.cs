/*
 * Returns a view model from the default SimpleIoc container, or null if that type was never
 * registered.
 */
using GalaSoft.MvvmLight.Ioc;

namespace Miretra.Android.Adapters.Helpers
{
    public static class VmHelper
    {
        public static TViewModel GetInstance<TViewModel>() where TViewModel : GalaSoft.MvvmLight.ViewModelBase
        {
            if (!SimpleIoc.Default.IsRegistered<TViewModel>())
                return default(TViewModel);

            return SimpleIoc.Default.GetInstance<TViewModel>();
        }
    }
}
