/*
 * Builds a settings row with a title label filling the width and a ">" label at its right, and
 * runs the bindable Command when the row is tapped.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace BelroFen.Helpers
{
    /// <summary>
    /// Settings row with a title and an arrow: tapping it runs Command.
    /// </summary>
    public class ArrowCell : ViewCell
    {
        /// <summary>
        /// Bindable, so a view model can supply the command; unset, it is null.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ArrowCell));

        public ArrowCell(string title)
        {
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 0),
                Children =
                {
                    new Label { Text = title, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand },
                    new Label { Text = ">", VerticalOptions = LayoutOptions.Center }
                }
            };
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            // A null command, or one whose CanExecute(null) is false, makes the tap do nothing;
            // the command always gets null as its parameter.
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}
