/*
 * Extension methods that shift a Color's luminosity a tenth up or down with AddLuminosity.
 */
namespace Xamarin.Forms
{
    public static class ColorExtensions
    {
        public static Color Lighter(this Color color)
        {
            return color.AddLuminosity(0.1);
        }

        public static Color Darker(this Color color)
        {
            return color.AddLuminosity(-0.1);
        }
    }
}
