/*
 * Builds one dashboard cell, and chooses its content when the binding context is set: a tappable
 * button tile, an alarms list for leaf elements of hierarchy type 575, or a web view that shows a
 * document page. Every part binds to properties of the ElementoDashboard context, and each path
 * can set finishedLoading on that context. For the web view, WebView_Navigated either disposes the
 * timer or polls an injected isLoadedFunction until the page reports it is loaded or the timer
 * clears shouldCallIsLoaded. IsLoadedCallback then disables links. Online, it also polls a save
 * script so the page's SVG is stored locally; offline, it injects bundled scripts and centres the
 * SVG.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using BelroFen.Managers;
using BelroFen.ViewModels;
using BelroFen.Converters;
using BelroFen.Models;
using SellaNor.Enums;
using SellaNor.Enums.Dashboards;
using BelroFen.Services.Settings;
using XLabs.Forms;
using BelroFen.Helpers;
using XLabs.Ioc;
using BelroFen.Views;
using BelroFen.Platform;
using XLabs.Platform.Device;
using XLabs.Enums;

namespace BelroFen.Controls
{
	public class DashboardCellView : ViewCell
	{
		/// <summary>
		/// Used by saveDocumentMobileCallback, which stores the SVG first and then calls
		/// ChildsOnLocalDB for the same element.
		/// </summary>
		private DocumentManager documentManager = new DocumentManager ();
		private HierarchyManager _hierarchyManager = new HierarchyManager ();
		IAppSettings _appSettings = new AppSettings ();

		private CachedHybridWebView webView;
		private Image noDataImage;
		/// <summary>
		/// Keeps the isLoadedFunction loop in WebView_Navigated running; IsLoadedCallback or
		/// Timer_Elapsed clears it, whichever runs first.
		/// </summary>
		private bool shouldCallIsLoaded = true;

		/// <summary>
		/// Created with due time TIMEOUT_LOADING_DOCUMENT and period 0; its callback limits how
		/// long the loaded check polls.
		/// </summary>
		private Timer timer;
		/// <summary>
		/// Copied from the context in WebView_SizeChanged. The save callback and the offline branch
		/// of IsLoadedCallback read it from this field, not from the context.
		/// </summary>
		private NodeType type;
		private StackLayout wrapper;
		private IDevice device;
		/// <summary>
		/// Last orientation seen, so WebView_SizeChanged recentres only when the device's current
		/// orientation differs from it.
		/// </summary>
		private Orientation orientation;

		/// <summary>
		/// Only the empty wrapper is built here; OnBindingContextChanged adds the content once the
		/// element is known. The timer starts here, so the loading timeout counts from cell
		/// creation, not from navigation.
		/// </summary>
		public DashboardCellView ()
		{
			wrapper = new StackLayout {
				Padding = 0,
				Spacing = 0
			};

			device = Resolver.Resolve<IDevice> ();
			orientation = device.Orientation;
			TimerCallback timerCallback = Timer_Elapsed;
			timer = new Timer (timerCallback, "", DocumentView.TIMEOUT_LOADING_DOCUMENT, 0);
			View = wrapper;
		}

		/// <summary>
		/// Ends the polling loop in WebView_Navigated when the page has not reported that it is
		/// loaded before the timeout.
		/// </summary>
		private void Timer_Elapsed (object state)
		{
			shouldCallIsLoaded = false;
		}

		/// <summary>
		/// Places the icon and title between two transparent boxes, each bound to
		/// HeightWithoutTitleAndImageDividedBy2, so the icon and title sit centred vertically
		/// within Height. Tap and long press both run TapCommand; DownCommand and UpCommand are
		/// bound separately.
		/// </summary>
		private MR.Gestures.StackLayout ButtonElement ()
		{
			var label = new Label {
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = Color.White,
				StyleId = _appSettings.StyleIdNormal,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 50
			};
			label.SetBinding (Label.TextProperty, "Titulo");
			// Once the context is set, the bound HeightTitle replaces the fixed HeightRequest of
			// 50 above.
			label.SetBinding (VisualElement.HeightRequestProperty, "HeightTitle");

			MR.Gestures.StackLayout titleWrapper = new MR.Gestures.StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0
			};

			titleWrapper.Children.Add (label);

			titleWrapper.SetBinding (StackLayout.BackgroundColorProperty, "TitleBackgroundColor");
			titleWrapper.SetBinding (VisualElement.HeightRequestProperty, "HeightTitle");

			// DeviceHelper supplies both the image control and the property that its IconElement
			// binding targets.
			var image = DeviceHelper.GetImageObject();
			image.VerticalOptions = LayoutOptions.CenterAndExpand;
			image.HorizontalOptions = LayoutOptions.CenterAndExpand;
			image.BackgroundColor = Color.Transparent;
			image.SetBinding (DeviceHelper.GetImageSourceProperty(), "IconElement");


			MR.Gestures.StackLayout wrapperImg = new MR.Gestures.StackLayout {
				Padding = 0,
				Spacing = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			wrapperImg.Children.Add (image);

			wrapperImg.Children.Add (titleWrapper);

			wrapperImg.SetBinding (StackLayout.BackgroundColorProperty, "TitleBackgroundColor");



			var boxTop = new BoxView {
				BackgroundColor = Color.Transparent
			};
			var boxBottom = new BoxView {
				BackgroundColor = Color.Transparent
			};

			boxTop.SetBinding (VisualElement.HeightRequestProperty, "HeightWithoutTitleAndImageDividedBy2");
			boxBottom.SetBinding (VisualElement.HeightRequestProperty, "HeightWithoutTitleAndImageDividedBy2");

			var wrapper = new MR.Gestures.StackLayout {
				Padding = 0,
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand
			};

			wrapper.Children.Add (boxTop);
			wrapper.Children.Add (wrapperImg);
			wrapper.Children.Add (boxBottom);

			wrapper.SetBinding (StackLayout.BackgroundColorProperty, "TitleBackgroundColor");

			wrapper.SetBinding (MR.Gestures.StackLayout.TappedCommandProperty, "TapCommand");
			wrapper.SetBinding (MR.Gestures.StackLayout.LongPressedCommandProperty, "TapCommand");
			wrapper.SetBinding (MR.Gestures.StackLayout.DownCommandProperty, "DownCommand");
			wrapper.SetBinding (MR.Gestures.StackLayout.UpCommandProperty, "UpCommand");

			wrapper.SetBinding (VisualElement.HeightRequestProperty, "Height");
			image.SetBinding (VisualElement.HeightRequestProperty, "HeightImg");
			wrapperImg.SetBinding (VisualElement.HeightRequestProperty, "HeightWrapperImg");

			return wrapper;
		}

		/// <summary>
		/// Creates an AlarmsSubview with a new AlarmsVM for this element and stores that view model
		/// on the element as ViewModelAlarms. Loading starts on the main thread; finishedLoading is
		/// set only when the view model raises AlarmsFinishedLoading.
		/// </summary>
		private MR.Gestures.StackLayout AlarmViewer (ElementoDashboard viewModel)
		{
			var id_elem = viewModel.Id_Elemento_Jerarquia;
			var titulo = viewModel.Titulo;
			var heighWithoutTitle = viewModel.HeightWithoutTitle;

			var alarmsSubview = new AlarmsSubview ();
			var self = _appSettings;
			// Set to false before AlarmsVM is constructed with these same settings.
			_appSettings.ChargeAlarmsFromMenu = false;
			var layout = alarmsSubview.GetLayout (true, null, heighWithoutTitle);
			var vm = new AlarmsVM (self);
			vm.AlarmsFinishedLoading += Vm_AlarmsFinishedLoading;
			// The id is a string; Convert.ToInt32 returns 0 for null and throws on text that is
			// not an integer.
			vm.ReceiveParamSync (new IDAndName { Id = Convert.ToInt32 (id_elem), Name = titulo });
			alarmsSubview.setViewModel (vm);
			viewModel.ViewModelAlarms = vm;

			var titleLabel = GetTitleLabel ();

			titleLabel.SetBinding (MR.Gestures.StackLayout.TappedCommandProperty, "TapCommand");

			// A box 1 unit wide beside the alarms layout, with the same HeightWithoutTitle height.
			var box13 = new BoxView {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				WidthRequest = 1
			};

			var layout13 = new MR.Gestures.StackLayout {
				Padding = 0,
				Margin = 0,
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal
			};

			layout13.Children.Add (layout);
			layout13.Children.Add (box13);

			var layout100 = new MR.Gestures.StackLayout {
				Padding = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = 0,
				Spacing = 0
			};

			layout100.Children.Add (titleLabel);
			layout100.Children.Add (layout13);


			layout.SetBinding (VisualElement.HeightRequestProperty, "HeightWithoutTitle");
			layout13.SetBinding (VisualElement.HeightRequestProperty, "HeightWithoutTitle");
			box13.SetBinding (VisualElement.HeightRequestProperty, "HeightWithoutTitle");
			// The title and the body together fill Height, and the body parts each take
			// HeightWithoutTitle.
			layout100.SetBinding (VisualElement.HeightRequestProperty, "Height");

			Device.BeginInvokeOnMainThread (async () => {
				// rechargingModeOn is set through the type, so it is shared by all AlarmsVM
				// instances.
				AlarmsVM.rechargingModeOn = true;
				await vm.RechargeAlarms ();

			});
			return layout100;
		}

		/// <summary>
		/// Marks the bound element loaded once its alarms view model reports that loading has
		/// finished.
		/// </summary>
		void Vm_AlarmsFinishedLoading (object sender, EventArgs e)
		{
			var viewModel = (ElementoDashboard)BindingContext;
			viewModel.finishedLoading = true;
		}

		/// <summary>
		/// Creates the web view that shows the element's Url and a placeholder image.
		/// IsVisibleNoDataStack, inverted by the converter for the web view, shows exactly one of
		/// them. The web view is disabled, and taps are bound to TapCommand on the surrounding
		/// layout.
		/// </summary>
		private MR.Gestures.StackLayout DocumentViewer ()
		{
			noDataImage = new Image {
				Source = "explorarGrande",
			};

			webView = new CachedHybridWebView (new XLabs.Serialization.JsonNET.JsonSerializer ());
			// LoadFinished starts the loaded check in WebView_Navigated.
			webView.LoadFinished += WebView_Navigated;
			webView.HorizontalOptions = LayoutOptions.FillAndExpand;
			webView.VerticalOptions = LayoutOptions.FillAndExpand;
			webView.SetBinding (XLabs.Forms.Controls.HybridWebView.SourceProperty, "Url");
			webView.SetBinding (VisualElement.HeightRequestProperty, "HeightWithoutTitle");
			webView.IsEnabled = false;
			webView.SizeChanged += WebView_SizeChanged;
			// An empty argument means the page has no svg element, so SavingDocument is cleared.
			// A missing binding context or a non-SVG type means nothing is saved. Exceptions are
			// logged, not rethrown, and SavingDocument then stays true, so the polling loop calls again.
			webView.RegisterCallbackAsync ("saveDocumentMobileCallback", async (string _args) => {
				try {
					if (!string.IsNullOrEmpty (_args)) {
						string _svg = _args;
						var viewModel = (ElementoDashboard)BindingContext;
						if (viewModel != null) {
							if (WebPartHelper.IsDocumentSvg (type)) {
								string _idElem = viewModel.Id_Elemento_Jerarquia;
								Document document = new Document ();
								document.Id = _idElem;
								document.svg = _svg;
								// The document Id is the element's hierarchy id, so the stored SVG
								// is keyed by that element.
								await documentManager.SaveToDB (document);
								await _hierarchyManager.ChildsOnLocalDB (_idElem, DashboardVM.OfflineMode);
								viewModel.SavingDocument = false;
							}
						}
					} else if (BindingContext != null) {
						((ElementoDashboard)BindingContext).SavingDocument = false;
					}
				} catch (Exception ex) {
					DependencyService.Get<IPlatformFeatures> ().WriteLogException (ex, CustomLogPriority.Information);
				}
			});
			// Called by the isLoadedFunction that WebView_Navigated injects.
			webView.RegisterCallbackAsync ("isLoadedFunctionCallback", IsLoadedCallback);


			var titleLabel = GetTitleLabel ();


			MR.Gestures.StackLayout layout = new MR.Gestures.StackLayout {
				Spacing = 0,

				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			layout.Children.Add (titleLabel);
			layout.Children.Add (webView);
			layout.Children.Add (noDataImage);

			noDataImage.SetBinding (VisualElement.IsVisibleProperty, "IsVisibleNoDataStack");
			webView.SetBinding (VisualElement.IsVisibleProperty, "IsVisibleNoDataStack", converter : new BoolToOppositeBoolConverter ());
			layout.SetBinding (MR.Gestures.StackLayout.TappedCommandProperty, "TapCommand");
			layout.SetBinding (VisualElement.HeightRequestProperty, "Height");
			noDataImage.SetBinding (VisualElement.HeightRequestProperty, "HeightWithoutTitle");
			return layout;
		}

		/// <summary>
		/// Receives the result of the page's WebPartLoadController.isLoaded() as text.
		/// Convert.ToBoolean accepts "true" or "false" in any case, and a false result leaves the
		/// polling loop running.
		/// </summary>
		private void IsLoadedCallback (string _args)
		{
			Device.BeginInvokeOnMainThread (async () => {
				bool _return = Convert.ToBoolean (_args);
				DependencyService.Get<IPlatformFeatures> ().WriteLog ("documentID=" + ((ElementoDashboard)BindingContext).Id_Elemento_Jerarquia + "IsLoaded = " + _return.ToString (), CustomLogPriority.Information);
				if (_return) {
					// Ends the polling loop, and the timer is disposed because its timeout is no
					// longer needed.
					shouldCallIsLoaded = false;
					if (timer != null) {
						timer.Dispose ();
					}
					var viewModel = (ElementoDashboard)BindingContext;
					viewModel.finishedLoading = true;

					Device.BeginInvokeOnMainThread (async () => {
						// Online, the page's SVG is captured and saved. Offline, where
						// UpdateURLOffline set the Url, the bundled scripts are injected and the
						// SVG is centred.
						if (!DashboardVM.OfflineMode) {
							webView.CallJsFunction ("svgUtils.DisableLinks");

							// The injected saveDocumentMobile sends the outerHTML of the page's
							// first svg element, or an empty string when there is none, to
							// saveDocumentMobileCallback.
							var script = string.Format (@"function {0}(){{var e=document.getElementsByTagName(""svg"")[0];Native('{1}', e ? e.outerHTML : '');}}", "saveDocumentMobile", "saveDocumentMobileCallback");
							webView.InjectJavaScript (script);
							viewModel.SavingDocument = WebPartHelper.IsDocumentSvg (viewModel.IdTipoJeraquiaEnum);
							// SavingDocument is set only for SVG documents and is cleared by
							// saveDocumentMobileCallback after the SVG is stored or when the page
							// has no svg element. The script is called every 1500 ms until then.
							while (viewModel.SavingDocument) {
								await Task.Delay (1500);
								webView.CallJsFunction ("saveDocumentMobile");
							}
						} else if (WebPartHelper.IsDocumentSvg (type)) {
							// These five scripts are injected in this order before any svgUtils
							// function is called.
							webView.InjectJavaScript (DocumentView.LoadJavascriptFromResources ("BelroFen.Resources.Javascript.jsCommon.js"));
							webView.InjectJavaScript (DocumentView.LoadJavascriptFromResources ("BelroFen.Resources.Javascript.jsCommonLog.js"));
							webView.InjectJavaScript (DocumentView.LoadJavascriptFromResources ("BelroFen.Resources.Javascript.jsUtils.js"));
							webView.InjectJavaScript (DocumentView.LoadJavascriptFromResources ("BelroFen.Resources.Javascript.Log.js"));
							webView.InjectJavaScript (DocumentView.LoadJavascriptFromResources ("BelroFen.Resources.Javascript.jquery.min.1.11.3.js"));
							webView.CallJsFunction ("svgUtils.Center");
							webView.CallJsFunction ("svgUtils.DisableLinks");
						}
					});
				}
			});
		}

		/// <summary>
		/// A title strip with a fixed height of 15. The strip and its label are hidden and disabled
		/// together when TitleVisible is false.
		/// </summary>
		private MR.Gestures.StackLayout GetTitleLabel ()
		{
			var label = new Label {
				TextColor = Color.White,
				StyleId = _appSettings.StyleIdNormal,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			label.SetBinding (Label.TextProperty, "Titulo");
			label.SetBinding (VisualElement.IsEnabledProperty, "TitleVisible");
			label.SetBinding (VisualElement.IsVisibleProperty, "TitleVisible");

			var titleWrapper = new MR.Gestures.StackLayout {
				Padding = 0,
				Spacing = 0,
				HeightRequest = 15
			};

			titleWrapper.Children.Add (label);

			titleWrapper.SetBinding (StackLayout.BackgroundColorProperty, "TitleBackgroundColor");
			titleWrapper.SetBinding (VisualElement.IsVisibleProperty, "TitleVisible");
			titleWrapper.SetBinding (VisualElement.IsEnabledProperty, "TitleVisible");
			return titleWrapper;
		}

		/// <summary>
		/// Runs on every size change, but recentres only offline SVG documents whose device
		/// orientation has changed since the last check. The call runs on the main thread after a
		/// 250 ms wait.
		/// </summary>
		private void WebView_SizeChanged (object sender, EventArgs e)
		{
			try {
				if (((ElementoDashboard)BindingContext) != null) {
					// type is refreshed here from the context before the background task reads it.
					type = ((ElementoDashboard)BindingContext).IdTipoJeraquiaEnum;
					Task.Run (async () => {
						if (WebPartHelper.IsDocumentSvg (type) && orientation != device.Orientation && DashboardVM.OfflineMode) {
							orientation = device.Orientation;
							await Task.Delay (250);

							Device.BeginInvokeOnMainThread (() => {
								webView.CallJsFunction ("svgUtils.Center");
							});
						}
					});

				}

			} catch (Exception ex) {
				DependencyService.Get<IPlatformFeatures> ().WriteLogException (ex, CustomLogPriority.Error);
			}
		}

		/// <summary>
		/// Tests the cases in order: a Button widget, then a leaf element with hierarchy type 575
		/// (alarms), and otherwise a document view.
		/// </summary>
		protected override void OnBindingContextChanged ()
		{
			var viewModel = (ElementoDashboard)BindingContext;
			if (viewModel.TipoDocumentoEnum == WidgetType.Button) {
				var dashboardElement = this.ButtonElement ();
				this.wrapper.Children.Add (dashboardElement);
				// A button has no page to load, so the grid need not wait for it.
				viewModel.finishedLoading = true;
			} else if ((int)viewModel.IdTipoJeraquiaEnum == 575 && viewModel.EsHoja == true) {
				var dashboardElement = AlarmViewer(viewModel);
				this.wrapper.Children.Add (dashboardElement);
			} else {
				var dashboardElement = this.DocumentViewer ();
				// Must follow DocumentViewer, which assigns the webView field that is passed here.
				viewModel.setWebView (webView);

				if (DashboardVM.OfflineMode) {
					viewModel.UpdateURLOffline ();
				}
				this.wrapper.Children.Add (dashboardElement);
			}
			base.OnBindingContextChanged ();
		}

		/// <summary>
		/// Runs when the page finishes loading. If IsVersion21 reports true, the timer is only
		/// disposed and shouldCallIsLoaded stays set. Otherwise the method injects isLoadedFunction
		/// and calls it every 500 ms while shouldCallIsLoaded is true.
		/// </summary>
		private void WebView_Navigated (object sender, EventArgs e)
		{
			try {
				DependencyService.Get<IPlatformFeatures> ().WriteLog ("WebView_Navigated documentID=" + ((ElementoDashboard)BindingContext).Id_Elemento_Jerarquia, CustomLogPriority.Information);
				Device.BeginInvokeOnMainThread (async () => {
					bool isVersion21 = await VersionManager.IsVersion21 ();
					if (isVersion21) {
						DependencyService.Get<IPlatformFeatures> ().WriteLog ("ISVERSION21=TRUE WebView_Navigated documentID=" + ((ElementoDashboard)BindingContext).Id_Elemento_Jerarquia, CustomLogPriority.Information);
						if (timer != null) {
							timer.Dispose ();
						}
					} else {
						DependencyService.Get<IPlatformFeatures> ().WriteLog ("INJECTJSFUNCTION WebView_Navigated documentID=" + ((ElementoDashboard)BindingContext).Id_Elemento_Jerarquia, CustomLogPriority.Information);
						// The injected function passes the page's isLoaded() result to
						// isLoadedFunctionCallback, which IsLoadedCallback handles.
						var script = string.Format (@"function {0}(){{Native('{1}', WebPartLoadController.isLoaded());}}", "isLoadedFunction", "isLoadedFunctionCallback");
						webView.InjectJavaScript (script);
						// Example: if the page first reports that it is loaded on the third call,
						// IsLoadedCallback clears the flag and the loop stops after about 1.5 s.
						while (shouldCallIsLoaded) {
							DependencyService.Get<IPlatformFeatures> ().WriteLog ("WHILE !ISLOADEDISTRUE CALLJSFUNCTION WebView_Navigated documentID=" + ((ElementoDashboard)BindingContext).Id_Elemento_Jerarquia, CustomLogPriority.Information);
							webView.CallJsFunction ("isLoadedFunction");
							await Task.Delay (500);
						}
					}
				});

			} catch (Exception ex) {
				// This catch covers only the synchronous part of the method; exceptions thrown
				// inside the dispatched lambda are not caught here.
				DependencyService.Get<IPlatformFeatures> ().WriteLogException (ex, CustomLogPriority.Information);
			}
		}
	}
}
