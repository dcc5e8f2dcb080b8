/*
 * Defines a minimal view model for the root page that only sets a fixed Title in its constructor.
 */
using BelroFen.Managers;
using BelroFen.Models;
using Refit;
using Xamarin.Forms;
using BelroFen.Services.Settings;
using SMFramework.ViewModels;

namespace BelroFen.ViewModels
{
    public class RootVM : BaseViewModel
    {
        public RootVM()
        {
            Title = "prueba";
        }
    }
}
