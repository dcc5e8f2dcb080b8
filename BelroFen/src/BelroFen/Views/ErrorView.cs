/*
 * Shows a page whose only content is the shared no-data indicator carrying the
 * unsupported-permalink message. The back button goes to the app's main page instead of popping
 * this one.
 */
using BelroFen.ViewModels;
using SMFramework;
using SMFramework.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BelroFen.Views
{
    public class ErrorView : BaseContentPage
    {
        public ErrorView()
        {
            Content = GetLayout();
        }

        #region Layout

        View GetLayout()
        {
            var noDataIndicator = Controls.HelperControls.GetNoDataStackLayout(new Services.Settings.AppSettings(), "explorar", BelroFen.Resources.AppResources.NoPermalinkSupported, 0);
            // Forced visible because nothing else on this page is shown and no binding controls
            // it.
            noDataIndicator.IsVisible = true;
            var layout = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = { noDataIndicator }
            };
            return layout;
        }

       
       protected override bool OnBackButtonPressed()
        {

            // Returning true below marks the back press as handled, so only GoToMainPage decides
            // where the user lands.
            BaseApplicationWithLogin<LoginVM, RootVM>.GoToMainPage();
            
            return true;
        }
        #endregion

    }
}
