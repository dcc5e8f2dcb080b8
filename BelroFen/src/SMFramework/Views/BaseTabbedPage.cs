using SMFramework.ViewModels;
using Xamarin.Forms;

namespace SMFramework.Views
{
    /// <summary>
    /// A tabbed page that shows its view model's Title and tells it when it appears and
    /// disappears, as BaseContentPage does.
    /// </summary>
    public class BaseTabbedPage : TabbedPage
    {
        public BaseTabbedPage()
        {
            this.SetBinding(TitleProperty, nameof(BaseViewModel.Title));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as BaseViewModel)?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as BaseViewModel)?.OnDisappearing();
        }
    }
}
