/*
 * Lets the user view and edit the app's external server connection and notification options, all
 * kept in an injected IAppSettings. The constructor loads every stored value; the server address
 * arrives as one combined URL, and assigning it to ServerAndPort splits it into Server, Port and
 * ApiPath. Save checks Server through the nested Validator, writes the fields back and reports the
 * outcome with timed messages. On Android it closes the app when the server changed. The static
 * CloseSession and ConfirmLogout pair asks the user to confirm, then wipes local data and returns
 * to the login page.
 */
using Acr.UserDialogs;
using FluentValidation;
using BelroFen.Services.Settings;
using SMFramework;
using SMFramework.Validators;
using SMFramework.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using XLabs.Ioc;
using BelroFen.Helpers;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Managers;

namespace BelroFen.ViewModels
{
	public class ExternalSettingsVM : BaseViewModel
    {
        #region Private members

        private readonly IAppSettings _appSettings;

        private readonly Validator _validator;

        /// <summary>
        /// Combined URL as shown to the user; Server, Port and ApiPath are derived from it whenever
        /// it is set.
        /// </summary>
        private string _serverAndPort;

        private string _server;

        private string _port;

        private string _apiPath;

        private bool _onlyWifi;

        private bool _descriptionInsteadOfTag;
        
        private bool _shouldShowNotificationRecognizeMessage;

        private int _numDaysLastNotifications;

        private int _secondsRechargeRealTime;

        /// <summary>
        /// Loaded in InitializeSettings and has no public property, so Save compares it against the
        /// stored value before writing it.
        /// </summary>
        private int _severityLevelCriticalNotifIndex;

        private NotificationManager _notificationManager;
        #endregion

        #region Commands

        public ICommand SaveCommand { get; private set; }

        public ICommand DeleteDataCommand { get; private set; }

        #endregion

        #region Properties
        /// <summary>
        /// The setter stores the trimmed text but passes the value as received to SetServerAndPort,
        /// which overwrites Server, Port and ApiPath.
        /// </summary>
        public string ServerAndPort
        {
            get
            {
                return this._serverAndPort;
            }
            set
            {
                this.SetProperty(ref this._serverAndPort, value != null ? value.Trim() : string.Empty);
                SetServerAndPort(value); 
            }
        }

        private void SetServerAndPort(string URL)
        {
            string URLLower = URL.ToLower();
            bool usesSsl = false;
            if (URLLower.StartsWith("https://"))
            {
                usesSsl = true;
            }
            else if(!URLLower.StartsWith("http://"))
            {
                URL = "http://" + URL;
            }
            try
            {
                // Looks for the first slash after the host part. IndexOf returns -1 when there is
                // none, so the URL then has no path.
                int slashPos = URL.IndexOf("/", URL.IndexOf("//") + 2);
                if(slashPos > 0)
                { 
                    // ApiPath is set before the port parse, so it keeps this value even if the
                    // catch block runs.
                    this.ApiPath = URL.Substring(slashPos + 1);
                    URL = URL.Substring(0, slashPos);
                }
                else
                {
                    this.ApiPath = "";
                }

                int colPos = URL.LastIndexOf(":");

                int port = Convert.ToInt32(URL.Substring(colPos + 1));

                this.Port = port.ToString();
                this.Server = URL.Substring(0, colPos);
            }
            catch (Exception)
            {
                this.Port = usesSsl ? "443" : "80";
                this.Server = URL;
            }
        }

        public string Server
        {
            get
            {
                return this._server;
            }
            set
            {
                this.SetProperty(ref this._server, value != null ? value.Trim() : string.Empty);
            }
        }

        public string Port
        {
            get
            {
                return this._port;
            }
            set
            {
                this.SetProperty(ref this._port, value != null ? value.Trim() : string.Empty);
            }
        }

        public string ApiPath
        {
            get
            {
                return this._apiPath;
            }
            set
            {
                this.SetProperty(ref this._apiPath, value != null ? value.Trim() : string.Empty);
            }
        }
        

