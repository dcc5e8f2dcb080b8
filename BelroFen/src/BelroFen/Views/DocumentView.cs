/*
 * Shows a document inside a hybrid web view whose source is bound to the view model's DocumentUrl,
 * and links that page to the app through named JavaScript callbacks. Each callback is registered
 * in GetLayout, and the page script reaches it through a Native call with the same name. On the
 * first finished load, the page is polled until it reports it is loaded or the timeout timer
 * fires. Once loaded, an online document gets an injected save function, and SaveDocument keeps
 * calling it until SaveDocumentCallback stores the SVG and clears savingDocument. Navigation
 * inside the web view keeps page titles in transitionNames so the back button can restore them.
 */
using BelroFen.Controls;
using BelroFen.Converters;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using SellaNor.Enums;
using SellaNor.SvgValidator;
using Autofac;
using Newtonsoft.Json;
using Plugin.Settings;
using SMFramework.Bootstrapping;
using SMFramework.Navigation;
using SMFramework.Styles;
using Syncfusion.SfPicker.XForms;
using SelectionChangedEventArgs = Syncfusion.SfPicker.XForms.SelectionChangedEventArgs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using XLabs.Enums;
using XLabs.Ioc;
using XLabs.Platform.Device;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace BelroFen.Views
{
    /// <summary>
    /// Document view with webview inside
    /// </summary>
    public class DocumentView : SellaNorBaseContentPage
    {
        /// <summary>
        /// Name of the JavaScript function injected in IsLoadedCallback; SaveDocument calls it, and
        /// it sends the SVG markup to SAVE_DOCUMENT_CALLBACK.
        /// </summary>
        public const string SAVE_DOCUMENT_FUNCTION = "saveDocumentMobile";
        public const string SAVE_DOCUMENT_CALLBACK = "saveDocumentMobileCallback";
        private const string GET_DOCUMENT_CALLBACK = "getDocumentMobileCallback";
        private const string SEND_PARAMETERS_CALLBACK = "sendParametersMobileCallback";
        private const string REPLACE_PARAMETERS_JSON_FUNCTION = "replace_params_JSON";
        private const string OPEN_OPERATION_BUTTON_CALLBACK = "openOperationButtonCallback";
        private const string SEND_OPERATION_BUTTON_RESULT = "sendOperationButtonResult";
        private const string DISABLE_CONTEXT_MENU_ANDROID_FUNCTION = "disableContextMenuAndroid";
        private const string DISABLE_CONTEXT_MENU_IOS_FUNCTION = "disableContextMenuiOS";
        /// <summary>
        /// Page function defined by script injected in WebView_Navigated; it passes
        /// WebPartLoadController.isLoaded() to IS_LOADED_CALLBACK.
        /// </summary>
        public const string IS_LOADED_FUNCTION = "isLoadedFunction";
        public const string IS_LOADED_CALLBACK = "isLoadedFunctionCallback";
        /// <summary>
        /// Passed as the due time of the timer created in GetLayout, so the timeout is counted from
        /// page construction rather than from the first load.
        /// </summary>
        public static int TIMEOUT_LOADING_DOCUMENT = 30000;
        private CachedHybridWebView webView;
        private readonly IAppSettings _appSettings = new AppSettings();
        private readonly DocumentManager documentManager = new DocumentManager();
        /// <summary>
        /// True while SaveDocument's loop keeps asking the page to save; cleared by
        /// SaveDocumentCallback after an SVG document is stored, or by OnDisappearing.
        /// </summary>
        private bool savingDocument;
        /// <summary>
        /// Last orientation seen; WebView_SizeChanged compares the device orientation against it to
        /// detect rotation.
        /// </summary>
        private XLabs.Enums.Orientation orientation;
        private Timer timer;
        private StackLayout noDataStack;
        /// <summary>
        /// Node type of the loaded document, set in IsLoadedCallback (online) and
        /// WebView_SizeChanged, and read by SaveDocumentCallback and the offline branch of
        /// IsLoadedCallback.
        /// </summary>
        private NodeType type;
        private SfPicker comboBox;
        private HierarchyManager _hierarchyManager = new HierarchyManager();
        /// <summary>
        /// Titles for navigation inside the web view; the top entry is the current title and Back
        /// pops it to restore the one below.
        /// </summary>
        private readonly Stack<string> transitionNames = new Stack<string>();
        /// <summary>
        /// Key-to-display map from the last combobox operation button; the OK handler maps the
        /// chosen display text back to its key.
        /// </summary>
        private Dictionary<string, string> dictComboValues;
        /// <summary>
        /// Lets only the first LoadFinished start the loaded check; later loads just hide the
        /// spinner.
        /// </summary>
        private bool firstTime = true;
        private StackLayout wrapper;
        private Grid grid;
        private IDevice device;

        /// <summary>
        /// Keeps the polling loop in WebView_Navigated running; cleared by Timer_Elapsed or by a
        /// true report in IsLoadedCallback.
        /// </summary>
        private bool shouldCallIsLoaded = true;

        /// <summary>
        /// Raised on iOS each time the web view finishes loading.
        /// </summary>
        public event EventHandler<EventArgs> ChangeIcon;

        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentView()
        {
            // The Siri toolbar item is added only on iOS and only when the ChargeDashboardInitPage
            // setting is false.
            if (Device.RuntimePlatform == Device.iOS && !_appSettings.ChargeDashboardInitPage)
            {
                var tbiShowSiri = SiriHelper.ToolBarItemAddToSiri();
                ToolbarItems.Add(tbiShowSiri);
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                DashboardView.EnableDisableMenu(this);
            });
            device = Resolver.Resolve<IDevice>();
            // Snapshot of the starting orientation so later size changes can tell whether a
            // rotation happened.
            orientation = device.Orientation;

            // Building the layout here creates the web view and registers all callbacks before
            // OnBindingContextChanged hands the view to the view model.
            Content = GetLayout();

        }

        /// <summary>
        /// Back webview method
        /// </summary>
        /// <returns></returns>
        private bool Back()
        {
            // With no web view this returns false, so OnBackButtonPressed falls back to minimising
            // or popping the page.
            if (webView != null)
            {
                var res = webView.Back();

                // Requiring more than one title keeps the bottom entry in place. For example, with
                // ["Doc A", "B"], a successful web back pops "B" and sets the title back to "Doc
                // A".
                if (res && transitionNames.Count > 1)
                {
                    transitionNames.Pop();
                    var nombreDocumento = transitionNames.Peek();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Title = nombreDocumento;
                    });
                }
                return res;
            }
            return false;
        }

        /// <summary>
        /// Receives the outerHTML of an SVG element, sent by the function injected in
        /// IsLoadedCallback.
        /// </summary>
        private async void SaveDocumentCallback(string _args)
        {
            Device.BeginInvokeOnMainThread(async () => 
            {
                try
                {
                    // An empty argument leaves savingDocument true, so SaveDocument keeps asking
                    // the page.
                    if (!string.IsNullOrEmpty(_args))
                    {
                        var svg = _args;
                        try
                        {
                            // Adjusts the SVG's containers and sizes; if that throws, the raw
                            // markup from the page is saved instead.
                            svg = SVG_Parser.ComprobarContenedoresYTamanios(svg);
                        }
                        catch (Exception)
                        { }
                        var viewModel = (DocumentVM)BindingContext;
                        // Stores only SVG-type documents; for any other type savingDocument is not
                        // cleared here, and the loop ends only through OnDisappearing.
                        if (viewModel != null && viewModel.Document != null && WebPartHelper.IsDocumentSvg(type))
                        {
                            string idSvg = viewModel.Document.Id;
                            Document doc = new Document();
                            doc.Id = idSvg;
                            doc.svg = svg;
                            // The stored record carries only the document id and its SVG markup.
                            await documentManager.SaveToDB(doc);

                            // Caches the document's children locally before stopping the save
                            // loop, so the loop stays active until both awaits finish.
                            await _hierarchyManager.ChildsOnLocalDB(idSvg, DocumentVM.OfflineMode);

                            savingDocument = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Information);
                }

            });
        }

        /// <summary>
        /// Navigate to the element clicked in the webview
        /// </summary>
        private async void GetDocumentCallback(string _args)
        {
            try
            {
                if (!string.IsNullOrEmpty(_args))
                {
                    // The page sends JSON with Id, Name, TypeId and Leaf for the element that was
                    // tapped.
                    DocumentInfo documentInfo = JsonConvert.DeserializeObject<DocumentInfo>(_args);

                    var Navigator = SMFramework.Bootstrapping.Bootstrapper.Container.Resolve<INavigator>();

                    Hierarchy hierarchyElement = new Hierarchy()
                    {
                        Id = documentInfo.Id.ToString(),
                        Nombre = documentInfo.Name,
                        IdTipoAgrupacion = documentInfo.TypeId,
                        Leaf = documentInfo.Leaf
                    };

                    // These node types open as a new screen through HierarchyVM; any other type
                    // has already navigated inside the web view, so only the title changes.
                    if (hierarchyElement.IdTipoAgrupacionEnum == NodeType.Document || hierarchyElement.IdTipoAgrupacionEnum == NodeType.WebPart || hierarchyElement.IdTipoAgrupacionEnum == NodeType.Report || hierarchyElement.IdTipoAgrupacionEnum == NodeType.Diagram || hierarchyElement.IdTipoAgrupacionEnum == NodeType.Svg)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (await HierarchyVM.NavigateToNextElementHierarchy(hierarchyElement, Navigator, DocumentVM.OfflineMode))
                            {
                                // Children are cached here only for elements whose own screen does
                                // not save them.
                                if (HierarchyVM.IsNotDocumentThatSavesChildsOnLocalDBOnItsScreen(hierarchyElement))
                                {
                                    await _hierarchyManager.ChildsOnLocalDB(hierarchyElement.Id, DocumentVM.OfflineMode);
                                }
                            }
                        });
                    }
                    else
                    {
                        var nombreDocumento = documentInfo.Name;
                        // On the first in-page navigation the current page title is pushed first,
                        // so Back has a title to return to.
                        if (transitionNames.Count == 0)
                        {
                            transitionNames.Push(Title);
                        }
                        transitionNames.Push(nombreDocumento);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Title = nombreDocumento;
                        });
                        ((DocumentVM)BindingContext).IsRunningActivity = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Information);
            }
        }

        /// <summary>
        /// Open a view when a element with a filter is clicked, and the values use to fill del filter
        /// </summary>
        private async void SendParametersMobileCallback(string _args)
        {
            try
            {
                if (!string.IsNullOrEmpty(_args))
                {
                    // The page sends the filter parameters as a JSON list, and these are edited in
                    // ParamsWebPartView.
                    List<ParameterWebPart> params_webpart = JsonConvert.DeserializeObject<List<ParameterWebPart>>(_args);
                    var paramsView = new ParamsWebPartView(params_webpart);
                    // Subscribing before the push means the edited values come back through
                    // View_AcceptClicked.
                    paramsView.AcceptClicked += View_AcceptClicked;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushAsync(paramsView);
                    });
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Information);
            }
        }

        private async void OpenOperationButtonCallback(string _args)
        {
            try
            {
                if (!string.IsNullOrEmpty(_args))
                {
                    //OperationButton is serialized from webview
                    OperationButton operationButton = JsonConvert.DeserializeObject<OperationButton>(_args);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Keyboard opens a numeric prompt prefilled with valueKeyboard, and
                        // ComboBox opens the picker; any other type does nothing.
                        switch (operationButton.Type)
                        {
                            case OperationType.Keyboard://valueKeyboard
                                var res = await MessageHelper.ShowPromtMessageAsync(AppResources.TitleKeyboardPrompt,
                                                                AppResources.ProvideValue,
                                                                Acr.UserDialogs.InputType.Number,
                                                                operationButton.valueKeyboard);

                                // Cancelling the prompt sends nothing back to the page.
                                if (!res.Ok)
                                {
                                    return;
                                }

                                webView.CallJsFunction(SEND_OPERATION_BUTTON_RESULT, res.Value);
                                break;
                            case OperationType.ComboBox://valueCombobox
                                // A null or empty value map leaves the picker closed and sends no
                                // result.
                                if (operationButton.valueCombobox != null && operationButton.valueCombobox.Count > 0)
                                {
                                    // The map is kept for ComboBox_OkButtonClicked, and only the
                                    // display values go into the picker.
                                    dictComboValues = operationButton.valueCombobox;
                                    ComboBoxValues = new System.Collections.ObjectModel.ObservableCollection<string>();
                                    foreach (KeyValuePair<string, string> kvp in operationButton.valueCombobox)
                                    {
                                        ComboBoxValues.Add(kvp.Value);
                                    }
                                    comboBox.ItemsSource = ComboBoxValues;
                                    comboBox.IsOpen = true;
                                }
                                break;
                            default:
                                break;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Information);
            }
        }

        private void ComboBox_OkButtonClicked(object sender, SelectionChangedEventArgs e)
        {
            var itemSeleted = comboBox.SelectedItem.ToString();
            // Reverse lookup by display text. With {"1":"Low","2":"High"}, choosing "High" sends
            // "2"; duplicate texts return the first matching key, and no match gives a null key.
            var res = dictComboValues.FirstOrDefault(x => x.Value == itemSeleted).Key;
            DependencyService.Get<IPlatformFeatures>().WriteLog("res=" + res, CustomLogPriority.Information);
            Device.BeginInvokeOnMainThread(() =>
            {
                webView.CallJsFunction(SEND_OPERATION_BUTTON_RESULT, res);
            });
        }

        public ObservableCollection<string> ComboBoxValues { get; set; }

        /// <summary>
        /// When accept is clicked in ParamsWebPartView, Pass the values to the webpart
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void View_AcceptClicked(object sender, EventArgs e)
        {
            List<ParameterWebPart> parameters = ((ParamsWebPartEventArgs)e).parameters;

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Replaces the page's parameters with the edited list as JSON, then starts the
                // save loop so the changed document gets stored.
                webView.CallJsFunction(REPLACE_PARAMETERS_JSON_FUNCTION, JsonConvert.SerializeObject(parameters));

                await SaveDocument();
            });
        }

        private View GetLayout()
        {
            noDataStack = HelperControls.GetNoDataStackLayout(new AppSettings(), "explorar", AppResources.NoDataFoundDocuments, 0);
            // The no-data panel and the web view are bound to the same flag, the web view through
            // an inverting converter, so only one of them is visible.
            noDataStack.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentVM.IsVisibleNoDataStack), BindingMode.TwoWay);
            noDataStack.IsVisible = false;
            noDataStack.Padding = 20;

            webView = new CachedHybridWebView(new XLabs.Serialization.JsonNET.JsonSerializer())
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "document_view",
                BackgroundColor = Color.White,
            };
            webView.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentVM.IsVisibleNoDataStack), BindingMode.TwoWay, new BoolToOppositeBoolConverter());
            webView.LoadFinished += WebView_Navigated;

            // The page loads whatever URL the view model exposes in DocumentUrl.
            webView.SetBinding(HybridWebView.SourceProperty, nameof(DocumentVM.DocumentUrl));
            webView.SizeChanged += WebView_SizeChanged;

            // Each callback name must match the name the page script passes to Native, or that
            // call never reaches this class.
            webView.RegisterCallbackAsync(SEND_PARAMETERS_CALLBACK, SendParametersMobileCallback);

            webView.RegisterCallbackAsync(OPEN_OPERATION_BUTTON_CALLBACK, OpenOperationButtonCallback);

            webView.RegisterCallbackAsync(SAVE_DOCUMENT_CALLBACK, SaveDocumentCallback);

            webView.RegisterCallbackAsync(GET_DOCUMENT_CALLBACK, GetDocumentCallback);

            webView.RegisterCallbackAsync(IS_LOADED_CALLBACK, IsLoadedCallback);

            TimerCallback time = new TimerCallback(Timer_Elapsed);

            // Runs Timer_Elapsed after TIMEOUT_LOADING_DOCUMENT milliseconds, which stops the
            // loaded check.
            timer = new Timer(time, "", TIMEOUT_LOADING_DOCUMENT, 0);

            var activityIndicator = new ActivityIndicator { Color = Colors.MainColor };
            // The spinner and its padded stack both follow IsRunningActivity.
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(DocumentVM.IsRunningActivity));

            var activityIndicatorStack = new StackLayout { Padding = new Thickness(0, 30, 0, 0), Children = { activityIndicator } };
            activityIndicatorStack.SetBinding(VisualElement.IsVisibleProperty, nameof(DocumentVM.IsRunningActivity));

            comboBox = new SfPicker()
            {
                HeaderText = AppResources.ProvideValue,
                PickerMode = PickerMode.Dialog,
                PickerHeight = 280,
                PickerWidth = 250,
                WidthRequest = 250,
                IsOpen = false,
                ShowFooter = true,
            };
            comboBox.Parent = grid;
            // The OK button returns the selected combobox value to the page.
            comboBox.OkButtonClicked += ComboBox_OkButtonClicked;

            wrapper = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { networkStatusWrapper, noDataStack, activityIndicatorStack, webView, comboBox }
            };

            // The grid holds the whole stack and becomes the page content.
            grid = new Grid();
            grid.Children.Add(wrapper);
            return grid;
        }

        /// <summary>
        /// Receives the page's isLoaded result as text.
        /// </summary>
        private void IsLoadedCallback(string _args)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case; any other
                    // text throws and is logged below.
                    if (Convert.ToBoolean(_args))
                    {
                        // Stops both the polling loop and the timeout once the page reports it is
                        // loaded.
                        shouldCallIsLoaded = false;
                        if (timer != null)
                        {
                            timer.Dispose();
                        }
                        var viewModel = (DocumentVM)BindingContext;
                        viewModel.finishedLoading = true;

                        var nombreDocumento = viewModel.Document.Nombre;
                        // The document's name becomes the base entry of the title stack.
                        transitionNames.Push(nombreDocumento);

                        if (!DocumentVM.OfflineMode)
                        {
                            type = viewModel.Document.IdTipoAgrupacionEnum;

                            // Picks which svg element the save function reads. Reports use index
                            // 1, the second svg element; all other types use index 0.
                            var idToSave = "0";
                            if (type == NodeType.Report)
                            {
                                idToSave = "1";
                            }
                            
                            // Braces are doubled so that string.Format emits literal braces. The
                            // result is a function that sends the chosen svg element's outerHTML
                            // to SAVE_DOCUMENT_CALLBACK.
                            var javascriptToInject = string.Format(
                                        "function {0}(){{Native('{1}', document.getElementsByTagName(\"svg\")[{2}].outerHTML);}}",
                                        SAVE_DOCUMENT_FUNCTION,
                                        SAVE_DOCUMENT_CALLBACK,
                                        idToSave);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                webView.InjectJavaScript(javascriptToInject);
                            });
                            // Starts the save loop right after the injection is queued, and does
                            // not return until saving ends.
                            await SaveDocument();
                        }
                        else if (WebPartHelper.IsDocumentSvg(type))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {

                                // Loads helper scripts from embedded resources, then calls
                                // svgUtils.Center once they are injected.
                                webView.InjectJavaScript(LoadJavascriptFromResources("BelroFen.Resources.Javascript.jsCommon.js"));
                                webView.InjectJavaScript(LoadJavascriptFromResources("BelroFen.Resources.Javascript.jsCommonLog.js"));
                                webView.InjectJavaScript(LoadJavascriptFromResources("BelroFen.Resources.Javascript.jsUtils.js"));
                                webView.InjectJavaScript(LoadJavascriptFromResources("BelroFen.Resources.Javascript.Log.js"));
                                webView.InjectJavaScript(LoadJavascriptFromResources("BelroFen.Resources.Javascript.jquery.min.1.11.3.js"));

                                webView.CallJsFunction("svgUtils.Center");
                            });
                        }

                    }
                    else
                    {
                        // Not loaded yet, so the page is asked again after 500 ms, and the next
                        // answer comes back here.
                        await Task.Delay(500);
                        webView.CallJsFunction(IS_LOADED_FUNCTION);
                    }
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Information);
                }
            });
        }

        private void WebView_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                var vMDocumento = (DocumentVM)BindingContext;
                if (vMDocumento != null && vMDocumento.Document != null)
                {
                    type = vMDocumento.Document.IdTipoAgrupacionEnum;
                    // Runs on a background task and recentres only offline SVG documents when the
                    // device orientation has actually changed since the last check.
                    Task.Run(async () =>
                    {
                        if (WebPartHelper.IsDocumentSvg(type) && orientation != device.Orientation && DocumentVM.OfflineMode)
                        {
                            // Updating the stored orientation first means later size changes
                            // without a rotation do not recentre again.
                            orientation = device.Orientation;
                            await Task.Delay(250);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                webView.CallJsFunction("svgUtils.Center");
                            });
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        private void Timer_Elapsed(object sender)
        {
            // Setting this to false, here or when the page reports it is loaded, ends the polling loop in WebView_Navigated.
            shouldCallIsLoaded = false;
            var vMDocumento = (DocumentVM)BindingContext;
            // SVG documents keep the spinner on at timeout; every other type has it hidden.
            if (vMDocumento != null && vMDocumento.Document.IdTipoAgrupacionEnum != NodeType.Svg)
            {
                vMDocumento.IsRunningActivity = false;
            }
        }

        private void WebView_Navigated(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                try
                {
                    // Raises ChangeIcon on iOS; if nothing is subscribed, the resulting exception
                    // is caught and logged.
                    ChangeIcon(webView, null);
                }
                catch (System.Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Information);
                }
            }

            if (firstTime)
            {
                firstTime = false;
                var vMDocumento = (DocumentVM)BindingContext;
                // Hides the spinner at the first load, before the loaded check starts.
                vMDocumento.IsRunningActivity = false;

                try
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // For version 2.1 there is no polling, and the timeout timer is disposed
                        // instead.
                        if (await VersionManager.IsVersion21())
                        {
                            if (timer != null)
                            {
                                timer.Dispose();
                            }
                        }
                        else
                        {
                            // Defines a page function that reports
                            // WebPartLoadController.isLoaded() back to IsLoadedCallback. The loop
                            // below calls it every 500 ms until the timeout timer or a loaded report clears
                            // shouldCallIsLoaded.
                            var finalJavascript = string.Format("function {0}(){{Native('{1}', WebPartLoadController.isLoaded());}}", IS_LOADED_FUNCTION, IS_LOADED_CALLBACK);
                            // The function must be defined before the loop calls it.
                            webView.InjectJavaScript(finalJavascript);
                            while (shouldCallIsLoaded)
                            {
                                webView.CallJsFunction(IS_LOADED_FUNCTION);
                                await Task.Delay(500);
                            }
                        }
                    });

                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Information);
                }
            }
            else
            {
                var vMDocumento = (DocumentVM)BindingContext;
                // Later loads come from navigation inside the web view and only hide the spinner
                // set by GetDocumentCallback.
                vMDocumento.IsRunningActivity = false;
            }
        }

        /// <summary>
        /// Every 1.5 s it asks the page to save, with the first request after the first delay. It
        /// only works after IsLoadedCallback has injected SAVE_DOCUMENT_FUNCTION, and it ends when
        /// savingDocument turns false.
        /// </summary>
        private async Task SaveDocument()
        {
            savingDocument = true;
            while (savingDocument)
            {
                await Task.Delay(1500);
                Device.BeginInvokeOnMainThread(() =>
                {
                    webView.CallJsFunction(SAVE_DOCUMENT_FUNCTION);
                });
            }
        }

        public static string LoadJavascriptFromResources(string path)
        {
            // Resource names are namespace-qualified, for example
            // "BelroFen.Resources.Javascript.jsUtils.js", and are looked up in this class's
            // assembly.
            var stream = typeof(DocumentView).GetTypeInfo().Assembly.GetManifestResourceStream(path);
            var fileHelper = DependencyService.Get<ISaveAndLoad>();
            string text = fileHelper.LoadTextFromResource(stream);
            return text;
        }

        public bool BackButtonPress()
        {
            return Back();
        }

        protected override bool OnBackButtonPressed()
        {
            // Web view history is tried first. Only when it cannot go back does a root page
            // minimise the app and any other page pop.
            if (!BackButtonPress())
            {
                if (((DocumentVM)BindingContext)._isRoot)
                {
                    DependencyService.Get<IPlatformFeatures>().MinimizeApp();
                }
                else
                {
                    Navigation.PopAsync();
                }
            }
            // Returning true means the platform's default back handling never runs.
            return true;
        }

        protected override void OnBindingContextChanged()
        {
            ((DocumentVM)BindingContext).setWebView(webView);
            base.OnBindingContextChanged();
        }

        protected override void OnDisappearing()
        {
            // Leaving the page ends any running save loop.
            savingDocument = false;
            base.OnDisappearing();
        }
    }
}
