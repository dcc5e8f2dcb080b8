/*
 * Exposes localized strings and switches the app language at run time. The instance properties
 * read AppResources on every get, so they return text in whichever culture is current at that
 * moment. ChangeLanguage sets the resource culture first, then the platform thread locale, then
 * refreshes the menu titles. The refresh comes last so the titles are reread in the new culture.
 * Any failure, such as an unknown culture name, is logged, and the call returns without
 * rethrowing.
 */
using System;
using System.Globalization;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.ViewModels;
using Xamarin.Forms;

namespace BelroFen.Helpers
{
    public class LanguageHelper
    {
        public string DeleteDataText
        {
            get
            {
                return AppResources.DeleteData;
            }
        }
        public string TimeZoneText
        {
            get
            {
                return AppResources.TimeZone;
            }
        }
        public string SelectDataToDelete
        {
            get
            {
                return AppResources.DeleteData;
            }
        }
        public string ApplicationVersion
        {
            get
            {
                return AppResources.ApplicationVersion;
            }
        }
        public static void ChangeLanguage(string language)
        {
            try
            {
                // Set the locale for this platform
                CultureInfo ci = new System.Globalization.CultureInfo(language);
                // If a later step throws, this culture stays set while the thread locale and the
                // menu titles are left unchanged.
                AppResources.Culture = ci; // set the RESX for resource localization
                DependencyService.Get<ILocalize>().SetLocale(ci); // set the Thread for locale-aware methods

				MenuVM.UpdateMenuTitles();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }
    }
}
