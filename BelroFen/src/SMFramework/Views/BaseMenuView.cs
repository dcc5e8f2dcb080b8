/*
 * Builds the side menu page: a header slot, a label bound to the view model's User, and a list
 * whose rows show each entry's icon, title and badge. The list takes its rows from the Options of
 * the BaseMenuViewModel set as binding context. A tapped row goes to the OptionTapped callback,
 * which BaseMasterDetailPage sets to its NavigateTo.
 */
using System;
using SMFramework.ViewModels;
using Xamarin.Forms;

namespace SMFramework.Views
{
    /// <summary>
    /// The side menu: a header, the user's name and the entries of its BaseMenuViewModel. A tap
    /// on an entry opens it in the master-detail page.
    /// </summary>
    public class BaseMenuView : ContentPage
    {
        protected Label labelUser;

        private readonly ContentView _header = new ContentView();
        private readonly ListView _options;

        internal Action<MenuOptionItem> OptionTapped;

        public BaseMenuView(MenuStyleConfiguration styleConfiguration, string styleId)
        {
            Title = "Menu";
            labelUser = new Label { TextColor = styleConfiguration.TextColor, StyleId = styleId, Margin = new Thickness(20, 0) };
            labelUser.SetBinding(Label.TextProperty, nameof(BaseMenuViewModel.User));

            _options = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var title = new Label { TextColor = styleConfiguration.TextColor, StyleId = styleId, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
                    title.SetBinding(Label.TextProperty, nameof(MenuOptionItem.Title));
                    var icon = new Image { WidthRequest = 24 };
                    icon.SetBinding(Image.SourceProperty, nameof(MenuOptionItem.Image));
                    var badge = new Label { TextColor = styleConfiguration.TextColor, StyleId = styleId, VerticalTextAlignment = TextAlignment.Center };
                    badge.SetBinding(Label.TextProperty, nameof(MenuOptionItem.NumberOfNotifications));
                    // The badge hides when the count is 0. NumberOfNotifications gives 0 both for
                    // a count never set and for a real zero, so either case hides it.
                    var noBadge = new DataTrigger(typeof(Label)) { Binding = new Binding(nameof(MenuOptionItem.NumberOfNotifications)), Value = 0 };
                    noBadge.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
                    badge.Triggers.Add(noBadge);
                    return new ViewCell { View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(20, 0), Children = { icon, title, badge } } };
                })
            };
            // Until OptionTapped is set, a tap does nothing.
            _options.ItemTapped += (sender, e) => OptionTapped?.Invoke((MenuOptionItem)e.Item);

            Content = new StackLayout { Children = { _header, labelUser, _options } };
        }

        public View HeaderView
        {
            get { return _header.Content; }
            set { _header.Content = value; }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Options is read again on each binding context change, and a context that is not a
            // BaseMenuViewModel sets ItemsSource to null, emptying the list.
            _options.ItemsSource = (BindingContext as BaseMenuViewModel)?.Options;
        }
    }
}
