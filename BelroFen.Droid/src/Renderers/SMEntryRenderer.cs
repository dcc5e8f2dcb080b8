/*
 * Styles every SMEntry on Android: text size, hint colour, vertical centring, bold font asset,
 * optional border and suggestions, and the keyboard return key. The return key is set when the
 * element attaches and again whenever ReturnKeyTypeProperty changes. Editor actions are forwarded
 * to the element's RaiseReturnKeyPressed.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabs.Forms.Controls;

using SMFramework.Controls;

using BelroFen.Services.Settings;
using Android.Widget;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SMFramework.Controls.SMEntry), typeof(BelroFen.Droid.Renderers.SMEntryRenderer))]

namespace BelroFen.Droid.Renderers
{
    /// <summary>
    /// Custom entry renderer.
    /// </summary>
    public class SMEntryRenderer : EntryRenderer
    {
        private Context _context;

        public SMEntryRenderer (Context context) : base(context)
        {
            _context = context;
        }

        /// <summary>
        /// Called when [element changed].
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Element is used as an SMEntry, the type this renderer is exported for.
            SMEntry formsElement = Element as SMEntry;

            // A positive TextSize is used as it is; 0 or less falls back to the Medium named size,
            // so TextSize 0 gives the Medium Label size.
            var p = (float)formsElement.TextSize;
            Control.TextSize = p > 0 ? p : (float)Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            Control.SetHintTextColor(SMFramework.Styles.Colors.MainColor.ToAndroid());

            Control.Gravity = GravityFlags.CenterVertical;

            IAppSettings appSettings = new AppSettings();

            // Every entry uses the bold font asset named by the settings.
            Typeface font = Typeface.CreateFromAsset(this._context.Assets, appSettings.StyleIdBold + ".ttf");
            Control.Typeface = font;

            if (!formsElement.HasBorder)
            {
                // Clearing the background removes the default EditText underline.
                this.Control.Background = null;
            }

            // Only non-password entries with suggestions turned off get the no-suggestions flag;
            // password entries are left unchanged.
            if (!formsElement.IsPassword & !formsElement.TextSuggestionsActivate)
            {
                // Adds the no-suggestions flag and keeps the keyboard class set before.
                this.Control.InputType = this.Control.InputType | InputTypes.TextFlagNoSuggestions;
            }

            // Every editor action, whatever its key, raises ReturnKeyPressed on the element.
            this.Control.EditorAction += (sender, e1) => { formsElement.RaiseReturnKeyPressed(); };

            SetReturnKey(formsElement);
        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            SMEntry view = (SMEntry)Element;

            // Only a change to ReturnKeyTypeProperty reapplies the IME action.
            if (e.PropertyName == SMEntry.ReturnKeyTypeProperty.PropertyName)
            {
                SetReturnKey(view);
            }

        }

        /// <summary>
        /// Sets the return key.
        /// </summary>
        /// <param name="view">View.</param>
        private void SetReturnKey(SMEntry view)
        {
            // Done is used when ReturnKey is null or holds a value not listed below.
            ImeAction action = ImeAction.Done;

            if (view.ReturnKey != null)
            {
                switch (view.ReturnKey.Value)
                {
                    case SMFramework.Enumerations.ReturnKeyType.Done:
                        action = ImeAction.Done;
                        break;
                    case SMFramework.Enumerations.ReturnKeyType.Go:
                        action = ImeAction.Go;
                        break;
                    case SMFramework.Enumerations.ReturnKeyType.Next:
                        action = ImeAction.Next;
                        break;
                    case SMFramework.Enumerations.ReturnKeyType.Search:
                        action = ImeAction.Search;
                        break;
                    case SMFramework.Enumerations.ReturnKeyType.Send:
                        action = ImeAction.Send;
                        break;

                    default:
                        action = ImeAction.Done;
                        break;
                }
            }

            // ImeOptions sets which action the keyboard's action key shows and sends.
            Control.ImeOptions = action;
        }

    }
}
