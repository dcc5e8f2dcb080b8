// Stand-in for Refractored.XamForms.PullToRefresh.PullToRefreshLayout (2.x): a ContentView whose
// content the user pulls down to refresh. Nothing is drawn; the device stand-in or a test pulls
// with Pull().
using System.Windows.Input;
using Xamarin.Forms;

namespace Refractored.XamForms.PullToRefresh
{
    public class PullToRefreshLayout : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(PullToRefreshLayout), false, BindingMode.TwoWay);

        public static readonly BindableProperty RefreshCommandProperty =
            BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(PullToRefreshLayout));

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public ICommand RefreshCommand
        {
            get { return (ICommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }

        /// <summary>
        /// The user's pull: when enabled and not already refreshing, shows the spinner and runs
        /// RefreshCommand. False when nothing happened.
        /// </summary>
        public bool Pull()
        {
            if (!IsEnabled || IsRefreshing || RefreshCommand == null || !RefreshCommand.CanExecute(null))
                return false;
            IsRefreshing = true;
            RefreshCommand.Execute(null);
            return true;
        }
    }
}
