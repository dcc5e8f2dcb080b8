/*
 * Runs a full-screen QR scanner under an instruction overlay and turns a scanned link into
 * navigation. The first result is claimed under a lock through scanOnlyOnce, and analysis pauses.
 * On the main thread, the text must then be an absolute URI whose host equals the host of the
 * configured server. Its query gives a page value and a Base64-encoded id, which are rebuilt into
 * a permalink string; PermalinkHelper's page type then picks the view model to push. Any rejection
 * shows an alert and rearms the scanner, while OnAppearing and OnDisappearing start and stop the
 * camera.
 */
using SMFramework.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelroFen.ViewModels;
using Acr.UserDialogs;
using BelroFen.Resources;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using System.Collections.Generic;
using ZXing;
using SMFramework;
using System.Text;

using Autofac;
using BelroFen.Helpers;

namespace BelroFen.Views
{
    public class ScanView : BaseContentPage
	{

        /// <summary>
        /// Both fields are static, so every ScanView instance shares one lock and one scanner
        /// field, and each constructor replaces the scanner that field points to.
        /// </summary>
        protected static Object locker = new Object();
        private static ZXingScannerView zxing;
        private ZXingDefaultOverlay overlay;
        /// <summary>
        /// Set by the first accepted result so that later results are ignored until a failure path
        /// or OnAppearing clears it.
        /// </summary>
        private bool scanOnlyOnce;


        public ScanView()
        {
            var options = new MobileBarcodeScanningOptions();
            options.PossibleFormats = new List<ZXing.BarcodeFormat>() { 
                            ZXing.BarcodeFormat.QR_CODE
            };

            zxing = new ZXingScannerView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsTorchOn = false,
                Options = options


            };
            zxing.OnScanResult += (result) =>
            {
                lock (locker)
                {

                    if (!scanOnlyOnce)
                    {
                        scanOnlyOnce = true;

                        // Stops further decoding while the alert or navigation below is pending.
                        zxing.IsAnalyzing = false;

                        Device.BeginInvokeOnMainThread(async () => {

                            try
                            {
                                if (!Uri.IsWellFormedUriString(result.Text, UriKind.Absolute))
                                {
                                    await base.DisplayAlert(AppResources.QRIncorrectCode, AppResources.QRIncorrectURL, "OK");
                                    // Rejected codes clear the guard and resume analysis so the
                                    // user can scan again.
                                    scanOnlyOnce = false;
                                    zxing.IsAnalyzing = true;

                                }
                                else
                                {
                                    var url = new Uri(result.Text);
                                    // The query starts with '?', so Remove drops it before
                                    // splitting: "?page=3&id=abc" gives "page=3" and "id=abc". An
                                    // empty query makes Remove throw, and the catch turns that
                                    // into the incorrect-URL alert.
                                    string[] queryParams = url.Query.Remove(0, 1).Split('&');                                    

                                    var settings = new Services.Settings.AppSettings();
                                    Uri mainUri = new Uri(settings.Server);
                                    var server = mainUri.Host;
                                    // Only the host is compared, so scheme and port of the scanned
                                    // link do not matter.
                                    if (url.Host != server)
                                    {
                                        await base.DisplayAlert(AppResources.QRIncorrectCode, AppResources.QRIncorrectURLWithServer, "OK");
                                        scanOnlyOnce = false;
                                        zxing.IsAnalyzing = true;
                                    }
                                    else
                                    {

                                        // Only position matters: the first parameter's value is
                                        // taken as the page, and the second's value, after Base64
                                        // decoding, as the id up to the first '|'. Fewer than two
                                        // parameters or a missing '=' throws an index exception,
                                        // which the catch handles.
                                        string pagestr = queryParams[0].Split('=')[1];
                                        string[] idArr = queryParams[1].Split('=');
                                        string type = idArr[0];
                                        string idstr = Base64ToString(idArr[1]).Split('|')[0];

                                        // The page and id are put back into permalink form so
                                        // PermalinkHelper can classify them using the settings.
                                        var result_ = PermalinkHelper.SelectPermalinkPage("sellanor://elements?id=" + idstr + "&page=" + pagestr, settings);

                                        switch (result_)
                                        {

                                            // The document case clears IsRoot and
                                            // ChargeDashboardInitPage in settings before pushing;
                                            // the dashboard case clears only
                                            // ChargeDashboardInitPage.
                                            case PermalinkHelper.PageType.DOCUMENT:
                                                settings.IsRoot = false;
                                                settings.ChargeDashboardInitPage = false;
                                                await SMFramework.Bootstrapping.Bootstrapper.Container.Resolve<SMFramework.Navigation.INavigator>().PushAsync<DocumentVM>();
                                                break;

                                            case PermalinkHelper.PageType.REPORT:
                                                await SMFramework.Bootstrapping.Bootstrapper.Container.Resolve<SMFramework.Navigation.INavigator>().PushAsync<ReportsVM>();
                                                break;

                                            case PermalinkHelper.PageType.DASHBOARD:
                                                settings.ChargeDashboardInitPage = false;
                                                await SMFramework.Bootstrapping.Bootstrapper.Container.Resolve<SMFramework.Navigation.INavigator>().PushAsync<DashboardVM>();
                                                break;

                                            case PermalinkHelper.PageType.ERROR:
                                                await SMFramework.Bootstrapping.Bootstrapper.Container.Resolve<SMFramework.Navigation.INavigator>().PushAsync<ErrorVM>();
                                                break;

                                            case PermalinkHelper.PageType.ALARMS:
                                                await SMFramework.Bootstrapping.Bootstrapper.Container.Resolve<SMFramework.Navigation.INavigator>().PushAsync<AlarmsVM>();
                                                break;

                                            case PermalinkHelper.PageType.SIGNALS:
                                                await SMFramework.Bootstrapping.Bootstrapper.Container.Resolve<SMFramework.Navigation.INavigator>().PushAsync<SignalsVM>();
                                                break;
                                        }


                                    }
                                }
                                
                            }
                            catch (Exception ex)
                            {
                                await base.DisplayAlert(AppResources.QRIncorrectCode, AppResources.QRIncorrectURL, "OK");
                                scanOnlyOnce = false;
                                zxing.IsAnalyzing = true;
                            } 
                        });
                    }
                }
            };



