// Stand-in for MvvmLight's Android binding helpers (GalaSoft.MvvmLight.Helpers in GalaSoft.MvvmLight.Platform):
// SetBinding over INotifyPropertyChanged, one way (source to target) or two way (the target's TextChanged or
// <Name>Changed event writes back to the source), ConvertSourceToTarget, WhenSourceChanges, Detach, and the
// CachingViewHolder of RecyclerView adapters.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Android.Support.V7.Widget;
using Android.Views;

namespace GalaSoft.MvvmLight.Helpers
{
    public enum BindingMode
    {
        Default,
        OneTime,
        OneWay,
        TwoWay
    }

    public abstract class Binding
    {
        public abstract void Detach();
    }

    public class Binding<TSource, TTarget> : Binding
    {
        private readonly Func<TSource> _getSource;
        private readonly INotifyPropertyChanged _sourceOwner;
        private readonly PropertyInfo _sourceProperty;
        private readonly object _targetOwner;
        private readonly PropertyInfo _targetProperty;
        private readonly BindingMode _mode;
        private readonly EventInfo _targetEvent;
        private readonly Delegate _targetHandler;
        private Func<TSource, TTarget> _convert;
        private Action _whenSourceChanges;
        private bool _updating;

        internal Binding(Expression<Func<TSource>> source, Expression<Func<TTarget>> target, BindingMode mode)
        {
            _getSource = source.Compile();
            _mode = mode;
            var sourceMember = Member(source, out var sourceOwner);
            _sourceProperty = sourceMember as PropertyInfo;
            _sourceOwner = sourceOwner as INotifyPropertyChanged;
            if (_sourceOwner != null)
                _sourceOwner.PropertyChanged += OnSourceChanged;
            if (target != null)
            {
                _targetProperty = Member(target, out _targetOwner) as PropertyInfo;
                if (mode == BindingMode.TwoWay && _targetOwner != null)
                {
                    _targetEvent = _targetOwner.GetType().GetEvent(_targetProperty.Name + "Changed");
                    _targetHandler = _targetEvent == null ? null : Delegate.CreateDelegate(_targetEvent.EventHandlerType, this,
                        typeof(Binding<TSource, TTarget>).GetMethod(nameof(OnTargetChanged), BindingFlags.Instance | BindingFlags.NonPublic));
                    _targetEvent?.AddEventHandler(_targetOwner, _targetHandler);
                }
            }
            UpdateTarget();
        }

        public Binding<TSource, TTarget> WhenSourceChanges(Action callback)
        {
            _whenSourceChanges = callback;
            callback();
            return this;
        }

        public Binding<TSource, TTarget> ConvertSourceToTarget(Func<TSource, TTarget> convert)
        {
            _convert = convert;
            UpdateTarget();
            return this;
        }

        public override void Detach()
        {
            if (_sourceOwner != null)
                _sourceOwner.PropertyChanged -= OnSourceChanged;
            _targetEvent?.RemoveEventHandler(_targetOwner, _targetHandler);
        }

        // the member a lambda like () => Vm.Phone reads, and the object it reads it from
        private static MemberInfo Member(LambdaExpression expression, out object owner)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            var member = body as MemberExpression ?? throw new ArgumentException("A binding needs a property: " + expression);
            owner = member.Expression == null ? null : Expression.Lambda<Func<object>>(Expression.Convert(member.Expression, typeof(object))).Compile()();
            return member.Member;
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _sourceProperty?.Name)
                return;
            if (_mode != BindingMode.OneTime)
                UpdateTarget();
            _whenSourceChanges?.Invoke();
        }

        private void UpdateTarget()
        {
            if (_targetProperty == null || _updating)
                return;
            var source = _getSource();
            object value;
            if (_convert != null)
                value = _convert(source);
            else if (!TryConvert(source, typeof(TTarget), out value))
                return;
            if (Equals(_targetProperty.GetValue(_targetOwner), value))
                return;
            _updating = true;
            try { _targetProperty.SetValue(_targetOwner, value); }
            finally { _updating = false; }
        }

        private void OnTargetChanged(object sender, EventArgs e)
        {
            if (_updating || _sourceProperty == null || _sourceOwner == null || !TryConvert(_targetProperty.GetValue(_targetOwner), typeof(TSource), out var value))
                return;
            _updating = true;
            try { _sourceProperty.SetValue(_sourceOwner, value); }
            finally { _updating = false; }
        }

        private static bool TryConvert(object value, Type type, out object converted)
        {
            converted = value;
            if (value == null || type.IsInstanceOfType(value))
                return true;
            try
            {
                converted = Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return false;
            }
        }
    }

    public static class Extensions
    {
        public static Binding<TSource, TSource> SetBinding<TSource>(this object source, Expression<Func<TSource>> sourcePropertyExpression) =>
            new Binding<TSource, TSource>(sourcePropertyExpression, null, BindingMode.OneWay);

        public static Binding<TSource, TTarget> SetBinding<TSource, TTarget>(this object source, Expression<Func<TSource>> sourcePropertyExpression,
            Expression<Func<TTarget>> targetPropertyExpression = null, BindingMode mode = BindingMode.Default) =>
            new Binding<TSource, TTarget>(sourcePropertyExpression, targetPropertyExpression, mode);
    }

    public class CachingViewHolder : RecyclerView.ViewHolder
    {
        private readonly Dictionary<int, View> _views = new Dictionary<int, View>();

        public CachingViewHolder(View itemView) : base(itemView)
        {
        }

        public T FindCachedViewById<T>(int viewId) where T : View
        {
            if (!_views.TryGetValue(viewId, out var view))
                _views[viewId] = view = ItemView.FindViewById(viewId);
            return (T)view;
        }
    }
}
