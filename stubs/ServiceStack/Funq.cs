// Stand-in for Funq, ServiceStack's IoC container (not served by NuGet), written from its callers:
// AppHost.Configure(Container) registers the user store; services get their dependencies from it.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace Funq
{
    public class Container : IDisposable
    {
        private readonly ConcurrentDictionary<Type, Func<Container, object>> factories = new ConcurrentDictionary<Type, Func<Container, object>>();

        public void Register<TService>(TService instance)
        {
            factories[typeof(TService)] = c => instance;
        }

        public void Register<TService>(Func<Container, TService> factory)
        {
            var lazy = new Lazy<object>(() => factory(this));
            factories[typeof(TService)] = c => lazy.Value;
        }

        public TService TryResolve<TService>() => (TService)TryResolve(typeof(TService));

        public object TryResolve(Type type) => factories.TryGetValue(type, out var factory) ? factory(this) : null;

        public TService Resolve<TService>()
        {
            var instance = TryResolve(typeof(TService));
            // An unregistered type throws InvalidOperationException here, whereas Funq throws its
            // own ResolutionException.
            if (instance == null)
                throw new InvalidOperationException($"Required dependency of type {typeof(TService).FullName} could not be resolved.");
            return (TService)instance;
        }

        public bool Exists<TService>() => factories.ContainsKey(typeof(TService));

        /// <summary>Sets each writable property of <paramref name="instance"/> whose type is registered.</summary>
        public void AutoWire(object instance)
        {
            foreach (var property in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetSetMethod(true) == null || property.GetIndexParameters().Length > 0)
                    continue;
                if (factories.TryGetValue(property.PropertyType, out var factory))
                    property.SetValue(instance, factory(this));
            }
        }

        /// <summary>
        /// This only forgets the registrations. Funq's container also disposes the IDisposable
        /// instances it owns.
        /// </summary>
        public void Dispose()
        {
            factories.Clear();
        }
    }
}
