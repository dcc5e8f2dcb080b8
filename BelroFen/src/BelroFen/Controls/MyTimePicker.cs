using Xamarin.Forms;

namespace BelroFen.Controls
{
    /// <summary>
    /// Time picker of the date filters; a type of its own so that the platform renderer can give
    /// it the app's font.
    /// </summary>
    public class MyTimePicker : TimePicker
    {
    }
}
