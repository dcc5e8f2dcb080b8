/*
 * Constructing this page immediately sends the application to its login page through the
 * framework's login application.
 */
using SMFramework.Views;
using SMFramework;
using BelroFen.Services.Settings;
using BelroFen.Managers;
using BelroFen.ViewModels;
namespace BelroFen.Views
{
    public class LogoutView : BaseContentPage
    {
        public LogoutView(IAppSettings appSettings)
        {
            BaseApplicationWithLogin<LoginVM, RootVM>.GoToLoginPage();
        }
    }
}
