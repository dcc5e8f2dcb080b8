/*
 * An empty view model whose constructor only calls the base view model constructor; it adds no
 * state, properties or commands.
 */
#region Using

using BelroFen.Converters;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using Xamarin.Auth;
using Xamarin.Forms;
using SMFramework.ViewModels;

#endregion

namespace BelroFen.ViewModels
{
    public class CalendarVM : BaseViewModel
    {

        public CalendarVM() : base()
        {

        }
    }
}
