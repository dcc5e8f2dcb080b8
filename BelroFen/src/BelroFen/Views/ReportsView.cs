/*
 * Displays a downloaded PDF report in a Syncfusion viewer, with a header row for page navigation:
 * an editable current-page entry, a total-page label and up/down buttons. On appearing, LoadPdf
 * runs on a background thread and waits until the bound ReportsVM has an id. It then downloads the
 * file unless offline and, on the main thread, loads the stream and sets IsVisibleErrorPdf and
 * IsVisibleHeader, which switch between the viewer and the no-data indicator. DocumentLoaded and
 * PageChanged keep the header in sync. OnDisappearing unloads the document, disposes the stream
 * and resets those flags.
 */
using BelroFen.Converters;
using BelroFen.Managers;
using BelroFen.Platform;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using BelroFen.Controls;
using Syncfusion.SfPdfViewer.XForms;
using System.IO;
using BelroFen.Resources;
using System;
using System.Threading.Tasks;

namespace BelroFen.Views
{
    /// <summary>
    /// Report page to show wcreen with a pdf
    /// </summary>
    public class ReportsView : SellaNorBaseContentPage
    {
        /// <summary>
        /// Used only after a successful download, to run ChildsOnLocalDB for the report's id.
        /// </summary>
        private HierarchyManager _hierarchyManager = new HierarchyManager();

        public SfPdfViewer pdfViewer;
        private SMFramework.Controls.SMEntry actualPage;

        private Label totalPages;

        /// <summary>
        /// Stream returned by the download service; assigned in LoadPdf and disposed in
        /// OnDisappearing.
        /// </summary>
        Stream pdf;

        public ReportsView()
        {
          
            if (Device.RuntimePlatform == Device.iOS)
            {

                ToolbarItem infoToolbarItem = Helpers.SiriHelper.ToolBarItemAddToSiri();
                this.ToolbarItems.Add(infoToolbarItem);


            }

            Device.BeginInvokeOnMainThread(() => DashboardView.EnableDisableMenu(this));
            Content = GetLayout();
        }

        #region Layout

