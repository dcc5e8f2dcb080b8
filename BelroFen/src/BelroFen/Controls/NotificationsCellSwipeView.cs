/*
 * Builds the list cell used for a notification's swipe action. An image and a label are stacked
 * vertically inside a frame, bound by path to imageAction, StatusDescripcionAction and
 * SwipeViewBackgroundColor on the binding context. The constructor builds this layout through
 * LectureRecognizeNotificationOption and sets it as the cell's view. That method also stores the
 * frame in the public frameReadRecNotification field, so the frame can be reached from outside the
 * cell after construction.
 */
using BelroFen.Services.Settings;
using Xamarin.Forms;

namespace BelroFen.Controls
{
    /// <summary>
    /// Celda de la notificaciones con swipe
    /// </summary>
    public class NotificationsCellSwipeView : ViewCell
    {
        /// <summary>
        /// Assigned while the constructor builds the view, so it holds the frame around the action
        /// image and text once construction ends.
        /// </summary>
        public Frame frameReadRecNotification;

        public NotificationsCellSwipeView()
        {
            // A new AppSettings is created for each cell to supply the StyleIdLight used by the
            // action label.
            var appSettings = new AppSettings();
            var stackMain = LectureRecognizeNotificationOption(appSettings);
            View = stackMain;
        }

 
        /// <summary>
        /// Opciones de la notificación: imagen y texto
        /// </summary>
        protected StackLayout LectureRecognizeNotificationOption(IAppSettings appSettings)
        {
            // The fixed 40 by 40 size keeps every row's icon area the same, whatever image the
            // binding loads.
            var imgAction = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                WidthRequest = 40
            };
            imgAction.SetBinding(Image.SourceProperty, "imageAction");

            var lblAction = new Label
            {
                StyleId = appSettings.StyleIdLight,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
            };
            lblAction.SetBinding(Label.TextProperty, "StatusDescripcionAction");


            var stackAction = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                Children = {imgAction, lblAction},
            };
                

            // The fixed light gray is only a starting background; the BackgroundColor binding set
            // on this frame below takes over when it resolves a value.
            var frameSwiped = new Frame
            {
                Padding = 0,
                BackgroundColor = Color.Gray.Lighter().Lighter(),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = stackAction
            };

            frameReadRecNotification = frameSwiped;
            frameReadRecNotification.SetBinding(VisualElement.BackgroundColorProperty, "SwipeViewBackgroundColor");


            // The transparent outer stack pads the frame by 2 on the left, 2 on top, 0 on the
            // right and 3 below. Whatever lies behind the cell shows through as a small gap around
            // each notification.
            var stackForceBack = new StackLayout
            {
                Padding = new Thickness(2, 2, 0, 3),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                {
                    frameReadRecNotification
                }
            };
            
            
            return stackForceBack;
        }
    }
}
