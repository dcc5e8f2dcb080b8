using Plugin.Settings.Abstractions;
using Xamarin.Forms;
using Plugin.Settings;
using SMFramework.Styles;

namespace BelroFen.Services.Settings
{
    /// <summary>
    /// local settings
    /// </summary>
    public class AppSettings : IAppSettings
    {
        /// <summary>
        /// Every property reads and writes through the cross-platform settings store on each
        /// access, so nothing is cached here and a value set in one place is seen at once by any
        /// other AppSettings instance.
        /// </summary>
        private static ISettings Settings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants

        /// <summary>
        /// get servidor
        /// </summary>
        private const string ServerKey = "server_key";

        /// <summary>
        /// get puerto
        /// </summary>
        private const string PortKey = "port_key";

        /// <summary>
        /// get carpeta virtual
        /// </summary>
        private const string ApiPathKey = "apiPath_key";

        /// <summary>
        /// get Solo dispositivo
        /// </summary>
        private const string OnlyWifiKey = "only_wifi_key";

        /// <summary>
        /// key to token
        /// </summary>
        private const string TokenKey = "token_key";

        /// <summary>
        /// key to main color
        /// </summary>
        private const string MainColorKey = "main_color_key";

        /// <summary>
        /// key to logo
        /// </summary>
        private const string LogoKey = "logo_key";

        /// <summary>
        /// key to id_usuario
        /// </summary>
        private const string Id_UsuarioKey = "id_usuario_key";

        /// <summary>
        /// key to usuario
        /// </summary>
        private const string UsuarioKey = "usuario_key";

        /// <summary>
        /// key to idioma
        /// </summary>
        private const string IdiomKey = "idiom_key";

        /// <summary>
        /// key to tokenWeb
        /// </summary>
        private const string TokenWebKey = "token_web_key";

        /// <summary>
        /// key to SenderID
        /// </summary>
        private const string SenderIDKey = "sender_id_key";

        /// <summary>
        /// key to Clients configuration content
        /// </summary>
        private const string ClientsKey = "clients_key";

        /// <summary>
        /// key to LoadRootHierarchy
        /// </summary>
        private const string LoadRootHierarchyKey = "load_root_hierarchy_key";

        /// <summary>
        /// key to last sync notifications
        /// </summary>
        private const string LastSyncNotificationsKey = "last_sync_notifications_key";

        /// <summary>
        /// key to visibility of last sync notifications
        /// </summary>
        private const string IsVisibleLastSyncNotificationsKey = "is_visible_last_sync_notifications_key";

        /// <summary>
        /// key to style Id Normal
        /// </summary>
        private const string StyleIdNormalKey = "style_id_normal_key";

        /// <summary>
        /// key to style Id Light
        /// </summary>
        private const string StyleIdLightKey = "style_id_light_key";

        /// <summary>
        /// key to style Id Bold
        /// </summary>
        private const string StyleIdBoldKey = "style_id_bold_key";

        /// <summary>
        /// key to Num Days for last Notifications
        /// </summary>
        private const string NumDaysLastNotificationsKey = "num_days_last_notifications_key";

        /// <summary>
        /// key to Unregistered From Notifications
        /// </summary>
        private const string UnregisteredFromNotificationsKey = "unregistered_from_notifications_key";

        /// <summary>
        /// key to Charge Dashboard Init Page
        /// </summary>
        private const string ChargeDashboardInitPageKey = "chargeDashboardInitPage_key";

        /// <summary>
        /// key to charge MenuInDocument IsRoot flag
        /// </summary>
        private const string ChargeMenuInDocumentVMKey = "chargeMenuInDocumentVM_key";

        /// <summary>
        /// key to timeZone user
        /// </summary>
        private const string TimeZoneUserKey = "timeZoneUser_key";

        /// <summary>
        /// key to ChargeFavorites
        /// </summary>
        private const string ChargeFavoritesKey = "chargeFavorites_key";

        /// <summary>
        /// key to MostrarMenu
        /// </summary>
        private const string MostrarMenuKey = "mostrarMenu_key";

        /// <summary>
        /// key to the initPage
        /// </summary>
        private const string initPageKey = "initPage_key";

        /// <summary>
        /// key to PermalinkParameterID
        /// </summary>
        private const string PermalinkParameterIDKey = "permalinkParameterID_key";

        /// <summary>
        /// key to PermalinkParameterIsGraph
        /// </summary>
        private const string PermalinkParameterIsGraphKey = "permalinkParameterIsGraph_key";

