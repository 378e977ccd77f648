// Stand-in for MvvmLight's ViewModelBase: property change notification for the view models.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // Non-member bodies give a null name here; MvvmLight throws.
            var body = propertyExpression.Body as MemberExpression;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(body?.Member.Name));
        }
    }
}
