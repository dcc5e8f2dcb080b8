using System;
using SMFramework.ViewModels;
using Xamarin.Forms;

namespace SMFramework.Factory
{
    public interface IViewFactory
    {
        /// <summary>
        /// Registers the page that shows a view model.
        /// </summary>
        void Register<TViewModel, TView>() where TViewModel : BaseViewModel where TView : Page;

        /// <summary>
        /// Creates the page registered for the view model type, bound to the given view model or
        /// to a new one. Both are created through the container.
        /// </summary>
        Page Resolve(Type viewModelType, BaseViewModel viewModel = null);
    }
}
