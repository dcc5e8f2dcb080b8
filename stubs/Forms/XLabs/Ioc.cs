// Stand-in for XLabs.Ioc (XLabs.Core 2.x): SimpleContainer, IResolver and the static Resolver, a
// small dictionary container.
using System;
using System.Collections.Generic;

namespace XLabs.Ioc
{
    /// <summary>
    /// Only the generic Resolve is declared here, while the library's IResolver also has ResolveAll
    /// and non-generic forms that take a Type.
    /// </summary>
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    public class SimpleContainer : IResolver
    {
        private readonly Dictionary<Type, Func<IResolver, object>> services = new Dictionary<Type, Func<IResolver, object>>();

        public SimpleContainer Register<T>(Func<IResolver, T> func) where T : class
        {
            services[typeof(T)] = func;
            return this;
        }

        public SimpleContainer Register<TService, TImpl>() where TService : class where TImpl : class, TService, new()
        {
            services[typeof(TService)] = r => new TImpl();
            return this;
        }

        public IResolver GetResolver() => this;

        /// <summary>Null when nothing is registered for T.</summary>
        public T Resolve<T>() where T : class
        {
            Func<IResolver, object> func;
            return services.TryGetValue(typeof(T), out func) ? (T)func(this) : null;
        }
    }

    public static class Resolver
    {
        private static IResolver current;

        public static bool IsSet => current != null;

        /// <summary>The resolver is set once; a second call throws InvalidOperationException.</summary>
        public static void SetResolver(IResolver resolver)
        {
            if (current != null)
                throw new InvalidOperationException("The resolver has already been set.");
            current = resolver;
        }

        public static T Resolve<T>() where T : class
        {
            if (current == null)
                throw new InvalidOperationException("The resolver has not been set.");
            return current.Resolve<T>();
        }
    }
}
