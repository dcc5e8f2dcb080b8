using Syncfusion.RangeNavigator.XForms;
using System.Globalization;
using System.Threading.Tasks;
using System;

namespace BelroFen.Platform
{
    /// <summary>
    /// Culture, time zone and range navigator language handling supplied by each platform.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);

        /// <summary>
        /// Async because the range navigator's language is set on the platform side.
        /// </summary>
        Task SetLanguageToRangeNavigatorAsync(string langauge, SfDateTimeRangeNavigator formsRangeNavigator);

        // Devuelve los datos de un timeZone en un string serializado
        string GetSerializedString(TimeZoneInfo timeZone);

        // Devuelve un timeZone desde los datos recogidos en un string serializado
        TimeZoneInfo GetTimeZoneFromSerializedString(string serializedString);

        // Conversion de Utc a la zona horaria de destino
        DateTime ConvertTimeFromUtc(DateTime dateTime, TimeZoneInfo destinationTimeZone);

        // Conversion de un tiempo a Utc
        DateTime ConvertTimeToUtc(DateTime dateTime);

        /// <summary>
        /// Overload with an explicit source zone; the single-argument form takes no zone.
        /// </summary>
        DateTime ConvertTimeToUtc(DateTime dateTime, TimeZoneInfo sourceTimeZone);
    }
}
