using System;
using Autofac;
using SMFramework.Bootstrapping;
using SMFramework.Factory;
using SMFramework.ViewModels;
using Xamarin.Forms;

namespace SMFramework
{
    /// <summary>
    /// An application that shows either the login page or the main page, each the page
    /// registered for its view model.
    /// </summary>
    public abstract class BaseApplicationWithLogin<TLoginVM, TRootVM> : Application
        where TLoginVM : BaseViewModel
        where TRootVM : BaseViewModel
    {
        public static BaseApplicationWithLogin<TLoginVM, TRootVM> Instance { get; private set; }

        /// <summary>
        /// Raised with the main page each time it is shown.
        /// </summary>
        public event Action<Page> MainPageIsPresented;

        private readonly bool _loginInNavigationPage;
        private readonly bool _mainPageInNavigationPage;
        private readonly Color _barBackgroundColor;
        private readonly Color _barTextColor;

        /// <summary>
        /// Each flag puts its page inside a navigation page with a bar of the given colours.
        /// </summary>
        protected BaseApplicationWithLogin(bool loginInNavigationPage, bool mainPageInNavigationPage, Color barBackgroundColor, Color barTextColor)
        {
            Instance = this;
            _loginInNavigationPage = loginInNavigationPage;
            _mainPageInNavigationPage = mainPageInNavigationPage;
            _barBackgroundColor = barBackgroundColor;
            _barTextColor = barTextColor;
        }

        public static void GoToLoginPage()
        {
            Instance.MainPage = Instance.CreatePage(typeof(TLoginVM), Instance._loginInNavigationPage);
        }

        public static void GoToMainPage()
        {
            Instance.MainPage = Instance.CreatePage(typeof(TRootVM), Instance._mainPageInNavigationPage);
            Instance.MainPageIsPresented?.Invoke(Instance.MainPage);
        }

        /// <summary>
        /// Colours the bar of the navigation page shown: the login's, or the main page's detail.
        /// </summary>
        public void SetNavigationBarColor(Color color)
        {
            var navigationPage = (MainPage as MasterDetailPage)?.Detail as NavigationPage ?? MainPage as NavigationPage;
            if (navigationPage != null)
            {
                navigationPage.BarBackgroundColor = color;
            }
        }

        private Page CreatePage(Type viewModelType, bool inNavigationPage)
        {
            Page page = Bootstrapper.Container.Resolve<IViewFactory>().Resolve(viewModelType);
            ((BaseViewModel)page.BindingContext).Start();
            return inNavigationPage ? new NavigationPage(page) { BarBackgroundColor = _barBackgroundColor, BarTextColor = _barTextColor } : page;
        }
    }
}
