/*
 * Notification record stored in SQLite that also serves as a bindable view model for notification
 * lists. Setting Fecha recomputes DateWithFormat by parsing the stored text through FechaDateTime.
 * Setting Status derives the status label, the action label, the action image, and the weight and
 * font of the description. Members marked Ignore hold display state only and are not stored as
 * table columns.
 */
using System;
using SMFramework.Entities;
using SQLite;
using SMFramework.ViewModels;
using Xamarin.Forms;

namespace BelroFen.Models
{
    /// <summary>
    /// Clase que representa a una notificacion.
    /// </summary>
    public class Notification : BaseViewModel, IEntity
    {
        /// <summary>
        /// Identificador is the SQLite primary key, so notifications sharing a Guid map to the same
        /// row.
        /// </summary>
        [PrimaryKey]
        public Guid Identificador { get; set; }

        /// <summary>
        /// Each notification builds its own settings instance. Only the Status setter reads it, to
        /// choose between the light and bold style ids.
        /// </summary>
        private BelroFen.Services.Settings.IAppSettings iAppSettings = new BelroFen.Services.Settings.AppSettings();

        private string _fecha;
        /// <summary>
        /// Raw date text. The setter raises no change notification for Fecha itself; bound views
        /// see the change only through DateWithFormat.
        /// </summary>
        public string Fecha
        {
            get { return _fecha; }
            set
            {
                // This must be stored before the next line, because FechaDateTime parses Fecha and
                // would otherwise read the previous text.
                _fecha = value;
                // Convert.ToDateTime uses the current culture. It returns DateTime.MinValue for a
                // null string and throws FormatException for unparsable text, so a bad date fails
                // at assignment.
                DateWithFormat = BelroFen.Helpers.DatesHelper.FormatDate(FechaDateTime);
            }
        }
        public string Descripcion { get; set; }
        public string Severidad { get; set; }
        private int _status;
        public int Status
        {
            get { return _status; }
            set
            {
                // Stores and notifies first, so the switch and comparisons below read the new code
                // from _status and Status.
                SetProperty<int>(ref _status, value, "Status");

                // Fallbacks for codes outside 0 to 3 give the label "Undefined" and an empty
                // action label, while imageAction keeps whatever image it held before.
                string statusText = "Undefined";
                string statusActionText = "";
                switch (_status)
                {
                    case 0:
                        statusText = BelroFen.Resources.AppResources.NotifStatusSent;
                        statusActionText = BelroFen.Resources.AppResources.NotifStatusReadAction;
                        // A string assigned to an ImageSource property converts implicitly in
                        // Xamarin.Forms to a file image source named by that string.
                        imageAction = "ic_readAction";
                        break;
                    case 1:
                        statusText = BelroFen.Resources.AppResources.NotifStatusDelivered;
                        statusActionText = BelroFen.Resources.AppResources.NotifStatusReadAction;
                        imageAction = "ic_readAction";
                        break;
                    case 2:
                        statusText = BelroFen.Resources.AppResources.NotifStatusRead;
                        statusActionText = BelroFen.Resources.AppResources.NotifStatusRecognizeAction;
                        imageAction = "ic_recognize_action";
                        break;
                    // Code 3 uses the same resource text for both the status label and the action
                    // label.
                    case 3:
                        statusText = BelroFen.Resources.AppResources.NotifStatusRecognize;
                        imageAction = "ic_recognized_action";
                        statusActionText = BelroFen.Resources.AppResources.NotifStatusRecognize;
                        break;
                    default:
                        break;
                }

                StatusDescripcion = statusText;
                StatusDescripcionAction = statusActionText;
                // Compares against the integer value of NotificationType.LEIDO. Codes below it
                // show the description in bold and the rest plain, so the numeric order of status
                // codes matters.
                DescripcionFontAttributes = (Status >= (int)NotificationType.LEIDO ? FontAttributes.None : FontAttributes.Bold);
                // The same threshold picks the light or bold style id from the settings, and that
                // id is passed with null to DeviceHelper.ValueForDevice to get the font family.
                FontFamily = BelroFen.Helpers.DeviceHelper.ValueForDevice((Status >= (int)NotificationType.LEIDO ? iAppSettings.StyleIdLight : iAppSettings.StyleIdBold), null);
            }
        }
        public int TipoEnvio { get; set; }
        public int CodigoError { get; set; }
        public string Destinatario { get; set; }

        /// <summary>
        /// Recomputed on every read by parsing Fecha. Assignments are discarded, so the date can
        /// only be changed through Fecha.
        /// </summary>
        public DateTime FechaDateTime
        {
            get
            {
                return Convert.ToDateTime(Fecha);
            }
            set
            { }
        }

        private string _dateWithFormat;
        /// <summary>
        /// Kept out of the table and rebuilt whenever Fecha is set, so a loaded row gets it when
        /// SQLite assigns Fecha.
        /// </summary>
        [Ignore]
        public string DateWithFormat
        {
            get { return _dateWithFormat; }
            set { SetProperty<string>(ref _dateWithFormat, value, "DateWithFormat", false); }
        }

        private FontAttributes _descripcionFontAttributes;
        public FontAttributes DescripcionFontAttributes
        {
            get { return _descripcionFontAttributes; }
            set { SetProperty<FontAttributes>(ref _descripcionFontAttributes, value, "DescripcionFontAttributes"); }
        }

        private string _fontFamily;
        public string FontFamily
        {
            get { return _fontFamily; }
            set { SetProperty<string>(ref _fontFamily, value, "FontFamily"); }
        }

        private string _statusDescription;
        public string StatusDescripcion
        {
            get { return _statusDescription; }
            set { SetProperty<string>(ref _statusDescription, value, "StatusDescripcion"); }
        }
        private string _statusDescriptionAction;
        public string StatusDescripcionAction
        {
            get { return _statusDescriptionAction; }
            set { SetProperty<string>(ref _statusDescriptionAction, value, "StatusDescripcionAction"); }
        }
        private ImageSource _image;
        /// <summary>
        /// Both image properties are Ignore and not stored; imageAction is filled by the Status
        /// setter.
        /// </summary>
        [Ignore]
        public ImageSource image
        {
            get { return _image; }
            set { SetProperty<ImageSource>(ref _image, value, "image"); }
        }
        private ImageSource _imageAction;
        [Ignore]
        public ImageSource imageAction
        {
            get { return _imageAction; }
            set { SetProperty<ImageSource>(ref _imageAction, value, "imageAction"); }
        }


        private Color  _swipeViewBackgroundColor;
        /// <summary>
        /// Swipe row state is used only for display and is never persisted.
        /// </summary>
        [Ignore]
        public Color SwipeViewBackgroundColor
        {
            get { return _swipeViewBackgroundColor; }
            set { SetProperty<Color>(ref _swipeViewBackgroundColor, value, "SwipeViewBackgroundColor"); }
        }

        private bool _swipeDetailsVisibility;
        [Ignore]
        public bool SwipeDetailsVisibility
        {
            get { return _swipeDetailsVisibility; }
            set { SetProperty<bool>(ref _swipeDetailsVisibility, value, "SwipeDetailsVisibility"); }
        }
    }
}