        public bool OnlyWifi
        {
            get
            {
                return this._onlyWifi;
            }
            set
            {
                SetProperty(ref this._onlyWifi, value);
            }
        }

        public bool DescriptionInsteadOfTag
        {
            get
            {
                return this._descriptionInsteadOfTag;
            }
            set
            {
                SetProperty(ref this._descriptionInsteadOfTag, value);
            }
        }

        public int NumDaysLastNotifications
        {
            get
            {
                return this._numDaysLastNotifications;
            }
            set
            {
                SetProperty(ref this._numDaysLastNotifications, value);
            }
        }

        public int SecondsRechargeRealTime
        {
            get
            {
                return this._secondsRechargeRealTime;
            }
            set
            {
                SetProperty(ref this._secondsRechargeRealTime, value);
            }
        }

        public bool ShouldShowNotificationRecognizeMessage
        {
            get
            {
                return this._shouldShowNotificationRecognizeMessage;
            }
            set
            {
                SetProperty(ref this._shouldShowNotificationRecognizeMessage, value);
            }
        }
        #endregion
        #region Constructors
        
        public ExternalSettingsVM(IAppSettings appSettings)
        {
            this._appSettings = appSettings;
            this._validator = new Validator();

            // DeleteDataCommand is created later, inside InitializeSettings.
            this.SaveCommand = new Command(this.Save);

            this._notificationManager = new NotificationManager();

            this.InitializeSettings();
        }
        #endregion

        #region Methods
        private void InitializeSettings()
        {
            // Builds one URL from the stored pieces. Assigning it to ServerAndPort re-derives
            // Server, Port and ApiPath through SetServerAndPort.
            this.ServerAndPort = ApiHelper.GetUrlApi(this._appSettings.Server, this._appSettings.Port, this._appSettings.ApiPath);

            this.OnlyWifi = this._appSettings.OnlyWifi;
            this.ShouldShowNotificationRecognizeMessage = _appSettings.ShouldShowNotificationRecognizeMessage;
            this.DescriptionInsteadOfTag = this._appSettings.DescriptionInsteadOfTag;
            this.NumDaysLastNotifications = this._appSettings.NumDaysLastNotifications;
            this.SecondsRechargeRealTime = this._appSettings.RechargingSecondsRealTime;
            this._severityLevelCriticalNotifIndex = this._appSettings.SeverityLevelCriticalNotifIndex;

            this.DeleteDataCommand = new Command(DeleteData);
        }

