using Autofac;
using Autofac.Features.ResolveAnything;
using SMFramework.Bootstrapping;
using SMFramework.Database;
using SMFramework.Factory;
using SMFramework.Navigation;
using Xamarin.Forms;

namespace SMFramework
{
    /// <summary>
    /// Starts the application: the container with the framework's services and the app's
    /// modules, the database, the pages of the view models, and the Application.
    /// </summary>
    public abstract class BaseAppInitializer
    {
        public static BaseAppInitializer Instance { get; private set; }

        public Application Application { get; private set; }

        /// <summary>
        /// Called by the derived constructor once its own fields are set.
        /// </summary>
        protected void Init()
        {
            Instance = this;
            Bootstrapper.ContainerBuilder = new ContainerBuilder();
            Bootstrapper.ContainerBuilder.RegisterType<SQLiteDatabase>().As<ISQLiteDatabase>().SingleInstance();
            Bootstrapper.ContainerBuilder.RegisterType<ViewFactory>().As<IViewFactory>().SingleInstance();
            Bootstrapper.ContainerBuilder.RegisterType<Navigator>().As<INavigator>().SingleInstance();
            // View models and pages are created by type, with their constructors' services.
            Bootstrapper.ContainerBuilder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource());
            RegisterIoCAppModules();
            Bootstrapper.Container = Bootstrapper.ContainerBuilder.Build();

            InitializeDatabase();
            RegisterViews(Bootstrapper.Container.Resolve<IViewFactory>());
            Application = GetApplication();
        }

        protected abstract void InitializeDatabase();

        protected abstract void RegisterIoCAppModules();

        protected abstract void RegisterViews(IViewFactory viewFactory);

        protected abstract Application GetApplication();
    }
}
