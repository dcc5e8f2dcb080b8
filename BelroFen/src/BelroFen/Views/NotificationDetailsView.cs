/*
 * Shows a notification's details: a bold description block, a table of date, recipient, status and
 * send-type rows, and a recognize button row. Title labels get fixed resource text. Value labels
 * bind by property name to the page's binding context, as do the recognize row's image, text,
 * visibility and tap command. GetLabelTitle and GetLabelContent create labels with the same style
 * and colour that differ only in horizontal alignment, start versus end.
 */
using System;

using Xamarin.Forms;
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using SMFramework.Styles;

namespace BelroFen.Views
{
    public class NotificationDetailsView : SellaNorBaseContentPage
    {

        /// <summary>
        /// Supplies the StyleId strings for the bold, normal and light labels built on this page.
        /// </summary>
        IAppSettings iAppSettings = new AppSettings();
        public NotificationDetailsView()
        {
            this.Content = new StackLayout()
            {
                Children = {
                    GetLayout()
                }
            };
        }

        private View GetLayout()

        {
            var fecha = GetLabelTitle();
            // The description title is made separately because it is bold, and it sits above the
            // table rather than in a key/value row.
            var description = new Label() { StyleId = iAppSettings.StyleIdBold, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Colors.Grey4c }; 

            var destinatario = GetLabelTitle();
            var status = GetLabelTitle();
            var tip = GetLabelTitle();
            var s = GetLabelTitle();
            var fechaValue = GetLabelContent();
            var descriptionValue = GetLabelContent();

            // Start alignment overrides the end alignment from GetLabelContent, since the
            // description value sits under its title rather than beside it.
            descriptionValue.HorizontalOptions = LayoutOptions.StartAndExpand;
            var destinatarioValue = GetLabelContent();
            var statusValue = GetLabelContent();
            var tipValue = GetLabelContent();

            //We establish the values
            fecha.SetValue(Label.TextProperty, AppResources.NotificationFecha);
            description.SetValue(Label.TextProperty, AppResources.NotificationDescription);
            destinatario.SetValue(Label.TextProperty, AppResources.NotificationDestinatario);
            status.SetValue(Label.TextProperty, AppResources.Status);
            tip.SetValue(Label.TextProperty, AppResources.NotificationTipoEnvio);

            //We establish the binding
            fechaValue.SetBinding(Label.TextProperty, "Fecha");
            descriptionValue.SetBinding(Label.TextProperty, "Descripcion");
            destinatarioValue.SetBinding(Label.TextProperty, "Destinatario");
            statusValue.SetBinding(Label.TextProperty, "Status");
            tipValue.SetBinding(Label.TextProperty, "TipoEnvio");

            // The table holds four key/value rows; the description is kept outside it.
            var table = new TableView() { VerticalOptions = LayoutOptions.Fill }; 
            var tableRoot = new TableRoot();
            // The section header is the Details resource upper-cased.
            var tableSectionAbout = new TableSection(AppResources.Details.ToUpper());
            tableSectionAbout.Add(new KeyValueCell(fecha, fechaValue));
            tableSectionAbout.Add(new KeyValueCell(destinatario, destinatarioValue));
            tableSectionAbout.Add(new KeyValueCell(status, statusValue));
            tableSectionAbout.Add(new KeyValueCell(tip, tipValue));

            tableRoot.Add(tableSectionAbout);
            table.Root = tableRoot;

            // The image view from DeviceHelper is the one whose source property is looked up later
            // with GetImageSourceProperty for the binding.
            var recognizeButton = DeviceHelper.GetImageObject();
            recognizeButton.BackgroundColor = Colors.MainColor;
            recognizeButton.VerticalOptions = LayoutOptions.CenterAndExpand;
            var recognizeButtonFlow = new Label
            {
                StyleId = iAppSettings.StyleIdNormal,
                Text = AppResources.Recognize,
                BackgroundColor = Color.White,
                TextColor = Colors.MainColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // The bottom padding is one of two values picked per device by
            // DeviceHelper.ValueForDevice: 100 or 0.
            var recognizeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10,0,0,DeviceHelper.ValueForDevice<double>(100, 0)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { recognizeButton, recognizeButtonFlow}
            };


            // One recognizer is shared by the image and the label, so tapping either of them runs
            // RecognizeCommand.
            var recognizeTap = new TapGestureRecognizer();
            recognizeTap.SetBinding(TapGestureRecognizer.CommandProperty, "RecognizeCommand");
            recognizeButton.GestureRecognizers.Add(recognizeTap);
            recognizeButtonFlow.GestureRecognizers.Add(recognizeTap);
         
            recognizeButton.SetBinding(DeviceHelper.GetImageSourceProperty(), "ImageRecognizeButton");
            recognizeButtonFlow.SetBinding(Label.TextProperty, "TextRecognizeButton");
            // The whole row, image and text together, is shown or hidden through
            // IsVisibleRecognizeButton.
            recognizeStack.SetBinding(StackLayout.IsVisibleProperty, "IsVisibleRecognizeButton");

            // Its bottom padding is picked per device in the same way, here 0 or -100, and wraps
            // only the table.
            var commandBelow = new StackLayout()
            {
                Padding = new Thickness(10, 0, 10, DeviceHelper.ValueForDevice<double>(0, -100)),
                VerticalOptions = LayoutOptions.Fill,
                Children = { table }
            };
            // Stacks, top to bottom, the network status wrapper, a gradient, the description
            // block, the table and the recognize row, with zero spacing so they touch.
            return new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    networkStatusWrapper,
                    new Gradient_Stack(),
                    new StackLayout {
                        Padding =new Thickness(15,0,15,10),
                        Children = { description, descriptionValue}},
                   commandBelow,
                  recognizeStack
                }
            };
        }

        /// <summary>
        /// Start-aligned light label used for the row titles.
        /// </summary>
        private Label GetLabelTitle()
        {
            return new Label() { StyleId = iAppSettings.StyleIdLight, HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Colors.Grey4c };
        }

        /// <summary>
        /// Same style as the title labels but end-aligned, so each value sits opposite its title in
        /// a row.
        /// </summary>
        private Label GetLabelContent()
        {
            return new Label() { StyleId = iAppSettings.StyleIdLight, HorizontalOptions = LayoutOptions.EndAndExpand, TextColor = Colors.Grey4c };
        }
    }
}
