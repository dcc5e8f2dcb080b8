using Acr.UserDialogs;

namespace SMFramework.ViewModels
{
    public abstract partial class BaseViewModel
    {
        /// <summary>
        /// The dialogs shown over the page (loading overlay).
        /// </summary>
        protected IUserDialogs DialogService => UserDialogs.Instance;
    }
}