        /// <summary>
        /// key to basic mode on
        /// </summary>
        private const string ThumbnailModeOnKey = "thumbnailModeOnKey_key";

        /// <summary>
        /// key to pending notifications
        /// </summary>
        private const string NumberOfPendingNotifsKey = "numberOfPendingNotifs_key";

        /// <summary>
        /// key to recharging seconds in real time mode
        /// </summary>
        private const string RechargingSecondsRealTimeKey = "rechargingSecondsRealTime_key";

        /// <summary>
        /// key to show the description insted of the tag in flags
        /// </summary>
        private const string DescriptionInsteadOfTagKey = "descriptionInsteadOfTag_key";

        /// <summary>
        /// key to the size of documents to display
        /// </summary>
        private const string SizeOfDocumentsKey = "sizeOfDocuments_key";

        /// <summary>
        /// key to AnomaliesEnabled is enabled
        /// </summary>
        private const string AnomaliesEnabledKey = "anomaliesEnabled_key";

        /// <summary>
        /// key to Charge Alarms Called from menu flag
        /// </summary>
        private const string ChargeAlarmsFromMenuKey = "chargeAlarmsFromMenu_key";

        /// <summary>
        /// key to Trust Invalid Certificate
        /// </summary>
        private const string TrustInvalidCertificateKey = "trustInvalidCertificate_key";

        /// <summary>
        /// key to Miliseconds DateTime offset between Server and App
        /// </summary>
        private const string MilisecondsServerOffsetKey = "milisecondsServerOffset_key";

        /// <summary>
        /// key to flag that shows message "Notifications recognized"
        /// </summary>
        private const string ShouldShowNotificationRecognizeMessageKey = "shouldShowNotificationRecognizeMessage_key";

        /// <summary>
        /// key to flag that shows maximum duration
        /// </summary>
        private const string DurationMaximumKey = "DurationMaximum_key";

        /// <summary>
        /// key to  SeverityLevelCriticalNotifIndex associated to the filter "Only critical" of alarms
        /// </summary>
        private const string SeverityLevelCriticalNotifIndexKey = "SeverityLevelCriticalNotifIndex_key";
        #region OAuth & OpenID Constants
        // SettingsKey for enable/disable the use of OAuth
        private const string OAuthEnabledKey = "OAuthEnabled_key";
        // SettingsKey to store the OAuth server URL
        private const string OAuthServerKey = "OAuthServer_key";
        // SettingsKey to store the id token
        private const string IdTokenKey = "IdToken_key";
        #endregion
        #endregion

        /// <summary>
        /// String settings that were never saved come back as an empty string, not null, so callers
        /// test for emptiness rather than for null.
        /// </summary>
        private static readonly string StringDefault = string.Empty;
        /// <summary>
        /// Used only by LoadRootHierarchy; other bool settings pass their own literal default, so
        /// changing this value moves that one setting alone.
        /// </summary>
        private static readonly bool BoolDefault = true;
        /// <summary>
        /// Main color falls back to the style palette color until a value is stored.
        /// </summary>
        private static readonly string MainColorDefault = Colors.azulMain;
        /// <summary>
        /// A fixed date in year 100 used as a recognisable "no date" value; it is not used inside
        /// this class, so it is public for callers to compare against.
        /// </summary>
        public static readonly System.DateTime DateTimeDefault = new System.DateTime(100, 1, 1, 1, 1, 1);

        /// <summary>
        /// gets and sets as string the server
        /// </summary>
        public string Server
        {
            get { return Settings.GetValueOrDefault(ServerKey, StringDefault); }
            set { Settings.AddOrUpdateValue(ServerKey, value); }
        }

        /// <summary>
        /// gets and sets as string the port
        /// </summary>
        public string Port
        {
            // Port is stored as text and joined after a colon to build the base address; an empty
            // port gives "server:", which the Uri constructor may reject.
            get { return Settings.GetValueOrDefault(PortKey, StringDefault); }
            set { Settings.AddOrUpdateValue(PortKey, value); }
        }

        /// <summary>
        /// gets and sets as string the virtual Folder
        /// </summary>
        public string ApiPath
        {
            // ApiPath may be empty; the REST helpers then leave the virtual folder out of the
            // request path instead of adding a leading slash.
            get { return Settings.GetValueOrDefault(ApiPathKey, StringDefault); }
            set { Settings.AddOrUpdateValue(ApiPathKey, value); }
        }

