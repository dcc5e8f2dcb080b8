/*
 * A thin full-width stack, 10 units tall, that holds a gradient's start and end colors (grey to
 * white by default); its visibility binds to NetworkStatusOffline through
 * BoolToOppositeBoolConverter.
 */
using Xamarin.Forms;
using BelroFen.Converters;

namespace BelroFen.Controls
{
    public class Gradient_Stack : StackLayout
    {
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
        public Gradient_Stack()
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.Fill;
            this.HeightRequest = 10;
            StartColor = Color.FromHex("#c0c0c0");
            EndColor = Color.White;

            this.SetBinding(IsVisibleProperty, "NetworkStatusOffline", converter: new BoolToOppositeBoolConverter());
        }
    }
}
