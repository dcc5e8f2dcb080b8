/*
 * Keeps the app's view of server time and converts dates between UTC and the user's time zone.
 * GetDateTimeNowAsync gets UTC now from the server, or from the device clock when
 * VersionManager.IsVersion23 or IsVersion21 is true. It stores that value in a shared field and
 * returns it in local time. UpdateDateTimeNowServer calls it and turns the stored value into a
 * millisecond offset from the device clock, which is saved in settings. The user time zone is read
 * from settings, or fetched from the API on first need and cached there. FormatDate applies the
 * offset before humanizing a date, and GetTimeZoneStringAsync builds a UTC-plus-hours label.
 */
using System;
using System.Threading.Tasks;
using Humanizer;
using BelroFen.Managers;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using Refit;
using Xamarin.Forms;

namespace BelroFen.Helpers
{
    public static class DatesHelper
    {
        public static async Task<string> GetUserTimeZone()
        {
            var _appSettings = new AppSettings();
            // Builds a Refit client on the configured server URL and sends the current Bearer
            // token; errors propagate to the caller, and GetTimeZoneAsync catches them.
            var result = await RestService.For<IClientApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath)).GetTokenTimeZone(ApiHelper.GetTokenBearer());

            return result;
        }

        public static string FormatDateToWebAPI(DateTime date)
        {
            // Produces yyyy-MM-ddTHH:mm:ss in 24-hour time, with no fraction and no zone
            // designator; the DateTime Kind is ignored.
            return date.ToString("yyyy-MM-dd") + "T" + date.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Last server UTC time seen. It starts as the device UTC time at class load and is
        /// overwritten by GetDateTimeNowAsync on its online and version paths, but not on the
        /// offline path.
        /// </summary>
        private static DateTime _dateTimeUtcNowServer = DateTime.UtcNow;

        /// <summary>
        /// True when the last server time request did not complete.
        /// </summary>
        private static bool _serverTimeRequestFailed = false;

        public static async Task UpdateDateTimeNowServer(bool offlineMode)
        {
            // The offset is only computed when both checks fail.
            var isNotVersion23 = !(await VersionManager.IsVersion23());
            // IsVersion21 is awaited only when IsVersion23 returned false.
            var isNotVersion21 = isNotVersion23 && !(await VersionManager.IsVersion21());

            if (isNotVersion23 && isNotVersion21)
            {
                var appSettings = new AppSettings ();

                //Without OFFLINE Mode
                if (!offlineMode)
				{
					// Called for its side effects: it sets _serverTimeRequestFailed and refreshes
					// _dateTimeUtcNowServer, and the local time it returns is discarded.
					await DatesHelper.GetDateTimeNowAsync (offlineMode);
                    if (_serverTimeRequestFailed)
                    {
                        // No server time was received, so the last saved offset is kept.
                        MilisecondsServerOffset = appSettings.MilisecondsServerOffset;
                    }
                    else
                    {
                        DateTime utcnow = DateTime.UtcNow;
                        // The offset is server minus device in milliseconds: a server time of
                        // 12:00:05.000 against a device time of 12:00:03.500 gives 1500.
                        // Convert.ToInt32 throws OverflowException for gaps beyond about 24.8
                        // days.
                        var offsetTimeBetweenServerAndPhone = Convert.ToInt32((_dateTimeUtcNowServer - utcnow).TotalMilliseconds);
                        MilisecondsServerOffset = offsetTimeBetweenServerAndPhone;
                        appSettings.MilisecondsServerOffset = MilisecondsServerOffset;
                    }
			    }
                else
                {
                    try 
                    {
                        //Offline mode, get the last offset registered
                        DependencyService.Get<IPlatformFeatures>().WriteLog(MilisecondsServerOffset.ToString(), CustomLogPriority.Error);
                        DependencyService.Get<IPlatformFeatures>().WriteLog(appSettings.MilisecondsServerOffset.ToString(), CustomLogPriority.Error);
		                MilisecondsServerOffset = appSettings.MilisecondsServerOffset;
                    } 
                    catch (Exception ex) 
                    {
                        // If reading settings or writing the log throws, the offset falls back to
                        // zero.
                        MilisecondsServerOffset = 0;
                        DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                    }
                }
            }
            else
            {
			    // When either version check is true, the server and device clocks are treated as
			    // equal.
			    MilisecondsServerOffset = 0;
            }
		}

        public static async Task<DateTime> GetDateTimeNowAsync(bool offlineMode)
        {
            try
            {
                // Reset at the start so that the flag reflects only this call.
                _serverTimeRequestFailed = false;
                var isVersion23 = await VersionManager.IsVersion23();
                var isVersion21 = !isVersion23 && await VersionManager.IsVersion21();

                DateTime resultDate;
                if (isVersion23 || isVersion21)
                {
                    // For these versions the device UTC clock is used as the server time.
                    resultDate = DateTime.UtcNow;
                    DatesHelper._dateTimeUtcNowServer = resultDate;
                }
                else
                {
                    // Offline, the result is device time converted to local time, and the shared
                    // server time is left untouched.
                    if (offlineMode)
                        return await DatesHelper.ConvertToLocalTimeAsync(System.DateTime.UtcNow);
                    var _appSettings = new AppSettings();
                    resultDate = await RestService.For<IClientApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath)).GetUtcNow(ApiHelper.GetTokenBearer());
                    DatesHelper._dateTimeUtcNowServer = resultDate;
                }
                    
                
                return await DatesHelper.ConvertToLocalTimeAsync(resultDate);
            }
            catch (Exception ex)
            {
                // Any failure in the version checks or the REST call marks the request as failed
                // and returns the device UTC time converted to local time.
                _serverTimeRequestFailed = true;
                return await DatesHelper.ConvertToLocalTimeAsync(System.DateTime.UtcNow);
            }
        }

        public static DateTime DateTimeUtcNowServer
        {
            get { return _dateTimeUtcNowServer; }
            set { _dateTimeUtcNowServer = value; }
        }

        /// <summary>
        /// A positive value means the server clock is ahead of the device; FormatDate subtracts it.
        /// </summary>
        private static int _milisecondsServerOffset = 0;
        /// <summary>
        /// Milisegundos de diferencias entre el servidor y el dispositivo
        /// </summary>
        public static int MilisecondsServerOffset
        {
            get { return _milisecondsServerOffset; }
            set{ _milisecondsServerOffset = value; }
        }

        /// <summary>
        /// Transforma la hora UTC que recibe en la hora local del dispositivo
        /// </summary>
        public async static Task<DateTime> ConvertToLocalTimeAsync(DateTime dateTime)
        {
            
            try
            {
                // The first call may fetch the zone from the API; if the platform conversion
                // throws, the input comes back unchanged.
                var timeZone = await GetTimeZoneAsync(new AppSettings ());
                return DependencyService.Get<ILocalize>().ConvertTimeFromUtc(dateTime, timeZone);
            }
            catch (Exception ex)
            {
                return dateTime;
            }
        }

		public static DateTime ConvertToUtcFromLocalTime(DateTime dateTime)
        {
            
            try
            {
                var _appSettings = new AppSettings();
                // Unlike ConvertToLocalTimeAsync, this synchronous path never fetches the zone; it
                // uses whatever is saved, and any exception returns the input unchanged.
                var timeZone = DependencyService.Get<ILocalize>()
                                                .GetTimeZoneFromSerializedString(_appSettings.TimeZoneUser);
                return DependencyService.Get<ILocalize>().ConvertTimeToUtc(dateTime, timeZone);
            }
            catch (Exception ex)
            {
                return dateTime;
            }
        }

		public static DateTime ConvertToUtc(DateTime dateTime)
        {
            
			try
			{
				// Converts with the platform's default zone, not the user's saved zone.
				return DependencyService.Get<ILocalize>().ConvertTimeToUtc(dateTime);
			}
			catch(Exception ex)
			{
				return dateTime;
			}
        }

        private static async Task<TimeZoneInfo> GetTimeZoneAsync(IAppSettings appSettings)
        {

            try
            {
                // The fetched zone string is cached in settings, so later calls skip the request.
                if(String.IsNullOrEmpty(appSettings.TimeZoneUser))
                {
                    appSettings.TimeZoneUser = await GetUserTimeZone();
                }

                return DependencyService.Get<ILocalize>()
                                        .GetTimeZoneFromSerializedString(appSettings.TimeZoneUser);
            }
            catch (Exception ex)
            {
                // On any failure, including a failed fetch, the device's local zone is used.
                return TimeZoneInfo.Local;
            }
        }

        public static string FormatDate (DateTime date)
        {
			var _appSettings = new AppSettings ();
            // With an offset of 1500, the date is moved 1.5 s earlier, converted from the user's
            // zone to UTC, and humanized against DateTime.UtcNow (for example "5 minutes ago") in
            // the culture from settings, or in English when none is set.
            return ConvertToUtcFromLocalTime(date.AddMilliseconds(-MilisecondsServerOffset)).Humanize(true, DateTime.UtcNow, new System.Globalization.CultureInfo(!String.IsNullOrEmpty(_appSettings.Idiom) ? _appSettings.Idiom : "en"));
        }

        /// <summary>
        /// Obtiene la string de información de uso horario a partir de la webAPI
        /// </summary>
        /// <returns></returns>
        public async static Task<string> GetTimeZoneStringAsync()
        {
            var _appSettings = new AppSettings();
            string timeZone = AppResources.TimeZoneUTC;
            try
            {
                // Without a token no request is made, and the not-connected text is returned.
                if (String.IsNullOrEmpty(ApiHelper.Token))
                {
                    timeZone = AppResources.TimeZoneNotConnected;
                }
                else
                {
                    var timeZoneInfo = await GetTimeZoneAsync(_appSettings);
                    // The offset is taken at the current time from GetDateTimeNowAsync, which uses
                    // the offline mode reported by ConnectionManager.
                    var utcOffsetHours = timeZoneInfo.GetUtcOffset(await DatesHelper.GetDateTimeNowAsync(await ConnectionManager.OffLineModeAsync())).TotalHours;

                    // Floor rounds fractional zones down: +5.5 gives "+5" and -3.5 gives "-4". The
                    // minus sign comes from the number format, while the plus sign is added
                    // explicitly.
                    var floor = Math.Floor(utcOffsetHours);

                    timeZone += ((floor >= 0) ? "+" : "") + floor.ToString("N0");
                }
            }
            catch (Exception ex)
            {
                timeZone = AppResources.TimeZoneNotConnected;
            }
            return timeZone;
        }

        internal static bool DatesAreEqual (DateTime t1, DateTime t2)
        {
            // Compares every component down to milliseconds; Kind and sub-millisecond ticks are
            // ignored.
            return t1.Day == t2.Day && t1.Month == t2.Month && t1.Year == t2.Year && t1.Hour == t2.Hour && t1.Minute == t2.Minute && t1.Second == t2.Second && t1.Millisecond == t2.Millisecond;
        }
    }
}