        /// <summary>
        /// gets and sets as bool only wifi
        /// </summary>
        public bool OnlyWifi
        {
            get { return Settings.GetValueOrDefault(OnlyWifiKey, false); }
            set { Settings.AddOrUpdateValue(OnlyWifiKey, value); }
        }

        /// <summary>
        /// gets and sets as string token
        /// </summary>
        public string Token
        {
            get { return Settings.GetValueOrDefault(TokenKey, StringDefault); }
            set { Settings.AddOrUpdateValue(TokenKey, value); }
        }

        /// <summary>
        /// gets and sets as string mainColor
        /// </summary>
        public string MainColor
        {
            // The palette color is returned only while no main color is stored; saving an empty
            // string stores that empty value and no longer falls back.
            get { return Settings.GetValueOrDefault(MainColorKey, MainColorDefault); }
            set { Settings.AddOrUpdateValue(MainColorKey, value); }
        }

        /// <summary>
        /// gets and sets as string logo
        /// </summary>
        public string Logo
        {
            get { return Settings.GetValueOrDefault(LogoKey, StringDefault); }
            set { Settings.AddOrUpdateValue(LogoKey, value); }
        }

        /// <summary>
        /// gets and sets as int id_usuario
        /// </summary>
        public int Id_Usuario
        {
            // 0 means no user id has been stored yet.
            get { return Settings.GetValueOrDefault(Id_UsuarioKey, 0); }
            set { Settings.AddOrUpdateValue(Id_UsuarioKey, value); }
        }

        /// <summary>
        /// gets and sets as string usuario
        /// </summary>
        public string Usuario
        {
            get { return Settings.GetValueOrDefault(UsuarioKey, StringDefault); }
            set { Settings.AddOrUpdateValue(UsuarioKey, value); }
        }

        /// <summary>
        /// gets and sets the idiom
        /// </summary>
        public string Idiom
        {
            get { return Settings.GetValueOrDefault(IdiomKey, StringDefault); }
            set { Settings.AddOrUpdateValue(IdiomKey, value); }
        }

        /// <summary>
        /// gets and sets as string tokenWeb
        /// </summary>
        public string TokenWeb
        {
            get { return Settings.GetValueOrDefault(TokenWebKey, StringDefault); }
            set { Settings.AddOrUpdateValue(TokenWebKey, value); }
        }

        /// <summary>
        /// gets and sets as string SenderID
        /// </summary>
        public string SenderID
        {
            get { return Settings.GetValueOrDefault(SenderIDKey, StringDefault); }
            set { Settings.AddOrUpdateValue(SenderIDKey, value); }
        }

        /// <summary>
        /// Gets and sets Clients configuration value
        /// </summary>
        public string Clients
        {
            get { return Settings.GetValueOrDefault(ClientsKey, StringDefault); }
            set { Settings.AddOrUpdateValue(ClientsKey, value); }
        }

        /// <summary>
        /// gets false for NOT show root hierarchy or true for show it
        /// </summary>
        public bool LoadRootHierarchy
        {
            get { return Settings.GetValueOrDefault(LoadRootHierarchyKey, BoolDefault); }
            set { Settings.AddOrUpdateValue(LoadRootHierarchyKey, value); }
        }

        /// <summary>
        /// Gets and sets Style Id Normal value
        /// </summary>
        public string StyleIdNormal
        {
            // The font style ids default to the Gotham family names, and these names must match
            // the fonts the platform projects bundle.
            get { return Settings.GetValueOrDefault(StyleIdNormalKey, "Gotham"); }
            set { Settings.AddOrUpdateValue(StyleIdNormalKey, value); }
        }

        /// <summary>
        /// Gets and sets Style Id Light value
        /// </summary>
        public string StyleIdLight
        {
            get { return Settings.GetValueOrDefault(StyleIdLightKey, "GothamBook"); }
            set { Settings.AddOrUpdateValue(StyleIdLightKey, value); }
        }

        /// <summary>
        /// Gets and sets Style Id Bold value
        /// </summary>
        public string StyleIdBold
        {
            get { return Settings.GetValueOrDefault(StyleIdBoldKey, "GothamBold"); }
            set { Settings.AddOrUpdateValue(StyleIdBoldKey, value); }
        }

        /// <summary>
        /// gets and sets NumDaysLastNotifications value
        /// </summary>
        public int NumDaysLastNotifications
        {
            // By default notifications from the last 2 days are covered.
            get { return Settings.GetValueOrDefault(NumDaysLastNotificationsKey, 2); }
            set { Settings.AddOrUpdateValue(NumDaysLastNotificationsKey, value); }
        }

