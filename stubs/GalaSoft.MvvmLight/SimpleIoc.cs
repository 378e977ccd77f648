// Stand-in for MvvmLight's SimpleIoc: a container that keeps one instance per registered type,
// built through its public constructor from other registered types, or by a registered factory.
// Instances are made under one lock, so two threads never build the same one twice.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Ioc
{
    public class SimpleIoc
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static SimpleIoc Default { get; } = new SimpleIoc();

        public void Register<TClass>() where TClass : class
        {
            Register(typeof(TClass), () => Create(typeof(TClass)));
        }

        public void Register<TInterface, TClass>() where TClass : class, TInterface
        {
            Register(typeof(TInterface), () => Create(typeof(TClass)));
        }

        public void Register<TClass>(Func<TClass> factory) where TClass : class
        {
            Register(typeof(TClass), factory);
        }

        public bool IsRegistered<TClass>()
        {
            lock (_lock)
            {
                return _factories.ContainsKey(typeof(TClass));
            }
        }

        public TService GetInstance<TService>()
        {
            return (TService)GetInstance(typeof(TService));
        }

        /// <summary>
        /// Forgets every registration and instance.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _factories.Clear();
                _instances.Clear();
            }
        }

        private void Register(Type type, Func<object> factory)
        {
            lock (_lock)
            {
                if (!_factories.ContainsKey(type))
                {
                    _factories.Add(type, factory);
                }
            }
        }

        private object GetInstance(Type type)
        {
            lock (_lock)
            {
                if (!_instances.TryGetValue(type, out var instance))
                {
                    if (!_factories.TryGetValue(type, out var factory))
                    {
                        // An unregistered type raises InvalidOperationException here, where
                        // MvvmLight raises ActivationException with this message.
                        throw new InvalidOperationException("Type not found in cache: " + type.FullName);
                    }

                    instance = factory();
                    _instances[type] = instance;
                }

                return instance;
            }
        }

        private object Create(Type type)
        {
            // This requires exactly one public constructor, unlike MvvmLight, which also accepts
            // several if one carries PreferredConstructor.
            var constructor = type.GetConstructors().Single();
            var arguments = constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
