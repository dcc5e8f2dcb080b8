/*
 * Error page view model that adds nothing to BaseViewModel.
 */
using Xamarin.Forms;
using SMFramework.ViewModels;
using BelroFen.Resources;

namespace BelroFen.ViewModels
{
    public class ErrorVM : BaseViewModel
    {
        public ErrorVM() :base()
        {
        }
    }
}