            overlay = new ZXingDefaultOverlay
            {
                TopText = AppResources.QRMaintainPhone,
                BottomText = AppResources.QRScan,
                ShowFlashButton = false
            };
            // Makes the overlay its own binding source instead of inheriting the page's
            // BindingContext.
            overlay.BindingContext = overlay;

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Added in this order, the overlay is drawn on top of the camera view in the same grid
            // cell.
            grid.Children.Add(zxing);
            grid.Children.Add(overlay);



            Content = grid;

        }

        
        public static string GetServer(string scheme, string host)
        {
            var server = scheme + "://" + host;
            return server;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Rearms the one-shot guard and restarts the camera and decoding each time the page is
            // shown.
            scanOnlyOnce = false;
            zxing.IsScanning = true;
            zxing.IsAnalyzing = true;
        }


        protected override void OnDisappearing()
        {
            zxing.IsAnalyzing = false;
            zxing.IsScanning = false;
            base.OnDisappearing();
        }


        /// <summary>
        /// Back always returns to the main page; returning true stops the default pop.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            SMFramework.BaseApplicationWithLogin<LoginVM, RootVM>.GoToMainPage();
           


            return true;
        }

        /// <summary>
        /// Decodes the URL-safe Base64 form used in scanned links: '-' and '_' become '+' and '/',
        /// and both '~' and '.' become '=' padding, then the bytes are read as UTF-8. Input that is
        /// still not valid Base64 makes FromBase64String throw a FormatException.
        /// </summary>
        public static string Base64ToString(string input)
        {
            input = input.Replace('-', '+').Replace('_', '/').Replace('~', '=');
            input = input.Replace('.', '=');
            var encodedDataAsBytes = System.Convert.FromBase64String(input);
            return System.Text.Encoding.UTF8.GetString(encodedDataAsBytes, 0, encodedDataAsBytes.Length) ;
        }



    }
}
