/*
 * A TableView subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace BelroFen.Views
{
    public class SettingsTableView : TableView
    {
        public SettingsTableView()
        {
        }
    }
}
