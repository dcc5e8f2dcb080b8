/*
 * Maps each view model type to its page type; Resolve creates that page through the container and
 * binds it to the given view model or a new one.
 */
using System;
using System.Collections.Generic;
using Autofac;
using SMFramework.Bootstrapping;
using SMFramework.ViewModels;
using Xamarin.Forms;

namespace SMFramework.Factory
{
    public class ViewFactory : IViewFactory
    {
        private readonly Dictionary<Type, Type> _views = new Dictionary<Type, Type>();

        public void Register<TViewModel, TView>() where TViewModel : BaseViewModel where TView : Page
        {
            // Registering the same view model again replaces its page.
            _views[typeof(TViewModel)] = typeof(TView);
        }

        public Page Resolve(Type viewModelType, BaseViewModel viewModel = null)
        {
            // An unregistered view model type throws KeyNotFoundException here.
            var page = (Page)Bootstrapper.Container.Resolve(_views[viewModelType]);
            page.BindingContext = viewModel ?? Bootstrapper.Container.Resolve(viewModelType);
            return page;
        }
    }
}