        View GetLayout()
        {

            IAppSettings settings = new Services.Settings.AppSettings();

            // Shown instead of the viewer when IsVisibleErrorPdf is true; see the bindings near
            // the end of GetLayout.
            StackLayout noDataIndicator = HelperControls.GetNoDataStackLayout(settings, "explorar", AppResources.NoDataFound, 0);

            pdfViewer = new SfPdfViewer {
                AutomationId = "pdf_viewer",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // DocumentLoaded fills the header once a document is in the viewer, and PageChanged
            // keeps the entry showing the current page.
            pdfViewer.DocumentLoaded += PdfViewer_DocumentLoaded;

            actualPage = new SMFramework.Controls.SMEntry()
            {
                HasBorder = false,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Numeric
            };

            actualPage.TextChanged += ActualPage_TextChanged;


            pdfViewer.PageChanged += PdfViewer_PageChanged;


            var dash = new Label
            {
                StyleId = settings.StyleIdBold,
                FontSize = Convert.ToInt32(Device.GetNamedSize(NamedSize.Small, typeof(Label))),
                Text = "/",
                VerticalOptions = LayoutOptions.Center
            };

            totalPages = new Label
            {
                StyleId = settings.StyleIdBold,
                FontSize = Convert.ToInt32(Device.GetNamedSize(NamedSize.Small, typeof(Label))),
                VerticalOptions = LayoutOptions.Center
            };
            // Copies whatever HeightRequest totalPages has at this point; none was set on it
            // above.
            this.actualPage.HeightRequest = this.totalPages.HeightRequest;


            Button UpButton = new Button
            {
                Image = "ic_arrow_upward",
                VerticalOptions = LayoutOptions.Center
            };
            UpButton.Clicked += UpButton_Clicked;



            Button DownButton = new Button
            {
                Image = "ic_arrow_downward",
                VerticalOptions = LayoutOptions.Center
            };
            DownButton.Clicked += DownButton_Clicked;

            StackLayout topPanel = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(10, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    actualPage, dash, totalPages, UpButton, DownButton
                }
            };


            ActivityIndicator ai = new ActivityIndicator() { Color = SMFramework.Styles.Colors.MainColor };
            // Both bindings resolve against the page's BindingContext, so the spinner is shown
            // only while it is running.
            ai.SetBinding(ActivityIndicator.IsRunningProperty, "IsRunningActivity");
            ai.SetBinding(ActivityIndicator.IsVisibleProperty, "IsRunningActivity");

            StackLayout container = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    topPanel, ai
                }
            };

            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition {
                        // Row 0 sizes to the header. Row 1 is the only star row, so the viewer
                        // fills all the remaining height whatever its 0.9 weight.
                        Height = new GridLength(0, GridUnitType.Auto)
                    },
                    new RowDefinition {
                        Height = new GridLength(0.9, GridUnitType.Star)
                    }
                }
            };
            grid.Children.Add(container, 0, 0);
            grid.Children.Add(this.pdfViewer, 0, 1);

            #region Cases

            // networkStatusWrapper comes from SellaNorBaseContentPage and sits above both the
            // error indicator and the grid.
            StackLayout result = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = {
                    networkStatusWrapper, noDataIndicator, grid
                }
            };
            // IsVisibleErrorPdf drives both cases. True shows noDataIndicator and, through
            // BoolToOppositeBoolConverter, hides the header container and the viewer grid; false
            // does the reverse. IsVisibleHeader also hides the navigation row inside the
            // container.
            noDataIndicator.SetBinding(IsVisibleProperty, "IsVisibleErrorPdf");
            container.SetBinding(IsVisibleProperty, "IsVisibleErrorPdf", converter: new BoolToOppositeBoolConverter());
            topPanel.SetBinding(IsVisibleProperty, "IsVisibleHeader");
            grid.SetBinding(IsVisibleProperty, "IsVisibleErrorPdf", converter: new BoolToOppositeBoolConverter());



            #endregion


            return result;
        }


        #endregion

        protected override void OnAppearing()
        {
            // LoadPdf is started on a thread-pool thread, so its polling and download do not hold
            // up the page's appearance.
            Task.Run(() => { LoadPdf(); });
                base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Frees the viewer and the stream each time the page goes away, so the next
                // OnAppearing loads again from scratch. If either call throws, the catch only logs
                // the exception and the flag reset below is skipped.
                pdfViewer.Unload();
                pdf.Dispose();
                ReportsVM vm = (ReportsVM)BindingContext;
                // Resetting both flags hides the indicator and the header until the next load
                // decides them again.
                vm.IsVisibleErrorPdf = false;
                vm.IsVisibleHeader = false;


            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
            base.OnDisappearing();
        }


        private void PdfViewer_DocumentLoaded(object sender, EventArgs args)
        {
            try
            {

                //Total Pages Name Entry
                int maxDigits = Convert.ToInt32(Math.Floor(Math.Log10(pdfViewer.PageCount) + 1));
                // maxDigits is the digit count of PageCount, and the entry gets 25 units of width
                // per digit. For 120 pages, floor(log10 120) + 1 = floor(2.08) + 1 = 3, giving a
                // width of 75. With 0 pages, Log10 returns negative infinity, Convert.ToInt32
                // throws, and the empty catch leaves both header texts unchanged.
                this.actualPage.WidthRequest = maxDigits * 25;
                this.totalPages.Text = pdfViewer.PageCount.ToString();

                //Actual Page Name Entry
                if (pdfViewer.PageCount > 0)
                {
                    // Changing the entry text raises ActualPage_TextChanged, which calls
                    // GoToPage(1).
                    this.actualPage.Text = "1";
                }
                else
                {
                    this.actualPage.Text = "0";
                }
            }
            catch (Exception)
            {


            }

        }

        private void ActualPage_TextChanged(object sender, TextChangedEventArgs e)
        {

            try
            {
                // Values outside 1..PageCount are clamped: with 12 pages, "0" goes to page 1 and
                // "40" to page 12. Text that is not an integer, including an empty entry, makes
                // Convert.ToInt32 throw and is ignored.
                int newPage = Convert.ToInt32(e.NewTextValue);
                if (newPage < 1)
                {
                    newPage = 1;
                }
                else if (newPage > pdfViewer.PageCount)
                {
                    newPage = pdfViewer.PageCount;
                }
                pdfViewer.GoToPage(newPage);
            }
            catch (Exception)
            {
                //Don't do anything
            }
        }
        //Event Handler When the PDF page change
        private void PdfViewer_PageChanged(object sender, PageChangedEventArgs args)
        {
            // Writing a new value into the entry raises ActualPage_TextChanged, which asks the
            // viewer for that same page.
            this.actualPage.Text = args.NewPageNumber.ToString();
        }

        //Event Handler for Go to Next Page
        private void DownButton_Clicked(object sender, EventArgs e)
        {
            this.pdfViewer.GoToNextPage();
        }

        //Event Handler for Go to Previous Page
        private void UpButton_Clicked(object sender, EventArgs e)
        {
            this.pdfViewer.GoToPreviousPage();
        }
        /// <summary>
        /// Polls every 300 ms until the page has a BindingContext and its ReportsVM carries an id.
        /// The first pass picks up an existing BindingContext without waiting, and the cast expects
        /// the context to be a ReportsVM.
        /// </summary>
        private async void LoadPdf()
        {
            ReportsVM vm = null;

            while (vm == null || !vm.id.HasValue)
            {
                if (vm == null && BindingContext != null)
                {
                    vm = (ReportsVM)BindingContext;
                }
                else
                {
                    await Task.Delay(300);
                }
            }


            try
            {
                vm.IsRunningActivity = true;
                // The file name comes from the id, e.g. id 42 gives "Report42.pdf".
                string fileName = "Report" + vm.id + ".pdf";
                bool res = false;
                // When offline, no download is attempted, res stays false, and GetFile alone
                // supplies the stream.
                var offlineMode = await ConnectionManager.OffLineModeAsync();
                if (!offlineMode)
                {
                    res = DependencyService.Get<IDownloadService>().DownloadFile(vm.DocumentUrl, fileName);
                }
                this.pdf = DependencyService.Get<IDownloadService>().GetFile(fileName);

               
                
                
                // Viewer calls and the database follow-up are posted to the main thread. A null
                // viewer, a missing or empty stream, or any exception there all end with the error
                // indicator shown and the header hidden.
                Device.BeginInvokeOnMainThread(async () =>
                {    
                    try
                    {
                        if (pdfViewer != null)
                        {
                            if (pdf != null && pdf.Length > 0)
                            {
                                if (res)
                                {
                                    // Runs only when this pass actually downloaded the file,
                                    // passing the id as text together with the offline flag.
                                    await _hierarchyManager.ChildsOnLocalDB(vm.id.Value.ToString(), offlineMode);
                                }

                                
                                pdfViewer.LoadDocument(this.pdf);
                                vm.IsVisibleErrorPdf = false;
                                vm.IsVisibleHeader = true;

                            }
                            else
                            {
                                vm.IsVisibleErrorPdf = true;
                                vm.IsVisibleHeader = false;
                            }

                        }
                        else
                        {
                            vm.IsVisibleErrorPdf = true;
                            vm.IsVisibleHeader = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        vm.IsVisibleErrorPdf = true;
                        vm.IsVisibleHeader = false;
                    }
                    finally
                    {
                        vm.IsRunningActivity = false;
                    }
                });
            }
            catch (Exception ex)
            {
                vm.IsVisibleErrorPdf = true;
                vm.IsVisibleHeader = false;

               
            }
            finally
            {
                // This finally runs once the work has been posted, not when it completes; the
                // posted block clears IsRunningActivity again in its own finally.
                vm.IsRunningActivity = false;
            }		

        }


        /// <summary>
        /// On Android, the back press minimizes the app when the view model's _isRoot is set and
        /// otherwise pops this page; on other platforms it does nothing. Returning true always
        /// suppresses the default back behaviour.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            IAppSettings settings = new AppSettings();

            if (Device.RuntimePlatform == Device.Android)
            {
            
                if (((ReportsVM)BindingContext)._isRoot)
                {
                    DependencyService.Get<IPlatformFeatures>().MinimizeApp();
                }
                else
                {
                    Navigation.PopAsync();
                }
            }

            return true;
        }
    }
}
