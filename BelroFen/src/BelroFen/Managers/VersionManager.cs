/*
 * Works out once which API version the server reports and keeps it in static state shared by every
 * caller. Each IsVersion check awaits SetActualVersion and then compares the cached value with one
 * of the fixed version constants, returning false if anything throws. If the server request fails,
 * the app's own platform version is cached in its place. The cached value is not refreshed
 * afterwards, because the request only runs while ActualVersion is null.
 */
using BelroFen.Helpers;
using BelroFen.Platform;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using SellaNor.WebAPI.Basic.DTOs.InfoRequest;
using Refit;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;

namespace BelroFen.Managers
{
    public class VersionManager
    {
        /// <summary>
        /// Static, so every check reads the server, port and API path through this one settings
        /// object.
        /// </summary>
        private static IAppSettings _appSettings = new AppSettings();
        private static IInfoRequestApi _infoRequestApi = null;
        public static readonly DTOVersionInfo Version21 = new DTOVersionInfo(2, 1);
        public static readonly DTOVersionInfo Version23 = new DTOVersionInfo(2, 3);
        public static readonly DTOVersionInfo Version25 = new DTOVersionInfo(2, 5);
        public static readonly DTOVersionInfo Version27 = new DTOVersionInfo(2, 7);
        public static readonly DTOVersionInfo Version29 = new DTOVersionInfo(2, 9);

        /// <summary>
        /// Null until the first check. Setting it back to null makes the next check query the
        /// server again.
        /// </summary>
        public static DTOVersionInfo ActualVersion = null;

        public static async Task<bool> IsVersion21()
        {
            try
            {
                await SetActualVersion();
                return ActualVersion == Version21;
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                return false;
            }
        }

        public static async Task<bool> IsVersion23()
        {
            try
            {
                await SetActualVersion();
                return ActualVersion == Version23;
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                return false;
            }
        }

        public static async Task<bool> IsVersion25()
        {
            try
            {
                await SetActualVersion();
                return ActualVersion == Version25;
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                return false;
            }
        }

        /// <summary>
        /// Builds the Refit client from the current settings. It then sends the app's major and
        /// minor version, the literal 3 and the bearer token. The fallback in the catch leaves
        /// ActualVersion non-null, so a failed request is not retried on later checks.
        /// </summary>
        private static async Task SetActualVersion()
        {
            if (ActualVersion == null)
            {
                _infoRequestApi = RestService.For<IInfoRequestApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath));
                
                try
                {
                    DTOVersionInfo ActualVersionSRC = (DependencyService.Get<IPlatformFeatures>().GetVersion());
                    ActualVersion = (await _infoRequestApi.GetVersionInfo(ActualVersionSRC.Major, ActualVersionSRC.Minor, 3, ApiHelper.GetTokenBearer())).VersionInfo;
                }
                catch (Exception e)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                    ActualVersion = (DependencyService.Get<IPlatformFeatures>().GetVersion());
                }
            }
        }
    }
}
