using Xamarin.Forms;

namespace SMFramework.Styles
{
    public static class Colors
    {
        /// <summary>
        /// Default main colour, as a hex string.
        /// </summary>
        public static string azulMain = "#1B75BB";

        /// <summary>
        /// The client's main colour, as a hex string; MainColor follows it.
        /// </summary>
        public static string mainColor = azulMain;

        public static Color MainColor => Color.FromHex(mainColor);

        public static Color Grey4c = Color.FromHex("#4C4C4C");

        public static Color noSelectedColor = Color.FromHex("#B3B3B3");

        public static Color GreyDisabledPickers = Color.FromHex("#E6E6E6");

        public static Color LoginBackgroundColor = Color.White;

        /// <summary>
        /// The colour of an element greyed out because its children are not stored offline.
        /// </summary>
        public static Color LighterColorHierarchy(Color color)
        {
            return color.AddLuminosity(0.25);
        }
    }
}
