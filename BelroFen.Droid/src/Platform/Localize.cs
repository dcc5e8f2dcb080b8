using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using BelroFen.Helpers;
using BelroFen.Platform;
using BelroFen.Services.Settings;
using Syncfusion.RangeNavigator.XForms;
using AndroidApp = Android;

[assembly: Xamarin.Forms.Dependency(typeof(BelroFen.Droid.Platform.Localize))]

namespace BelroFen.Droid.Platform
{
	public class Localize : ILocalize
	{
		#region ILocalize implementation

		public void SetLocale(CultureInfo ci)
		{
			Thread.CurrentThread.CurrentCulture = ci;
			Thread.CurrentThread.CurrentUICulture = ci;
		}

		public CultureInfo GetCurrentCultureInfo()
		{
            IAppSettings _appSettings = new AppSettings();
            string language = _appSettings.Idiom;

            CultureInfo culture = null;
			try
			{
                culture = new CultureInfo(language);
			}
			catch (CultureNotFoundException)
			{
				// IF .NET does not support a language, we will have to provide the platform-specific fallback.
				// The below cases can be customized per application.
				try
				{
					culture = new CultureInfo(ToDotnetFallbackLanguage(new PlatformCulture(language)));
				}
				catch (CultureNotFoundException)
				{
					culture = new CultureInfo("en");
				}
			}
			return culture;
		}

    public Task SetLanguageToRangeNavigatorAsync(string langauge, SfDateTimeRangeNavigator formsRangeNavigator)
      {
         return null;
      }

		private string AndroidToDotnetLanguage(string androidLanguage)
		{
			var netLanguage = androidLanguage;
			//certain languages need to be converted to CultureInfo equivalent
			switch (androidLanguage)
			{
				case "ms-BN":   // "Malaysian (Brunei)" not supported .NET culture
				case "ms-MY":   // "Malaysian (Malaysia)" not supported .NET culture
				case "ms-SG":   // "Malaysian (Singapore)" not supported .NET culture
					netLanguage = "ms"; // closest supported
					break;
				case "in-ID":  // "Indonesian (Indonesia)" has different code in  .NET
					netLanguage = "id-ID"; // correct code for .NET
					break;
				case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
					netLanguage = "de-CH"; // closest supported
					break;
			}
			return netLanguage;
		}

		private string ToDotnetFallbackLanguage(PlatformCulture platCulture)
		{
			var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);
														//  add case for the most unusual, like "gsw-CH" (German Swiss) not supported .NET culture
			switch (platCulture.LanguageCode)
			{
				case "gsw":
					netLanguage = "de-CH"; // equivalent to German (Switzerland) for this app
					break;
			}
			return netLanguage;
		}

		#endregion

		public string GetSerializedString(TimeZoneInfo timeZone)
		{
			return timeZone.ToSerializedString();
		}

		public TimeZoneInfo GetTimeZoneFromSerializedString(string serializedString)
		{
			return TimeZoneInfo.FromSerializedString(serializedString);
		}

      /// <summary>
      /// https://docs.microsoft.com/en-us/dotnet/api/system.timezoneinfo.converttimefromutc?view=netframework-4.7.2
      /// Note that the result(Coordinated Universal Time or UTC) of the conversion of a UTC time depends on your platform and your targeted destinationTimeZone:
      ///- On the.NET Framework Desktop apps platform, the Local Time property returns a DateTime with its Kind property equal to Local.
      ///- On Windows 10 IoT Core(which implements the .NET Core for UWP apps platform), because all local time zones are treated as an alias of UTC and destinationTimeZone is UTC by default, its value is  UTC.
      ///- On all other platforms,the local time zone is UTC.To give the outstanding time zones info through Subversion repository management, the  current officially support for the UTC time zone IANA(Internet Assigned Numbers Authority) TZDB file or revision is  2016b.
      /// </summary>
      /// <param name="dateTime"></param>
      /// <param name="destinationTimeZone"></param>
      /// <returns></returns>
      public DateTime ConvertTimeFromUtc(DateTime dateTime, TimeZoneInfo destinationTimeZone)
      {
         return TimeZoneInfo.ConvertTimeFromUtc(dateTime, destinationTimeZone);
      }

      public DateTime ConvertTimeToUtc(DateTime dateTime)
      {
         return TimeZoneInfo.ConvertTimeToUtc(dateTime);
      }

      public DateTime ConvertTimeToUtc(DateTime dateTime, TimeZoneInfo sourceTimeZone)
      {
         return TimeZoneInfo.ConvertTimeToUtc(dateTime, sourceTimeZone);
      }

   }
}
