/*
 * Autofac module that registers the app settings and five repositories, each as a single instance
 * per container, so every resolve of, say, IClientsRepository returns the same object;
 * AppInitializer adds it in RegisterIoCAppModules.
 */
using Autofac;
using BelroFen.Services.Settings;
using SMFramework.Repositories;

namespace BelroFen
{
    public class DependenciesModule : Module
    {       
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AppSettings>().As<IAppSettings>().SingleInstance();
          
            builder.RegisterType<ClientsRepository>().As<IClientsRepository>().SingleInstance();
            builder.RegisterType<NotificationRepository>().As<INotificationRepository>().SingleInstance();
            builder.RegisterType<HierarchyRepository>().As<IHierarchyRepository>().SingleInstance();
            builder.RegisterType<DocumentRepository>().As<IDocumentRepository>().SingleInstance();
            builder.RegisterType<RealTimeRepository>().As<IRealTimeRepository>().SingleInstance();

            
        }       
    }
}
