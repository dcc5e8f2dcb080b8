/*
 * Backs a notification details page that fills its bound display properties from a Notification
 * passed in through ReceiveParam. It checks connectivity and, when online, asks the authorization
 * API whether the user may acknowledge the notification. The status text and the acknowledge
 * button's text and image come from NotificationManager: from VerifyReadNotification when
 * acknowledgement is allowed, otherwise from SetStatus. RecognizeCommand later sends the
 * acknowledgement through the same manager instance and disables the button once the
 * notification's Status equals RECONOCIDO.
 */
using System;
using System.Threading.Tasks;

using BelroFen.Resources;
using BelroFen.Models;

using Xamarin.Forms;
using Humanizer;
using FluentValidation;
using FluentValidation.Results;
using Plugin.Connectivity;
using Splat;
using Newtonsoft.Json;
using BelroFen.Managers;
using BelroFen.Helpers;
using BelroFen.Platform;
using BelroFen.Services.Settings;
using BelroFen.Services.Rest;
using Refit;

namespace BelroFen.ViewModels
{
    public class NotificationDetailsVM : SellaNorBaseViewModel
    {
        #region Private Members

        /// <summary>
        /// Stored by ReceiveParam and read by RecognizeNotification, so the command acts on
        /// whatever notification ReceiveParam last received.
        /// </summary>
        private Notification _notification;
        private INotificationApi _iNotificationApi;
        /// <summary>
        /// Used only to ask GetAllowRecognize, which decides whether the acknowledge button is
        /// shown.
        /// </summary>
        private IAuthorizationApi _iAuthorizationApi;
        private IAppSettings _iAppSettings;
        private string _fecha;
        private string _descripcion;
        private string _severidad;
        private string _destinatario;
        private string _status;
        private string _tipoEnvio;
        private int _codigoError;
        /// <summary>
        /// Visibility is set true only when the app is online and acknowledgement is allowed.
        /// Enabled (the next field) follows connectivity and is cleared once the notification is
        /// acknowledged.
        /// </summary>
        private bool _isVisibleRecognizeButton;
        private bool _isEnabledRecognizeButton;
        private string _imageRecognizeButton;
        private string _textRecognizeButton;
        /// <summary>
        /// One manager instance per view model, shared by the load path and the acknowledge
        /// command.
        /// </summary>
        private NotificationManager notificationManager = new NotificationManager();

        #endregion

        #region Commands            
        public System.Windows.Input.ICommand RecognizeCommand { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// Not raised in this class. Its current delegate, possibly null when nothing has
        /// subscribed, is passed by value to each manager call, so handlers added after a call are
        /// not seen by that call.
        /// </summary>
        public event EventHandler RefreshNotif;
        #endregion

        #region Properties
        public string Fecha
        {
            get
            {
                return _fecha;
            }
            set
            {
                SetProperty(ref _fecha, value);
            }
        }

        public string Descripcion
        {
            get
            {
                return _descripcion;
            }
            set
            {
                SetProperty(ref _descripcion, value);
            }
        }


        public string Severidad
        {
            get
            {
                return _severidad;
            }
            set
            {
                SetProperty(ref _severidad, value);
            }
        }

        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                SetProperty(ref _status, value);
            }
        }

        public string TipoEnvio
        {
            get
            {
                return _tipoEnvio;
            }
            set
            {
                SetProperty(ref _tipoEnvio, value);
            }
        }

        public int CodigoError
        {
            get
            {
                return _codigoError;
            }
            set
            {
                SetProperty(ref _codigoError, value);
            }
        }

        public string Destinatario
        {
            get
            {
                return _destinatario;
            }
            set
            {
                SetProperty(ref _destinatario, value);
            }
        }


        public bool IsVisibleRecognizeButton
        {
            get
            {
                return _isVisibleRecognizeButton;
            }
            set
            {
                SetProperty(ref _isVisibleRecognizeButton, value);
            }
        }

        public bool IsEnabledRecognizeButton
        {
            get
            {
                return _isEnabledRecognizeButton;
            }
            set
            {
                SetProperty(ref _isEnabledRecognizeButton, value);
            }
        }

        public string ImageRecognizeButton
        {
            get
            {
                return _imageRecognizeButton;
            }
            set
            {
                SetProperty(ref _imageRecognizeButton, value);
            }
        }

        public string TextRecognizeButton
        {
            get
            {
                return _textRecognizeButton;
            }
            set
            {
                SetProperty(ref _textRecognizeButton, value);
            }
        }
        #endregion        