        /// <summary>
        /// Gets and sets UnregisteredFromNotifications value
        /// </summary>
        public bool UnregisteredFromNotifications
        {
            get { return Settings.GetValueOrDefault(UnregisteredFromNotificationsKey, false); }
            set { Settings.AddOrUpdateValue(UnregisteredFromNotificationsKey, value); }
        }

        /// <summary>
        /// gets false for NOT show Charge Dashboard Init Page or true for show it
        /// </summary>
        public bool ChargeDashboardInitPage
        {
            get { return Settings.GetValueOrDefault(ChargeDashboardInitPageKey, true); }
            set { Settings.AddOrUpdateValue(ChargeDashboardInitPageKey, value); }
        }

        /// <summary>
        /// gets false for NOT IsRoot on ChargeMenuInDocumentVM
        /// </summary>
        public bool IsRoot
        {
            // The property name differs from its key: IsRoot is stored under the
            // ChargeMenuInDocumentVM key, so renaming either side loses values already stored on
            // devices.
            get { return Settings.GetValueOrDefault(ChargeMenuInDocumentVMKey, true); }
            set { Settings.AddOrUpdateValue(ChargeMenuInDocumentVMKey, value); }
        }

        /// <summary>
        /// gets and sets time zone user
        /// </summary>
        public string TimeZoneUser
        {
            get { return Settings.GetValueOrDefault(TimeZoneUserKey, StringDefault); }
            set { Settings.AddOrUpdateValue(TimeZoneUserKey, value); }
        }

        /// <summary>
        /// gets ChargeFavorites
        /// </summary>
        public bool ChargeFavorites
        {
            get { return Settings.GetValueOrDefault(ChargeFavoritesKey, true); }
            set { Settings.AddOrUpdateValue(ChargeFavoritesKey, value); }
        }

        /// <summary>
        /// gets MostrarMenu
        /// </summary>
        public bool MostrarMenu
        {
            get { return Settings.GetValueOrDefault(MostrarMenuKey, true); }
            set { Settings.AddOrUpdateValue(MostrarMenuKey, value); }
        }

        /// <summary>
        /// gets InitPage
        /// </summary>
        public int initPageType
        {
            // Page type defaults to 1 when nothing is stored; the meaning of each number is set by
            // the callers.
            get { return Settings.GetValueOrDefault(initPageKey, 1); }
            set { Settings.AddOrUpdateValue(initPageKey, value); }
        }

        /// <summary>
        /// Gets the string PermalinkParameterID value
        /// </summary>
        public string PermalinkParameterID
        {
            get { return Settings.GetValueOrDefault(PermalinkParameterIDKey, StringDefault); }
            set { Settings.AddOrUpdateValue(PermalinkParameterIDKey, value); }
        }

        /// <summary>
        /// gets PermalinkParameterIsGraph
        /// </summary>
        public bool PermalinkParameterIsGraph
        {
            get { return Settings.GetValueOrDefault(PermalinkParameterIsGraphKey, false); }
            set { Settings.AddOrUpdateValue(PermalinkParameterIsGraphKey, value); }
        }

        /// <summary>
        /// gets thumbnailMode, on by default on every device but phones
        /// </summary>
        public bool ThumbnailModeOn
        {
            // The default is worked out on each read until a value is stored: true on tablets and
            // desktops, false on phones. Once written, the stored value wins whatever the device.
            get { return Settings.GetValueOrDefault(ThumbnailModeOnKey, Device.Idiom != TargetIdiom.Phone); }
            set { Settings.AddOrUpdateValue(ThumbnailModeOnKey, value); }
        }

        /// <summary>
        /// Gets and sets NumberOfPendingNotifs value
        /// </summary>
        public int NumberOfPendingNotifs
        {
            get { return Settings.GetValueOrDefault(NumberOfPendingNotifsKey, 0); }
            set { Settings.AddOrUpdateValue(NumberOfPendingNotifsKey, value); }
        }

        /// <summary>
        /// gets and sets rechargingSecondsRealTime value
        /// </summary>
        public int RechargingSecondsRealTime
        {
            // Real-time refresh interval in seconds, 2 by default.
            get { return Settings.GetValueOrDefault(RechargingSecondsRealTimeKey, 2); }
            set { Settings.AddOrUpdateValue(RechargingSecondsRealTimeKey, value); }
        }

