/*
 * Starts the Android app: it registers global exception logging, initializes Xamarin.Forms and its
 * plugins, chooses the first page from a deep-link URI in the launching intent, requests camera
 * and storage permissions, then loads the Forms application. OnCreate chooses the first page by
 * setting a default view model. Navigation to linked pages happens later, in OnPostResume, through
 * navigateSingleton, which is filled in when the application reports its main page. OnNewIntent
 * swaps in the new intent and resets isFirstTime so that the next resume handles its link. As
 * chart views are created, a custom line series renderer is swapped into them.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Runtime;
using Android.Content;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Acr.UserDialogs;

using Autofac;

using Syncfusion.Licensing;

using Xamarin.Auth.Presenters.XamarinAndroid;

using Firebase;
using Firebase.Iid;
using Firebase.Messaging;

using DataMarkerSample.Droid;

using XLabs.Ioc;
using XLabs.Platform.Device;
using XLabs.Serialization;

using ZXing.Net.Mobile.Forms.Android;

using BelroFen.Controls;
using BelroFen.Views;
using BelroFen.Services;
using BelroFen.Services.Settings;
using BelroFen.Platform;
using BelroFen.ViewModels;

using BelroFen.Helpers;
using BelroFen.Resources;
using BelroFen.Droid.Platform;

using Refractored.XamForms.PullToRefresh.Droid;

using XLabs.Serialization.ServiceStack;

namespace BelroFen.Droid.Activities
{
    /// <summary>
    /// Orientation and screen-size changes are handled without recreating the activity, so OnCreate
    /// does not rerun on rotation. SingleInstance means later launches reach this same instance
    /// through OnNewIntent. The intent filter lets URIs with the declared scheme and host open the
    /// activity, and their data string drives page selection.
    /// </summary>
    [Activity(Label = "SellaNor", MainLauncher = true, Theme = "@style/BelroFenTheme.Splash", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleInstance, SupportsPictureInPicture = false, ResizeableActivity = false)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "sellanor", DataHost = "elements")]

    public class MainActivity : FormsAppCompatActivity
    {

        // Forms application taken from AppInitializer during setup; it supplies the page passed to
        // LoadApplication and raises the main-page event.
        private SellaNorApp app;
        // Becomes true only once OnCreate's try block reaches its end; an exception during setup
        // leaves it false.
        private bool _isInitialized;
        // True until OnPostResume has handled the deep link of the current intent; OnNewIntent
        // sets it back so that a new link is processed.
        private bool isFirstTime = true;

        // Main page as a RootView, assigned by the MainPageIsPresented handler; it stays null
        // until the app presents its main page, and the lifecycle callbacks navigate through it.
        public static RootView navigateSingleton;

        // Request code sent with the permission request; Android passes it back to
        // OnRequestPermissionsResult.
        static readonly int REQUEST_CAMERA_AND_WRITE = 0;

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                // The handlers are attached before anything else so that failures during the rest
                // of setup are logged.
                AppDomain.CurrentDomain.UnhandledException += HandleExceptions;
                AndroidEnvironment.UnhandledExceptionRaiser += HandleAndroidException; 

                // The toolbar layout and the real theme must be set before base.OnCreate,
                // replacing the splash theme from the Activity attribute, so that the inflated
                // views use them.
                ToolbarResource = Resource.Layout.toolbar;

                base.SetTheme(Resource.Style.BelroFenTheme);

                base.OnCreate(bundle);


                if (!_isInitialized)
                {
                    SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY_1");

                    SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY_2");

                    // Subscribed before Forms.Init so that every view created afterwards, charts
                    // included, passes through Forms_ViewInitialized.
                    Forms.ViewInitialized += Forms_ViewInitialized;

                    Forms.Init(this, bundle);

                    //Xamarin.Auth initialization 
                    AuthenticationConfiguration.Init(this, bundle);

                    //UserDialogs
                    UserDialogs.Init(this);

                    //CurrentActivity
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);

                    SMFramework.Droid.SMF.Init();

                    FFImageLoading.Forms.Droid.CachedImageRenderer.Init(true);

                    // AppInitializer supplies the application instance; the cast yields null if it
                    // is of another type.
                    app = AppInitializer.Instance.Application as SellaNorApp;

                    IAppSettings appSettings = new AppSettings();


                    appSettings.LoadRootHierarchy = true;


                    // The data string is the deep-link URI of the launching intent; when there is
                    // none, the dashboard becomes the first page.
                    string dataString = Intent.DataString;
                    if (!string.IsNullOrEmpty(dataString))
                    {
                        
                        // SelectPermalinkPage receives the settings along with the URI, and the
                        // type it returns sets the default view model that appears when the app
                        // loads. Document, report and dashboard links also set IsRoot, and
                        // document links turn off ChargeDashboardInitPage. Any other type leaves
                        // the default unchanged.
                        switch (PermalinkHelper.SelectPermalinkPage(dataString, appSettings))
                        {
                            case PermalinkHelper.PageType.DOCUMENT:
                                appSettings.ChargeDashboardInitPage = false;
                                appSettings.IsRoot = true;
                                MenuOptions.SetDefaultVM<DocumentVM>();
                                break;
                            case PermalinkHelper.PageType.REPORT:
                                appSettings.IsRoot = true;
                                MenuOptions.SetDefaultVM<ReportsVM>();
                                break;
                            case PermalinkHelper.PageType.DASHBOARD:
                                appSettings.IsRoot = true;
                                MenuOptions.SetDefaultVM<DashboardVM>();
                                break;
                            case PermalinkHelper.PageType.ERROR:
                                MenuOptions.SetDefaultVM<ErrorVM>();
                                break;
                            // Alarms and point groups are pushed over the dashboard in OnPostResume.
                            case PermalinkHelper.PageType.ALARMS:
                            case PermalinkHelper.PageType.SIGNALS:
                                MenuOptions.SetDefaultVM<DashboardVM>();
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        MenuOptions.SetDefaultVM<DashboardVM>();
                    }


                    // Subscribed before LoadApplication so that the main page is captured when it
                    // is first presented; later navigation in OnPostResume, OnNewIntent and the
                    // permission handler goes through it.
                    app.MainPageIsPresented += (Page mainPage) =>
                    {
                        navigateSingleton  = mainPage as RootView;
                    };

                    MR.Gestures.Android.Settings.LicenseKey = "MR_GESTURES_LICENSE_KEY";

                    //Resolverino
                    var container = new SimpleContainer();
                    // IDevice and IJsonSerializer are registered for XLabs; the resolver is
                    // installed only if nothing has set one already.
                    container.Register<IDevice>(t => AndroidDevice.CurrentDevice);
                    container.Register<IJsonSerializer, JsonSerializer>();
                    try
                    {
                        if (!Resolver.IsSet)
                            Resolver.SetResolver(container.GetResolver());
                    }
                    catch (InvalidOperationException ex)
                    {
                        // Xamarin.Forms View Model Locator invokes this class and sets the resolver which product an invalide operation exception
                    }

                    // If either permission is missing, both are requested; the answer comes back
                    // through OnRequestPermissionsResult with REQUEST_CAMERA_AND_WRITE.
                    if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted
                        || ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.WriteExternalStorage }, REQUEST_CAMERA_AND_WRITE);
                    }

                    //Refractored PulltoRefresh

                    try
                    {
                        // Each plugin init is wrapped on its own so that one failure is logged
                        // without stopping the rest of setup.
                        PullToRefreshLayoutRenderer.Init();
                    }
                    catch (Exception ex)
                    {
                        AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.ERROR);
                    }

                    try
                    {
                        ZXing.Net.Mobile.Forms.Android.Platform.Init();
                    }
                    catch (Exception ex)
                    {
                        AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.ERROR);
                    }

                    try
                    {
                        // Logs how many Firebase apps are registered; if reading them throws, a
                        // Firebase-undefined line is logged instead.
                        AndroidFeatures.WriteLogStatic("MAIN-ACTIVITY Hay " + FirebaseApp.GetApps(Android.App.Application.Context).Count + " aplicaciones de firebase", CustomLogPriority.INFO);
                    }
                    catch (Exception e)
                    {
                        AndroidFeatures.WriteLogStatic("MAIN-ACTIVITY FIREBASE UNDEFINED", CustomLogPriority.INFO);
                    }

                    // The Forms app is loaded last, once the default view model, resolver and
                    // renderers are in place.
                    LoadApplication(app.Init());
                }

                _isInitialized = true;

            }
            catch (Exception e)
            {
                // Any setup exception is logged and swallowed, which leaves _isInitialized false.
                AndroidFeatures.WriteLogExceptionStatic(e, CustomLogPriority.ERROR);
            }
        }

        // Runs for every view Forms creates, but acts only on native Syncfusion charts. For each
        // native FastLineSeries whose Forms series is a FastLineSeriesWithMarker, it swaps the
        // native series for a FastLineSeriesWithMarkerRenderer and replays the Forms properties
        // that have already changed onto it. Other series are left as they are.
        private void Forms_ViewInitialized(object sender, ViewInitializedEventArgs e)
        {
            var nativeView = e.NativeView as Com.Syncfusion.Charts.SfChart;
            var view = e.View as Syncfusion.SfChart.XForms.SfChart;
            if (nativeView != null)
            {
                // Series[i] is removed then replaced at the same index, so Forms index i and
                // native index i keep matching.
                for (int i = 0; i < nativeView.Series.Count; i++)
                {
                    if (nativeView.Series[i] is Com.Syncfusion.Charts.FastLineSeries)
                    {
                        var element = view.Series[i] as FastLineSeriesWithMarker;
                        if (element != null)
                        {
                            var itemsOurCE = nativeView.Series[i].ItemsSource;


                            nativeView.Series.RemoveAt(i);
                            // Update here the native props with the formsView props

                            var exampleSeriesRenderer = new FastLineSeriesWithMarkerRenderer(element);
                            nativeView.Series.Insert(i, exampleSeriesRenderer);

                            foreach (var property in Syncfusion.SfChart.XForms.Droid.SfChartRenderer.GetPropertiesChanged(typeof(Syncfusion.SfChart.XForms.ChartSeries), view.Series[i]))
                                Syncfusion.SfChart.XForms.Droid.ChartSeriesMapping.OnFastLineSeriesPropertiesChanged(property, view.Series[i] as FastLineSeriesWithMarker, exampleSeriesRenderer);

                            // Links the Forms series to the new native renderer in place of the
                            // removed series.
                            Syncfusion.SfChart.XForms.Droid.SfChartRenderer.SetNativeObject(typeof(Syncfusion.SfChart.XForms.ChartSeries), view.Series[i] as FastLineSeriesWithMarker, exampleSeriesRenderer);

                        }
                    }
                }
            }
        }

        // ZXing gets the result first. Then, if camera permission is denied while the scan menu
        // option is selected, a message is shown with the value 2000, ChargeDashboardInitPage is
        // set and the app navigates to the dashboard. Any exception here is swallowed.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            var settings = new AppSettings();
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            try
            {
                bool itemScanVMactive = MenuOptions.OPTIONS[typeof(ScanVM)].IsSelected;

                // The single & evaluates both operands, and the block runs only when both are
                // true.
                if ((ApplicationContext.CheckSelfPermission(Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Denied) & itemScanVMactive)
                {
                    MessageHelper.ShowInformationMessage(AppResources.ShouldGrantCameraPermission, 2000);
                    settings.ChargeDashboardInitPage = true;
                    navigateSingleton.NavigateTo(MenuOptions.OPTIONS[typeof(DashboardVM)]);
                }

            }
            catch (Exception)
            {
            }
        }

        private void HandleAndroidException(object sender, RaiseThrowableEventArgs e)
        {
            // The throwable is in the event args, not the sender.
            AndroidFeatures.WriteLogExceptionStatic(e.Exception, CustomLogPriority.ERROR);
        }

        private void HandleExceptions(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is cast to Exception before it is logged.
            AndroidFeatures.WriteLogExceptionStatic((Exception)e.ExceptionObject, CustomLogPriority.ERROR);

        }

        //LANZADO CUANDO VIENE DE UNA NOTIFICACION
        protected override void OnNewIntent(Intent intent)
        {
            try
            {
                base.OnNewIntent(intent);
                // The new intent replaces Intent so that OnPostResume reads its data string, and
                // isFirstTime is reset so that this link is handled on the next resume.
                this.Intent = intent;
                isFirstTime = true;
                new AppSettings().LoadRootHierarchy = true;
            }
            catch (Exception e)
            {
                AndroidFeatures.WriteLogExceptionStatic(e, CustomLogPriority.ERROR);
            }

            // An intent whose extras hold a true Notificacion flag opens the notifications page at
            // once.
            if (intent.Extras != null)
            {
                if (intent.Extras.GetBoolean("Notificacion"))
                {
                    navigateSingleton.NavigateTo(MenuOptions.OPTIONS[typeof(NotificationsVM)]);
                }
            }
        }

        //LANZADO AL REANUDAR LA APP
        protected override void OnPostResume()
        {
            try
            {
                // Runs on every resume, but acts on the deep link only once per intent, as
                // isFirstTime guards it.
                base.OnPostResume();

                IAppSettings appSettings = new AppSettings();
                appSettings.LoadRootHierarchy = true;

                if (isFirstTime)
                {
                    // Cleared before navigating, so a navigation that throws is logged and not
                    // retried on the next resume.
                    isFirstTime = false;
                    string dataString = Intent.DataString;
                    if (!string.IsNullOrEmpty(dataString))
                    {
                        // Same classification as in OnCreate, but here the main page already
                        // exists, so the matching menu option is navigated to through
                        // navigateSingleton rather than set as a default.
                        switch (PermalinkHelper.SelectPermalinkPage(dataString, appSettings))
                        {
                            case PermalinkHelper.PageType.DOCUMENT:
                                appSettings.ChargeDashboardInitPage = false;
                                appSettings.IsRoot = true;
                                navigateSingleton.NavigateTo(MenuOptions.OPTIONS[typeof(DocumentVM)]);
                                break;
                            case PermalinkHelper.PageType.REPORT:
                                appSettings.IsRoot = true;
                                navigateSingleton.NavigateTo(MenuOptions.OPTIONS[typeof(ReportsVM)]);
                                break;
                            case PermalinkHelper.PageType.DASHBOARD:
                                appSettings.IsRoot = true;
                                navigateSingleton.NavigateTo(MenuOptions.OPTIONS[typeof(DashboardVM)]);

                                // Cleared after navigating, since RootView.NavigateTo sets it; the
                                // page starts once this call returns, so it opens the linked dashboard.
                                appSettings.ChargeDashboardInitPage = false;
                                break;
                            case PermalinkHelper.PageType.ERROR:
                                navigateSingleton.NavigateTo(MenuOptions.OPTIONS[typeof(ErrorVM)]);
                                break;
                            // Pushed over the main page as a scanned permalink is, keeping the
                            // flags PermalinkHelper set; like the cases above, nothing opens
                            // before the main page exists.
                            case PermalinkHelper.PageType.ALARMS:
                                // The menu is closed first, then the page is pushed through the
                                // framework navigator resolved from its container.
                                navigateSingleton.CloseMenu();
                                SMFramework.Bootstrapping.Bootstrapper.Container.Resolve<SMFramework.Navigation.INavigator>().PushAsync<AlarmsVM>();
                                break;
                            case PermalinkHelper.PageType.SIGNALS:
                                navigateSingleton.CloseMenu();
                                SMFramework.Bootstrapping.Bootstrapper.Container.Resolve<SMFramework.Navigation.INavigator>().PushAsync<SignalsVM>();
                                break;
                            default:
                                break;
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.ERROR);
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                // Any exception from base.OnDestroy is discarded.
                base.OnDestroy();
            }
            catch (Exception e)
            {
            }
        }
    }
}
