/*
 * Shows one document page, reached either from a navigation parameter or from a permalink id
 * stored in settings. Each load checks connectivity, refreshes the web token when online, and then
 * either builds a server URL into DocumentUrl or, when offline, loads stored SVG into the web
 * view. The static flags isPermalink, isTransition and OfflineMode are shared with every other
 * instance and with other view models. The page must call setWebView before an offline load,
 * because the SVG path writes straight into that view.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using Refit;
using SMFramework.ViewModels;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using SellaNor.Enums;

namespace BelroFen.ViewModels
{
    /// <summary>
    /// View model class for document page
    /// </summary>
    /// 
    public class DocumentVM : SellaNorBaseViewModel
    {
        #region fields

        /// <summary>
        /// Settings are both read and written here: server, port, API path and token are read,
        /// while IsRoot, TokenWeb and PermalinkParameterID are overwritten by the load methods.
        /// </summary>
        private IAppSettings _appSettings;
        /// <summary>
        /// Backing field for the node on screen, set by LoadWebView for both parameter types and
        /// read by AddToSiriButton.
        /// </summary>
        private Hierarchy _document = null;
        private string _urlDocumento;

        /// <summary>
        /// Assigned only through setWebView and passed to LoadWebViewSvg on the offline paths.
        /// </summary>
        private HybridWebView webView;
        /// <summary>
        /// The static flags are shared by every instance and stay set until something else changes
        /// them.
        /// </summary>
        public static bool isPermalink = false;
        private bool _isVisibleNoDataStack = false;
        /// <summary>
        /// Copied from the found document during a permalink load; other instances see the same
        /// value.
        /// </summary>
        public static bool isTransition = false;
        private bool _isRunningActivity;
        /// <summary>
        /// Captured once in the constructor, so it keeps the starting value even after
        /// LoadPermalinkPage sets the setting's IsRoot to false.
        /// </summary>
        public bool _isRoot = false;
        public bool finishedLoading = false;
        /// <summary>
        /// Overwritten at the start of every LoadWebView call with the result of the connection
        /// check.
        /// </summary>
        public static bool OfflineMode = false;

        /// <summary>
        /// Reads stored documents by hierarchy id for offline display.
        /// </summary>
        private DocumentManager documentManager = new DocumentManager();
        #endregion
        #region properties

        public Hierarchy Document
        {
            get { return _document; }
            set { SetProperty(ref _document, value); }
        }

        public string DocumentUrl
        {
            get { return _urlDocumento; }
            set { SetProperty(ref _urlDocumento, value); }
        }

        public bool IsVisibleNoDataStack
        {
            get { return _isVisibleNoDataStack; }
            set { SetProperty(ref _isVisibleNoDataStack, value); }
        }

        public bool IsRunningActivity
        {
            get { return _isRunningActivity; }
            set { SetProperty(ref _isRunningActivity, value); }
        }

        public ICommand AddToSiriCommand { get; private set; }
        #endregion

        #region constructor



        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentVM(IAppSettings appSettings) : base()
        {
            
            _appSettings = appSettings;

            _isRoot = appSettings.IsRoot;

            AddToSiriCommand = new Command(AddToSiriButton);

            // The same condition is used again in LoadWebView, so a root page on a dashboard start
            // keeps the main menu title.
            if (_isRoot && _appSettings.ChargeDashboardInitPage)
            {
                Title = AppResources.MenuMain;
            }

            // The busy indicator is on from construction and stays on until a load fails or finds
            // no data.
            IsRunningActivity = true;
        }

        protected override void OnStart()
        {
            string permalinkID = _appSettings.PermalinkParameterID;
            // A null or empty id means ordinary navigation, and nothing is loaded here;
            // ReceiveParam does the work instead.
            if (!string.IsNullOrEmpty(permalinkID))
            {
                try
                {
                    // The load is started without awaiting it, so this catch only sees errors from
                    // starting the task; load errors are handled inside LoadPermalinkPage.
                    Task.Run(async () =>
                    {
                        await LoadPermalinkPage(permalinkID);
                    });
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                }
            }

            // This runs right after the permalink load has been started, without waiting for it.
            base.OnStart();
        }

        private async Task LoadPermalinkPage(string permalinkID)
        {
            // The finally block clears PermalinkParameterID whether the load succeeds, finds
            // nothing or throws, so a later OnStart does not load the same permalink again.
            try
            {
                // The permalink is marked only when the dashboard is not the start page.
                if (!_appSettings.ChargeDashboardInitPage) { isPermalink = true; } 

                string permalink_id = permalinkID;
                // The graph flag goes both to the lookup and to LoadWebView, where it chooses the
                // URL form.
                bool parameterIsGraph = _appSettings.PermalinkParameterIsGraph;
                if (!String.IsNullOrEmpty(permalink_id))
                {
                    HierarchyManager manager = new HierarchyManager();

                    string id = permalink_id;
                    Hierarchy document = await manager.GetHierarchyDetails(id, parameterIsGraph);

                    if (document != null)
                    {
                        // IsRoot is set to false only when the document is found, which is unlike
                        // ReportsVM.
                        _appSettings.IsRoot = false;
                        isTransition = document.IsTransition;
                        // Awaited here, unlike the call in ReceiveParam, so failures inside it
                        // finish before the finally block runs.
                        await LoadWebView(document, parameterIsGraph);
                    }
                    else
                    {
                        IsVisibleNoDataStack = true;
                        this.IsRunningActivity = false;
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                IsVisibleNoDataStack = true;
                this.IsRunningActivity = false;
            }
            finally { _appSettings.PermalinkParameterID = string.Empty; }
        }

        #endregion

        #region methods

        public override Task ReceiveParam(object obj)
        {
            // Not awaited; LoadWebView handles its own errors and runs on after this returns.
            LoadWebView(obj, false);
            // Returns before the document has been loaded.
            return base.ReceiveParam(obj);
        }

        private async Task LoadWebView(object obj, bool parameterIsGraphPermalink)
        {
            // IsRunningActivity is set to false in this method only on failure or missing data;
            // the successful paths leave it true.
            IsRunningActivity = true;
            try
            {
                // The result is stored both in the static flag and in the base view model's
                // NetworkStatusOffline.
                OfflineMode = await ConnectionManager.OffLineModeAsync();
                NetworkStatusOffline = OfflineMode;
                if (!OfflineMode)
                {
                    // WebInfo is rebuilt on every online load, and GetUrlServer reads it when the
                    // URL is built further down.
                    ConnectionManager.WebInfo = ConnectionManager.GetWebInfo(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath);

                    IAuthorizationApi authAPI = RestService.For<IAuthorizationApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath));

                    try
                    {
                        var response = await authAPI.GetTokenWeb(ApiHelper.GetTokenBearer());
                        // For example, a body of "abc" in quotes splits into an empty string, abc
                        // and an empty string, and index 1 yields abc.
                        string result = await response.Content.ReadAsStringAsync();
                        // The token is read as the text between the first pair of double quotes in
                        // the response. If the request or parsing fails, the previous token is
                        // kept.
                        _appSettings.TokenWeb = result.Split('\"')[1];
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Offline, fixed web info is used so that later URL building still has values.
                    ConnectionManager.WebInfo = new SellaNor.WebAPI.Basic.DTOs.InfoRequest.DTOWebInfo() { Scheme = "http", Port = "80" };
                }

                // The parameter's type selects the path. An object that is neither a Hierarchy nor
                // an ElementoDashboard loads no page and leaves the busy indicator on.
                if (obj is BelroFen.Models.Hierarchy)
                {
                    Document = (BelroFen.Models.Hierarchy)obj;
                        
                    // Nodes that are not document web parts are not shown, and the no-data panel
                    // appears instead.
                    if (WebPartHelper.IsDocumentWebPart(Document.IdTipoAgrupacionEnum))
                    {
                        Title = (_isRoot && _appSettings.ChargeDashboardInitPage) ? AppResources.MenuMain : Document.Nombre;

                        if (OfflineMode)
                        {
                            try
                            {

                                // The stored document is looked up by the hierarchy id, and its
                                // svg text is what gets displayed.
                                BelroFen.Models.Document document = await documentManager.GetDocumentAsync(Document.Id);
                                if (document != null)
                                {
                                    // setWebView must have been called before this; LoadWebViewSvg
                                    // dereferences the view.
                                    LoadWebViewSvg(webView, document.svg);
                                }
                                else
                                {
                                    this.IsRunningActivity = false;
                                    IsVisibleNoDataStack = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                this.IsRunningActivity = false;
                                IsVisibleNoDataStack = true;
                            }
                            finally
                            {
                                // Only the hierarchy path sets finishedLoading; the dashboard path
                                // does not.
                                finishedLoading = true;
                            }
                        }
                        else
                        {
                            // The URL is the type-specific base, then the id, then the token and
                            // fixed flags. For example, id 42 at millisecond 317 ends with
                            // 42&st=token&IsApp=1&IsExternal=1&time=317.
                            DocumentUrl = WebPartHelper.GetUrlDocument(WebPartHelper.GetUrlServer(_appSettings.Server, ConnectionManager.WebInfo), Document.IdTipoAgrupacionEnum, parameterIsGraphPermalink) + Document.Id + "&st=" + _appSettings.TokenWeb + "&IsApp=1&IsExternal=1&time=" + DateTime.Now.Millisecond;
                            // Root pages are not donated to Siri.
                            if (!_isRoot) { SiriHelper.DonateOpenDocumentInteraction(Document.Id.ToString(), Title, Document.IdTipoAgrupacionEnum); }
                            // Stores the parent's children locally; the offline flag is false on
                            // this branch.
                            await new HierarchyManager().ChildsOnLocalDB(Document.Id_Padre.ToString(), OfflineMode);
                        }
                    }
                    else
                    {
                        this.IsRunningActivity = false;
                        IsVisibleNoDataStack = true;
                    }
                    
          } else if (obj is ElementoDashboard)
            {
                // The dashboard element is turned into a Hierarchy, so AddToSiriButton can read
                // Document the same way for both paths.
                ElementoDashboard viewModel = (ElementoDashboard)obj;
                Title = viewModel.Titulo;
                Document = new Hierarchy();
                Document.Id = viewModel.Id_Elemento_Jerarquia;
                // A non-numeric hierarchy type id makes Convert.ToInt32 throw, which the outer
                // catch turns into the no-data panel.
                Document.IdTipoAgrupacion = Convert.ToInt32(viewModel.Id_Tipo_Jerarquia);
                Document.Nombre = viewModel.Titulo;
                if (OfflineMode)
                {
                    try
                    {
                        BelroFen.Models.Document document = await documentManager.GetDocumentAsync(Document.Id);
                        if (document != null)
                        {
                            LoadWebViewSvg(webView, document.svg);
                        }
                        else
                        {
                            this.IsRunningActivity = false;
                            IsVisibleNoDataStack = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.IsRunningActivity = false;
                        IsVisibleNoDataStack = true;
                    }
                }
                else
                {
                    // This call passes no graph flag, unlike the hierarchy path.
                    DocumentUrl = WebPartHelper.GetUrlDocument(WebPartHelper.GetUrlServer(_appSettings.Server, ConnectionManager.WebInfo), viewModel.IdTipoJeraquiaEnum) + viewModel.Id_Elemento_Jerarquia + "&st=" + _appSettings.TokenWeb + "&IsApp=1&IsExternal=1&time=" + DateTime.Now.Millisecond;
                    // Unlike the hierarchy path, this donation happens whether or not the page is
                    // root.
                    SiriHelper.DonateOpenDocumentInteraction(viewModel.Id_Elemento_Jerarquia, viewModel.Title, viewModel.IdTipoJeraquiaEnum);
                    // The token is masked before logging. An empty token would make Replace throw,
                    // hence the check.
                    string logUrl = string.IsNullOrEmpty(_appSettings.TokenWeb) ? DocumentUrl : DocumentUrl.Replace(_appSettings.TokenWeb, "***");
                    DependencyService.Get<IPlatformFeatures>().WriteLog("URL=" + logUrl, CustomLogPriority.Error);
                }
            }
        }
            
            catch (Exception ex)
            {
                // Any exception not caught further in, including one from the offline check or
                // from URL building, ends here: it is logged and the no-data panel is shown.
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                this.IsRunningActivity = false;
                IsVisibleNoDataStack = true;
            }
        }

            /// <summary>
            /// Wraps the SVG in a full-screen page with no margin. LoadContent has to run on the
            /// main thread.
            /// </summary>
            public static void LoadWebViewSvg(HybridWebView wb, string svg)
            {
                string initHtml = "<html><head></head><body style=\"width:100%;height:100%;position: fixed;margin: 0px;\">";
                string endHtml = "</body></html>";
                Device.BeginInvokeOnMainThread(delegate ()
                {
                    wb.LoadContent(initHtml + svg + endHtml);
                });
            }

            /// <summary>
            /// A later call replaces the stored view, and offline loads then target the new one.
            /// </summary>
            internal void setWebView(HybridWebView _webView)
            {
                webView = _webView;
            }

    #endregion

    private async void AddToSiriButton()
        {
            // The platform check comes first, and on devices that are not compatible only a
            // message is shown.
            if (!DependencyService.Get<IPlatformFeatures>().IsCompatibleWithSiriShortcuts())
            {
                MessageHelper.ShowInformationMessage(AppResources.iOS12UpdateRequired, 2000);
            }
            else
            {
                // Nothing is added until Document is set, either from a parameter or from a permalink load.
                if (Document == null) { return; }
                // Title is sent as it stands, so a root page with a dashboard start sends the main
                // menu title rather than the document name.
                await SiriHelper.AddToSiriDocumentInteractionAsync(Document.Id, Title, Document.IdTipoAgrupacionEnum);
            }
        }

    }
}
