/*
 * Puts two caller-supplied labels in a padded horizontal row, key first and then value, so the
 * caller sets each label's text and style.
 */
using Xamarin.Forms;

namespace BelroFen.Controls
{
    public class KeyValueCell : ViewCell
    {
        public KeyValueCell(Label key, Label value)
        {
            var stack = new StackLayout
            {
                Padding = new Thickness(15, 10),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    key,
                    value
                }
            };

            View = stack;
        }
    }
}