        /// <summary>
        /// The stored server is captured before anything is written, so the Android restart check
        /// compares against the old value.
        /// </summary>
        private void Save()
        {
            var previousServer = this._appSettings.Server;


            // Adds a scheme before validation, so the URL rule sees a full address even if the
            // user typed only a host.
            if (!Server.ToLower().StartsWith("https://") && !Server.ToLower().StartsWith("http://"))
            {
                Server = "http://" + Server;
            }

            // Validation covers only Server. Nothing is written when it fails, and only the error
            // message is shown.
            if (this.IsValidData())
            {
                var ready = true;
                this._appSettings.Server = this._server;

                try
                {
                    // A port that is not numeric is not saved; the editable Port reverts to the
                    // stored value and saving goes on.
                    Convert.ToInt32(this._port);
                    this._appSettings.Port = this._port;
                }
                catch(Exception)
                {
                    this.Port = this._appSettings.Port;
                }
                this._appSettings.ApiPath = this._apiPath;

                this._appSettings.OnlyWifi = this._onlyWifi;

                this._appSettings.ShouldShowNotificationRecognizeMessage = this._shouldShowNotificationRecognizeMessage;

                this._appSettings.DescriptionInsteadOfTag = this._descriptionInsteadOfTag;

               

                // Each of these three writes is guarded on its own. A failure clears ready and
                // shows an error, but values already written in this call stay saved.
                try
                {
                    if (this._numDaysLastNotifications != this._appSettings.NumDaysLastNotifications)
                    {
                        this._appSettings.NumDaysLastNotifications = this._numDaysLastNotifications;
                    }
                }
                catch (Exception)
                {
                    ready = false;
                    MessageHelper.ShowErrorMessage(AppResources.ErrorNumberOfDays, 1000);
                }

                try
                {
                    if (this._secondsRechargeRealTime != this._appSettings.RechargingSecondsRealTime)
                    {
                        this._appSettings.RechargingSecondsRealTime = this._secondsRechargeRealTime;
                    }
                }
                catch (Exception)
                {
                    ready = false;
                    MessageHelper.ShowErrorMessage(AppResources.ErrorNumberOfDays, 1000);
                }

                try
                {
                    if(this._severityLevelCriticalNotifIndex != this._appSettings.SeverityLevelCriticalNotifIndex)
                    {
                        this._appSettings.SeverityLevelCriticalNotifIndex = this._severityLevelCriticalNotifIndex;
                    }
                }
                catch (Exception)
                {
                    ready = false;
                    MessageHelper.ShowErrorMessage(AppResources.ErrorNumberOfDays, 1000);
                }

                // The success message appears only if none of the guarded writes failed.
                if (ready)
                {
                    // On Android a changed server triggers closing the app. The two-second delay
                    // matches how long the success message is shown, and it runs on a background
                    // task so Save returns at once.
                    if (Device.RuntimePlatform == "Android" && !previousServer.Equals(_appSettings.Server))
                    {
                        MessageHelper.ShowSuccessMessage(AppResources.SaveAndClose, 2000);
                        Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            DependencyService.Get<IPlatformFeatures>().CloseApp();
                        });
                    }
                    else
                    {
                        MessageHelper.ShowSuccessMessage(AppResources.CorrectSave, 1000);
                    }
                }
            }
            else
            {
                MessageHelper.ShowErrorMessage(AppResources.InvalidData, 2000);
            }
            
        }

        private bool IsValidData()
        {
            return this._validator.Validate(this).IsValid;
        }

        /// <summary>
        /// Opens the data deletion page with no navigation parameter.
        /// </summary>
        private void DeleteData()
        {
            this.Navigator.PushAsync<DeleteDataVM>(null);
        }

        /// <summary>
        /// Static, so it can be called without an instance. The dialog is non-blocking, and
        /// ConfirmLogout is the callback that receives the user's answer. Exceptions raised while
        /// building or showing the dialog are logged through the platform service, not rethrown.
        /// </summary>
        public static void CloseSession()
        { 
            try
            {
                ConfirmConfig config = new ConfirmConfig
                {
                    Message = AppResources.DisconnectQuestion,
                    CancelText = AppResources.Cancel,
                    OkText = AppResources.Accept,
                    Title = AppResources.CloseSessionQuestion
                };

                config.SetAction(ConfirmLogout);

                UserDialogs.Instance.Confirm(config);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>()
                    .WriteLogException(ex, Platform.CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// obj is the dialog result: true on the accept button. Data is deleted first, then
        /// navigation goes to the login page. Cancel does nothing.
        /// </summary>
        private static void ConfirmLogout(bool obj)
        {
            try
            {
                if (obj)
                {
                    LogoutVM.DeleteAllData();
                    BaseApplicationWithLogin<LoginVM, RootVM>.GoToLoginPage();
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>()
                    .WriteLogException(ex, Platform.CustomLogPriority.Error);
            }
        }
        #endregion

        /// <summary>
        /// Holds the single rule applied by IsValidData: Server must pass SMFramework's URL check.
        /// Port, ApiPath and the numeric settings are not validated here.
        /// </summary>
        private class Validator : AbstractValidator<ExternalSettingsVM>
        {
            public Validator()
            {
                this.RuleFor(e => e.Server).URL();
            }
        }
    }
}
