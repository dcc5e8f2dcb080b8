/*
 * Autofac module whose Load override only defers to the base module, so adding it to a container
 * builder contributes no registrations of its own at this point.
 */
using Autofac;
using BelroFen.Services;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using SMFramework.Bootstrapping;
using SMFramework.Controls;
using SMFramework.Repositories;
using SMFramework.ViewModels;
using System.Diagnostics.Contracts;
using Xamarin.Forms;

namespace BelroFen.Droid
{
    public class DependenciesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {

            base.Load(builder);

            
        }



    }

}
