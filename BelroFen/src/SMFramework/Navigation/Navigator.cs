/*
 * Pushes pages onto the stack of the page shown now: a master-detail main page's detail, or the
 * main page itself. Each push gets page and view model from the view factory, prepares the view
 * model, calls Start, and only then pushes.
 */
using System;
using System.Threading.Tasks;
using SMFramework.Factory;
using SMFramework.ViewModels;
using Xamarin.Forms;

namespace SMFramework.Navigation
{
    public class Navigator : INavigator
    {
        private readonly IViewFactory _viewFactory;

        public Navigator(IViewFactory viewFactory)
        {
            _viewFactory = viewFactory;
        }

        private static INavigation Navigation
        {
            get
            {
                Page mainPage = Application.Current.MainPage;
                // Read on every call, so after a switch between login and main page, pushes go to
                // the new page's stack.
                return mainPage is MasterDetailPage masterDetail ? masterDetail.Detail.Navigation : mainPage.Navigation;
            }
        }

        public async Task<TViewModel> PushAsync<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : BaseViewModel
        {
            Page page = _viewFactory.Resolve(typeof(TViewModel));
            var viewModel = (TViewModel)page.BindingContext;
            setStateAction?.Invoke(viewModel);
            viewModel.Start();
            await Navigation.PushAsync(page);
            return viewModel;
        }

        public async Task PushAsyncWithParameter<TViewModel>(object parameter, TViewModel viewModel = null) where TViewModel : BaseViewModel
        {
            Page page = _viewFactory.Resolve(typeof(TViewModel), viewModel);
            viewModel = (TViewModel)page.BindingContext;
            // Awaited before Start, so Start sees the state the parameter sets.
            await viewModel.ReceiveParam(parameter);
            viewModel.Start();
            await Navigation.PushAsync(page);
        }

        public Task PopAsync()
        {
            return Navigation.PopAsync();
        }
    }
}
