/*
 * Defines the contract for the app's settings as readable and writable properties. These cover the
 * server address parts, session tokens, user identity, appearance styles, notification counters,
 * start-page and permalink choices, chart and document options, and sign-in through OAuth. Where
 * and how the values are stored is left to the implementation.
 */
using BelroFen.Models;

namespace BelroFen.Services.Settings
{
    #region interface

    public interface IAppSettings
    {
        /// <summary>
        /// Server, Port and ApiPath are kept as separate strings. Joining them into a base address
        /// is left to the code that reads them.
        /// </summary>
        string Server { get; set; }
        string Port { get; set; }
        string ApiPath { get; set; }
        bool OnlyWifi { get; set; }
        string Token { get; set; }
        string MainColor { get; set; }
        string Logo { get; set; }
        int Id_Usuario { get; set; }
        string Usuario { get; set; }
        string Idiom { get; set; }
        string TokenWeb { get; set; }
        string SenderID { get; set; }
        string Clients { get; set; }
        bool LoadRootHierarchy { get; set; }
        string StyleIdNormal { get; set; }
        string StyleIdLight { get; set; }
        string StyleIdBold { get; set; }
        int NumDaysLastNotifications { get; set; }
        bool UnregisteredFromNotifications { get; set; }
        bool ChargeDashboardInitPage { get; set; }
        bool IsRoot { get; set; }
        string TimeZoneUser { get; set; }
        bool ChargeFavorites { get; set; }
        bool MostrarMenu { get; set; }
        /// <summary>
        /// This is a plain int rather than an enum, so its valid values are fixed only by the code
        /// that reads it.
        /// </summary>
        int initPageType { get; set; }
        string PermalinkParameterID { get; set; }
        bool PermalinkParameterIsGraph { get; set; }
        bool ThumbnailModeOn { get; set; }
        int NumberOfPendingNotifs { get; set; }
        int RechargingSecondsRealTime { get; set; }
        bool DescriptionInsteadOfTag { get; set; }
        int SizeOfDocuments { get; set; }
        bool AnomaliesEnabled { get; set; }
        bool ChargeAlarmsFromMenu { get; set; }
        bool TrustInvalidCertificate { get; set; }
        /// <summary>
        /// Kept as a signed int of milliseconds, so a negative offset can be stored.
        /// </summary>
        int MilisecondsServerOffset { get; set; }
        bool ShouldShowNotificationRecognizeMessage { get; set; }
        int DurationMaximum { get; set; }
        int SeverityLevelCriticalNotifIndex { get; set; }
        bool OAuthEnabled { get; set; }
        string OAuthServer { get; set; }
        string IdToken { get; set; }
    }
    #endregion

}
