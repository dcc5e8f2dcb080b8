using Android.Support.V4.App;

using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(BelroFen.Droid.Renderers.NavigationPageRendererTransitions))]

namespace BelroFen.Droid.Renderers
{
    /// <summary>
    /// Navigation page renderer with custom page transitions.
    /// </summary>
    public class NavigationPageRendererTransitions : NavigationPageRenderer
    {
        /// <summary>
        /// Sets up the page transition.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        /// <param name="isPush">If set to <c>true</c> the page is pushed.</param>
        protected override void SetupPageTransition(FragmentTransaction transaction, bool isPush)
        {
            // The base sets its own transition first; the custom animations below replace it.
            base.SetupPageTransition(transaction, isPush);

            // The same pair is used for enter/exit and pop enter/pop exit, so push and pop animate
            // alike.
            transaction.SetCustomAnimations(2130968576, 2130968577, 2130968576, 2130968577);
        }
    }
}
