using Autofac;

namespace SMFramework.Bootstrapping
{
    /// <summary>
    /// The application's container. BaseAppInitializer.Init creates the builder, lets the app
    /// register its modules, then builds the container.
    /// </summary>
    public static class Bootstrapper
    {
        public static ContainerBuilder ContainerBuilder { get; internal set; }

        public static IContainer Container { get; internal set; }
    }
}