        #region Constructors
        public NotificationDetailsVM(IAppSettings appSettings)
        {
            Title = AppResources.Details;
            _iAppSettings = appSettings;
            // Refit generates the client implementation. Both API clients are built against the
            // same base URL, made from the server, port and API path settings.
            _iNotificationApi = RestService.For<INotificationApi>(ApiHelper.GetUrlApi(appSettings.Server, appSettings.Port, appSettings.ApiPath));
            _iAuthorizationApi = RestService.For<IAuthorizationApi>(ApiHelper.GetUrlApi(appSettings.Server, appSettings.Port, appSettings.ApiPath));
            // The lambda starts the async void method and returns at once, so Execute does not
            // wait for the acknowledgement to finish.
            RecognizeCommand = new Command(() => RecognizeNotification());
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Returns base.ReceiveParam at once without awaiting the Task.Run work, so callers see the
        /// page as ready before the fields are filled. The background work sets bound properties
        /// off the UI thread; any exception inside it is logged and shown as an error message.
        /// </summary>
        public override Task ReceiveParam(object obj)
        {
            Task.Run(async () =>
            {
                // An argument that is not a Notification throws InvalidCastException here, which
                // sends the task to the OnlyOnFaulted continuation.
                _notification = (Notification)obj;
                bool offline = await ConnectionManager.OffLineModeAsync();
                NetworkStatusOffline = offline;
                bool isVisible = !offline;
                // Enabled state starts from connectivity alone. The acknowledged check further
                // down can still turn it off.
                IsEnabledRecognizeButton = isVisible;

                // Because of short-circuit evaluation, the authorization API is not called while
                // offline. When it is called, the thread blocks on Result until the answer
                // arrives.
                if (isVisible && _iAuthorizationApi.GetAllowRecognize(ApiHelper.GetTokenBearer()).Result)
                {
                    IsVisibleRecognizeButton = true;
                    NotificationStatus notStatus = await notificationManager.VerifyReadNotification(_notification, RefreshNotif);
                    if (notStatus != null)
                    {
                        Status = notStatus.Status;
                        TextRecognizeButton = notStatus.TextRecognizeButton;
                        ImageRecognizeButton = notStatus.ImageRecognizeButton;
                    }

                    // Checked after VerifyReadNotification has run, so the notification's Status
                    // at that point decides whether the button stays enabled.
                    if (this._notification.Status == (int)NotificationType.RECONOCIDO)
                    {
                        IsEnabledRecognizeButton = false;
                    }
                }
                else
                {
                    // Reached when offline or when acknowledgement is not allowed.
                    // IsVisibleRecognizeButton is not set on this path.
                    NotificationStatus notStatus = NotificationManager.SetStatus(_notification);

                    if (notStatus != null)
                    {
                        Status = notStatus.Status;
                        TextRecognizeButton = notStatus.TextRecognizeButton;
                        ImageRecognizeButton = notStatus.ImageRecognizeButton;
                    }
                }

                // The custom format gives day, month and four-digit year with a 24-hour clock. In
                // .NET format strings, '/' and ':' are replaced by the current culture's date and
                // time separators. Parsing also uses the current culture. A null field here, or on
                // the lines below, throws and goes to the fault continuation.
                Fecha = Convert.ToDateTime(_notification.Fecha.Trim()).ToString("dd/MM/yyyy HH:mm:ss");
                Descripcion = _notification.Descripcion.Trim();
                Severidad = _notification.Severidad.Trim();
                Destinatario = _notification.Destinatario.Trim();
                // Stays Undefined for any code outside 1 to 8; for example, 0 or 9 falls through
                // the switch unchanged.
                string tipoEnvio = AppResources.Undefined;

                // Map tipos de envio
                switch (_notification.TipoEnvio)
                {
                    case 1:
                        {
                            tipoEnvio = AppResources.NotifTypeMail;
                            break;
                        }
                    case 2:
                        {
                            tipoEnvio = AppResources.NotifTypeTelephone;
                            break;
                        }
                    case 3:
                        {
                            tipoEnvio = AppResources.NotifTypePushWeb;
                            break;
                        }
                    case 4:
                        {
                            tipoEnvio = AppResources.NotifTypeSMS;
                            break;
                        }
                    case 5:
                        {
                            tipoEnvio = AppResources.NotifTypePushMobile;
                            break;
                        }
                    case 6:
                        {
                            tipoEnvio = AppResources.NotifTypeWhatsapp;
                            break;
                        }
                    case 7:
                        {
                            tipoEnvio = AppResources.NotifTypeUDP;
                            break;
                        }
                    case 8:
                        {
                            tipoEnvio = AppResources.NotifTypeSystem;
                            break;
                        }
                }

                TipoEnvio = tipoEnvio;
                // Copied as-is, with no mapping.
                CodigoError = _notification.CodigoError;
            }).ContinueWith(t =>
            {
                // t.Exception is an AggregateException that wraps whatever the background work
                // threw.
                DependencyService.Get<IPlatformFeatures>().WriteLogException(t.Exception);
                MessageHelper.ShowErrorMessage(AppResources.GenericError, 1000);
            }, TaskContinuationOptions.OnlyOnFaulted);

            // Awaiting the returned task says nothing about whether the background load has
            // finished or succeeded.
            return base.ReceiveParam(obj);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The IsEnabledRecognizeButton guard skips the manager call while offline and after the
        /// notification has reached RECONOCIDO.
        /// </summary>
        private async void RecognizeNotification()
        {
            if (IsEnabledRecognizeButton)
            {
                NotificationStatus notStatus = await notificationManager.RecognizeNotification(this._notification, RefreshNotif);
                if (notStatus != null)
                {
                    Status = notStatus.Status;
                    TextRecognizeButton = notStatus.TextRecognizeButton;
                    ImageRecognizeButton = notStatus.ImageRecognizeButton;
                }

                // Disabling here closes the guard above, so later presses of the button do
                // nothing.
                if (this._notification.Status == (int)NotificationType.RECONOCIDO)
                {
                    IsEnabledRecognizeButton = false;
                }
            }
        }
        #endregion
    }
}
