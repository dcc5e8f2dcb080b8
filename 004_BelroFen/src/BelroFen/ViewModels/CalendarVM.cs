#region Using

using BelroFen.Converters;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.Services.Auth;
using BelroFen.Services.Auth.Exceptions;
using BelroFen.Services.DataBase;
using BelroFen.Services.DataBase.Tables;
using BelroFen.Services.Logs;
using BelroFen.Services.Mqtt;
using BelroFen.Services.Mqtt.Impl;
using BelroFen.Services.Settings;
using BelroFen.Services.Settings.Impl;
using BelroFen.Services.Web;
using BelroFen.Services.Web.WebApiManagers;
using Xamarin.Auth;
using Xamarin.Forms;
using SMFramework.ViewModels;

#endregion

namespace BelroFen.ViewModels
{
    /// <summary>
    /// View model for the calendar screen; it keeps no state beyond what BaseViewModel provides.
    /// </summary>
    public class CalendarVM : BaseViewModel
    {

        /// <summary>
        /// Only the base constructor runs; nothing is initialized here.
        /// </summary>
        public CalendarVM() : base()
        {

        }
    }
}