        /// <summary>
        /// gets and sets the value
        /// </summary>
        public bool DescriptionInsteadOfTag
        {
            get { return Settings.GetValueOrDefault(DescriptionInsteadOfTagKey, false); }
            set { Settings.AddOrUpdateValue(DescriptionInsteadOfTagKey, value); }
        }

        /// <summary>
        /// gets and sets as int the size of documents. By default is 0
        /// </summary>
        public int SizeOfDocuments
        {
            // 0 is the default size index when nothing is stored.
            get { return Settings.GetValueOrDefault(SizeOfDocumentsKey, 0); }
            set { Settings.AddOrUpdateValue(SizeOfDocumentsKey, value); }
        }

        /// <summary>
        /// gets and sets AnomaliesEnabled is enabled
        /// </summary>
        public bool AnomaliesEnabled
        {
            get { return Settings.GetValueOrDefault(AnomaliesEnabledKey, false); }
            set { Settings.AddOrUpdateValue(AnomaliesEnabledKey, value); }
        }

        /// <summary>
        /// gets charge Alarms From Menu
        /// </summary>
        public bool ChargeAlarmsFromMenu
        {
            get { return Settings.GetValueOrDefault(ChargeAlarmsFromMenuKey, false); }
            set { Settings.AddOrUpdateValue(ChargeAlarmsFromMenuKey, value); }
        }

        /// <summary>
        /// gets and sets Trust Invalid Certificate
        /// </summary>
        public bool TrustInvalidCertificate
        {
            get { return Settings.GetValueOrDefault(TrustInvalidCertificateKey, false); }
            set { Settings.AddOrUpdateValue(TrustInvalidCertificateKey, value); }
        }

        /// <summary>
        /// gets and sets MilisecondsServerOffset
        /// </summary>
        public int MilisecondsServerOffset
        {
            // Offset between server and device clocks in milliseconds; an int holds about ±24.8
            // days, and 0 means no offset is applied.
            get { return Settings.GetValueOrDefault(MilisecondsServerOffsetKey, 0); }
            set { Settings.AddOrUpdateValue(MilisecondsServerOffsetKey, value); }
        }

        /// <summary>
        /// gets and sets ShouldShowNotificationRecognizeMessage
        /// </summary>
        public bool ShouldShowNotificationRecognizeMessage
        {
            get { return Settings.GetValueOrDefault(ShouldShowNotificationRecognizeMessageKey, true); }
            set { Settings.AddOrUpdateValue(ShouldShowNotificationRecognizeMessageKey, value); }
        }

        /// <summary>
        /// gets and sets maximun duration 
        /// </summary>
        public int DurationMaximum
        {
            // Default maximum duration is 2592000 seconds, which is 30 days (30 × 24 × 3600).
            get { return Settings.GetValueOrDefault(DurationMaximumKey, 2592000); }
            set { Settings.AddOrUpdateValue(DurationMaximumKey, value); }
        }

        /// <summary>
        /// gets and sets SeverityLevelCriticalNotifIndex
        /// </summary>
        public int SeverityLevelCriticalNotifIndex
        {
            // Index 0 is used until a severity index for the "only critical" alarm filter is
            // stored.
            get { return Settings.GetValueOrDefault(SeverityLevelCriticalNotifIndexKey, 0); }
            set { Settings.AddOrUpdateValue(SeverityLevelCriticalNotifIndexKey, value); }
        }

        #region OAuth & OpenID Constants

        /// <summary>
        /// gets and sets OAuthEnabled flag
        /// </summary>
        public bool OAuthEnabled
        {
            // OAuth stays off until it is turned on, so the plain token login is the default path.
            get { return Settings.GetValueOrDefault(OAuthEnabledKey, false); }
            set { Settings.AddOrUpdateValue(OAuthEnabledKey, value); }
        }

        /// <summary>
        /// gets and sets OAuthServer URL
        /// </summary>
        public string OAuthServer
        {
            get { return Settings.GetValueOrDefault(OAuthServerKey, StringDefault); }
            set { Settings.AddOrUpdateValue(OAuthServerKey, value); }
        }

        /// <summary>
        /// gets and sets IdToken value
        /// </summary>
        public string IdToken
        {
            get { return Settings.GetValueOrDefault(IdTokenKey, StringDefault); }
            set { Settings.AddOrUpdateValue(IdTokenKey, value); }
        }

        #endregion
    }
}
