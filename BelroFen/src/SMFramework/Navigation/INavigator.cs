using System;
using System.Threading.Tasks;
using SMFramework.ViewModels;

namespace SMFramework.Navigation
{
    /// <summary>
    /// Opens pages by view model in the navigation shown: the main page's detail, or the login
    /// page.
    /// </summary>
    public interface INavigator
    {
        /// <summary>
        /// Opens the page of a new view model, set up first by setStateAction, and returns the
        /// view model.
        /// </summary>
        Task<TViewModel> PushAsync<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : BaseViewModel;

        /// <summary>
        /// Hands the parameter to the view model (a new one unless given) and opens its page.
        /// </summary>
        Task PushAsyncWithParameter<TViewModel>(object parameter, TViewModel viewModel = null) where TViewModel : BaseViewModel;

        Task PopAsync();
    }
}
