using SMFramework.ViewModels;
using Xamarin.Forms;

namespace SMFramework.Views
{
    /// <summary>
    /// A page that shows its view model's Title and tells it when it appears and disappears.
    /// A Title the page sets itself replaces the view model's.
    /// </summary>
    public class BaseContentPage : ContentPage
    {
        public BaseContentPage()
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
