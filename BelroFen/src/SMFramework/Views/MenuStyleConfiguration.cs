/*
 * Holds the text colour BaseMenuView uses for all its labels.
 */
using Xamarin.Forms;

namespace SMFramework.Views
{
    public class MenuStyleConfiguration
    {
        public Color TextColor { get; set; }
    }
}
