using System.Linq;
using Autofac;
using SMFramework.Bootstrapping;
using SMFramework.Factory;
using SMFramework.ViewModels;
using Xamarin.Forms;

namespace SMFramework.Views
{
    /// <summary>
    /// The main page: the side menu, and in the detail the page of the menu entry chosen, inside
    /// a navigation page. It starts on the default entry.
    /// </summary>
    public class BaseMasterDetailPage<TMenuVM, TMenuView> : MasterDetailPage
        where TMenuVM : BaseMenuViewModel
        where TMenuView : BaseMenuView
    {
        /// <summary>
        /// The page of the menu entry shown in the detail.
        /// </summary>
        public static Page actualPage;

        private readonly Color _barBackgroundColor;
        private readonly Color _barTextColor;
        private readonly TMenuVM _menuViewModel;

        public BaseMasterDetailPage(Color barBackgroundColor, Color barTextColor)
        {
            _barBackgroundColor = barBackgroundColor;
            _barTextColor = barTextColor;
            _menuViewModel = Bootstrapper.Container.Resolve<TMenuVM>();
            var menuView = Bootstrapper.Container.Resolve<TMenuView>();
            menuView.BindingContext = _menuViewModel;
            menuView.OptionTapped = NavigateTo;
            Master = menuView;

            foreach (var option in _menuViewModel.Options)
            {
                option.IsSelected = false;
            }
            NavigateTo(_menuViewModel.Options.FirstOrDefault(o => o.IsDefaultOption) ?? _menuViewModel.Options.First());
        }

        /// <summary>
        /// Shows the entry's page in the detail, marks the entry selected and closes the menu. The
        /// view model starts once the caller's work on the main thread is done, before the page
        /// appears.
        /// </summary>
        public virtual void NavigateTo(MenuOptionItem option)
        {
            Page page = Bootstrapper.Container.Resolve<IViewFactory>().Resolve(option.TargetTipe);
            Device.BeginInvokeOnMainThread(((BaseViewModel)page.BindingContext).Start);
            foreach (var item in _menuViewModel.Options)
            {
                item.IsSelected = item == option;
            }
            actualPage = page;
            Detail = new NavigationPage(page) { BarBackgroundColor = _barBackgroundColor, BarTextColor = _barTextColor };
            IsPresented = false;
        }

        public void CloseMenu()
        {
            IsPresented = false;
        }

        public void OpenOrCloseMenu()
        {
            IsPresented = !IsPresented;
        }

        /// <summary>
        /// Turns the side menu on or off; off, it cannot be opened by button or gesture.
        /// </summary>
        public void EnableDisableMenu(bool enabled)
        {
            IsGestureEnabled = enabled;
            if (!enabled)
            {
                IsPresented = false;
            }
        }
    }
}
