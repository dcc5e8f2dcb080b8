/*
 * Walks the plant hierarchy from the menu's Explore page down to folders, assets, documents and
 * reports. It also checks how the document viewer talks to its web page: the page's script calls
 * into the app through named callbacks, and the app answers by running scripts that each
 * CachedHybridWebView records. The helpers build on each other: Explore signs in once per test,
 * Folder and Tap descend by row name, and ProcessOverview reaches the Plant drawing. Offline cases
 * store a drawing, stop the server and reopen it from local storage. UI actions run on the main
 * thread, and waits poll probes that give null until ready.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ActivityThread = Android.App.ActivityThread;
using BelroFen.Controls;
using BelroFen.Managers;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using FFImageLoading.Forms;
using BelroFen.Models;
using Newtonsoft.Json.Linq;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using SwipeDirection = Syncfusion.ListView.XForms.SwipeDirection;
using Xamarin.Forms;
using Xunit;

namespace BelroFen.Tests
{
    // The plant hierarchy, its documents, assets and reports, with the app started by the
    // launcher on demo's stored session against the server stand-in in-process (root nodes
    // Plant 10, Operations 14, Plant alarms 15, Equipment 17; under Plant the drawing "Process
    // overview" 11 and the report "Daily report" 13).
    public class DocumentsTests : TestApp
    {
        /// <summary>
        /// Set by Explore or by a test that signs in itself; it starts null in each test.
        /// </summary>
        RootView root;

        /// <summary>
        /// The page on top of the root's detail stack, read anew on each access.
        /// </summary>
        Page Current => ((NavigationPage)root.Detail).CurrentPage;

        // The menu's Explore page, once its nodes have come (HierarchyView is internal: its
        // pages are known by their view model).
        async Task<Page> Explore()
        {
            // Signs in only while no root exists, so repeated Explore calls in a test reuse the
            // session.
            root ??= await SignedIn();
            // Open is asked for a plain Page, and Loaded then waits on the page's view model
            // instead of its view type.
            await Open<Page>(root, typeof(HierarchyVM));
            return await Loaded();
        }

        // The hierarchy page on top, once its nodes have come.
        Task<Page> Loaded() =>
            Until(() => Current.BindingContext is HierarchyVM vm && vm.Hierarchies != null && !vm.IsRunningActivity ? Current : null);

        /// <summary>
        /// Node names in Hierarchies order; a node's row index is its position here.
        /// </summary>
        static string[] Names(Page page) => ((HierarchyVM)page.BindingContext).Hierarchies.Select(h => h.Nombre).ToArray();

        static SfListView List(Page page) => Tree(page).OfType<SfListView>().First();

        static int Row(Page page, string name) => Array.IndexOf(Names(page), name);

        // Taps the named row of the hierarchy page on top and returns the page it opens.
        async Task<T> Tap<T>(string name) where T : Page
        {
            // The page is captured before the tap, so the wait can tell when a new page has been
            // pushed.
            var page = Current;
            await Device.InvokeOnMainThreadAsync(() => List(page).RaiseItemTapped(Row(page, name)));
            // Gives null while the old page is on top or the new one isn't a T, so the wait goes
            // on instead of failing at once.
            return await Until(() => Current != page ? Current as T : null);
        }

        // Opens the named folder or asset of the hierarchy page on top.
        async Task<Page> Folder(string name)
        {
            // Tap<Page> takes any page, but Loaded then requires a HierarchyVM with nodes, so this
            // suits only folders and assets.
            await Tap<Page>(name);
            return await Loaded();
        }

        // Plant → Process overview, once its page is loaded in the web view.
        async Task<DocumentView> ProcessOverview()
        {
            await Explore();
            await Folder("Plant");
            var page = await Tap<DocumentView>("Process overview");
            // A set DocumentUrl with no activity running means the viewer has its address,
            // including its web token.
            return await Until(() => page.BindingContext is DocumentVM vm && vm.DocumentUrl != null && !vm.IsRunningActivity ? page : null);
        }

        /// <summary>
        /// Single: a document page holds one web view, and finding more than one throws.
        /// </summary>
        static CachedHybridWebView Web(Page page) => Tree(page).OfType<CachedHybridWebView>().Single();

        // The page's script calling the app (its callbacks are registered once the app has
        // checked the server).
        static Task<CachedHybridWebView> Native(Page page, string name, string data) =>
            Until(() => Web(page).InvokeCallback(name, data) ? Web(page) : null);

        // Waits until a document has been stored for offline use.
        static async Task Stored(string id)
        {
            // Polls the local store up to 300 times 100 ms apart, about 30 seconds, and returns
            // without error if the document never appears.
            for (int i = 0; i < 300 && await new DocumentManager().GetDocumentAsync(id) == null; i++)
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// The newest pending dialog, so a prompt opened after earlier dialogs is the one answered.
        /// </summary>
        static Task<PendingDialog> Asked() => Until(() => UserDialogs.Instance.Dialogs.LastOrDefault());

        static Task Activate(ToolbarItem item) => Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)item).Activate());

        // Once the page has been told to run a script.
        static Task<CachedHybridWebView> Ran(CachedHybridWebView web, string script) =>
            Until(() => web.Scripts.Contains(script) ? web : null);

        [Fact]
        public async Task ExploreListsTheRootNodesAndBackGoesToTheMainPage()
        {
            var page = await Explore();

            // Both the view model's nodes and the list's display items must hold the four root
            // nodes.
            Assert.Equal(new[] { "Plant", "Operations", "Plant alarms", "Equipment" }, Names(page));
            Assert.Equal(4, List(page).DataSource.DisplayItems.Count);

            await Device.InvokeOnMainThreadAsync(() => ActivityThread.Current.OnBackPressed());
            // Back on Explore swaps MainPage for a new RootView, so the probe waits for a page
            // other than the old root.
            Assert.IsType<RootView>(await Until(() => Application.Current.MainPage != root ? Application.Current.MainPage : null));
        }

        [Fact]
        public async Task TheToolbarTogglesThumbnailsThatShowTheServersPreviewOfAGraph()
        {
            await Explore();
            var plant = await Folder("Plant");
            var vm = (HierarchyVM)plant.BindingContext;

            // Toolbar item 0 toggles between list and thumbnail mode and stores the choice in
            // settings.
            await Activate(plant.ToolbarItems[0]);

            Assert.True(new AppSettings().ThumbnailModeOn);
            // Thumbnail mode hides the list view and shows the grid, with the toggle's icon set to
            // modoLista.
            Assert.Equal((false, true, "modoLista"), (vm.IsVisibleListModeView, vm.IsVisibleThumbnailModeView, vm.ChangeViewModeIcon));
            var thumbnails = await Until(() =>
            {
                // Collects every CachedImage under the single ExtendedGrid's children; five images
                // means the grid is filled.
                var images = Tree(plant).OfType<ExtendedGrid>().Single().Children.SelectMany(Tree).OfType<CachedImage>().ToList();
                return images.Count == 5 ? images.Select(i => (i.Source as UriImageSource)?.Uri.AbsolutePath).ToList() : null;
            });
            // Thumbnails follow the node rows, so Flow trend's image is found by its row; its path
            // carries the node id 12.
            Assert.Equal("/Content/DOCUMENTOS/Graphs/Temp/12_320.png", thumbnails[Row(plant, "Flow trend")]);

            // Activating the toggle again returns to list mode.
            await Activate(plant.ToolbarItems[0]);
            Assert.Equal((true, false), (vm.IsVisibleListModeView, vm.IsVisibleThumbnailModeView));
        }

        [Fact]
        public async Task AnAssetsTreeOpensLevelByLevelAndASwipeShowsAnAssetsSignals()
        {
            await Explore();
            // Each Folder call pushes the next level: Equipment lists its two assets, and Pump P-1
            // lists its one part.
            Assert.Equal(new[] { "Pump P-1", "Tank T-1" }, Names(await Folder("Equipment")));
            var parts = await Folder("Pump P-1");
            Assert.Equal(new[] { "Motor M-1" }, Names(parts));

            // A left swipe on Motor M-1 opens its signals instead of descending another level.
            await Device.InvokeOnMainThreadAsync(() => List(parts).Swipe(0, SwipeDirection.Left, 120));
            var signals = await Until(() => (Current as SignalsView)?.BindingContext as SignalsVM);

            // The signals arrive after the page does, so the first one is awaited before Single
            // checks that there is only one.
            Assert.Equal("TT-102", (await Until(() => signals.Signals.FirstOrDefault())).signal.PID);
            Assert.Single(signals.Signals);
        }

        [Fact]
        public async Task ADocumentLoadsItsViewerWithAFreshWebToken()
        {
            var page = await ProcessOverview();
            var url = ((DocumentVM)page.BindingContext).DocumentUrl;

            // The viewer address carries the document id 11 and a web token in st; the OK status
            // below shows the server accepts that token.
            Assert.StartsWith(SellaNorServer.Server.Address(server) + "/Synoptic/Viewer/Index?Id=11&st=", url);
            Assert.Equal(new Uri(url), Web(page).Source);
            Assert.Equal(HttpStatusCode.OK, (await new HttpClient().GetAsync(url)).StatusCode);
            Assert.Equal("Process overview", page.Title);
        }

        [Fact]
        public async Task ALinkToAGraphChangesTheTitleAndALinkToAReportOpensIt()
        {
            var page = await ProcessOverview();

            // Node 12, Flow trend, keeps the same page on top and changes only its title.
            await Native(page, "getDocumentMobileCallback", "{\"Id\":12,\"Name\":\"Flow trend\",\"TypeId\":571,\"Leaf\":true}");
            await Until(() => page.Title == "Flow trend" ? page : null);
            Assert.Same(page, Current);

            // Node 13, Daily report, pushes a ReportsView titled with the report's name.
            await Native(page, "getDocumentMobileCallback", "{\"Id\":13,\"Name\":\"Daily report\",\"TypeId\":578,\"Leaf\":true}");
            var report = await Until(() => Current as ReportsView);
            Assert.Equal("Daily report", ((ReportsVM)report.BindingContext).Title);
        }

        [Fact]
        public async Task ASavedDrawingIsShownOffline()
        {
            const string svg = "<svg width=\"100\" height=\"50\"><text>FT-101</text></svg>";
            var page = await ProcessOverview();

            // The page reports it has loaded; the app then asks it for its drawing.
            var web = await Native(page, "isLoadedFunctionCallback", "true");
            // The app sends saveDocumentMobile(); only after the loaded callback; the svg is
            // answered after that script has run.
            await Ran(web, "saveDocumentMobile();");
            await Native(page, "saveDocumentMobileCallback", svg);
            await Stored("11");

            // With the server stopped, the app is offline for the rest of the test.
            await server.StopAsync();
            // Back returns to Plant, whose reload then finds the server gone.
            await Device.InvokeOnMainThreadAsync(() => ActivityThread.Current.OnBackPressed());
            var plant = (HierarchyVM)(await Loaded()).BindingContext;
            // Once the page has found itself offline, it marks the stored drawing as one to enter.
            await Until(() => plant.NetworkStatusOffline ? plant.Hierarchies.FirstOrDefault(h => h.Nombre == "Process overview" && h.ChildsOnLocalDB) : null);
            var offline = await Tap<DocumentView>("Process overview");

            // Offline, the web view's Content holds the stored svg.
            Assert.Contains("<text>FT-101</text>", await Until(() => Web(offline).Content));
            Assert.True(((DocumentVM)offline.BindingContext).NetworkStatusOffline);
        }

        [Fact]
        public async Task AViewerStopsAskingWhetherItsPageHasLoadedOnceItHas()
        {
            var page = await ProcessOverview();
            var web = await Native(page, "isLoadedFunctionCallback", "true");
            await Ran(web, "saveDocumentMobile();");
            // Reads the recorded scripts on the main thread and counts the "has it loaded" polls.
            Func<Task<int>> asked = () => Device.InvokeOnMainThreadAsync(() => web.Scripts.Count(s => s == "isLoadedFunction();"));
            var before = await asked();

            // After 1.5 seconds, any further polls would have raised the count.
            await Task.Delay(1500);
            Assert.Equal(before, await asked());
        }

        [Fact]
        public async Task AReportIsDownloadedAndPagedInThePdfViewer()
        {
            root = await SignedIn();
            // A stored session keeps the web token its login was given.
            var client = new HttpClient();
            // Asks the server for a web token with the stored bearer token; the reply is a JSON
            // string, so its quotes are trimmed before it is stored as TokenWeb.
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + new AppSettings().Token);
            new AppSettings { TokenWeb = (await client.GetStringAsync(SellaNorServer.Server.Address(server) + "/api/Authorization/Token")).Trim('"') };
            await Explore();
            await Folder("Plant");

            var report = await Tap<ReportsView>("Daily report");
            // Two pages in the viewer means the download finished and the PDF opened.
            await Until(() => report.pdfViewer.PageCount == 2 ? report : null);

            // The report is saved in the personal folder as Report plus its node id 13.
            Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Report13.pdf")));
            // The header: page entry, "/", page count, previous, next.
            var header = Tree(report).OfType<StackLayout>().Single(l => l.Children.FirstOrDefault() is Entry).Children;
            var (shown, total, next) = ((Entry)header[0], (Label)header[2], (Button)header[4]);
            Assert.Equal(("1", "2"), (shown.Text, total.Text));
            // Next moves the page entry from 1 to 2.
            await Device.InvokeOnMainThreadAsync(() => next.SendClicked());
            Assert.Equal("2", shown.Text);
        }

        [Fact]
        public async Task SearchingDocumentsListsTheMatchingNodesThatOpenOnTap()
        {
            root = await SignedIn();
            var search = await Open<SearchView>(root, typeof(SearchVM));
            // Children[1] is the documents tab; it is made current before the search text is
            // typed.
            var documents = search.Children[1];
            await Device.InvokeOnMainThreadAsync(() =>
            {
                search.CurrentPage = documents;
                Tree(documents).OfType<SearchBar>().Single().Text = "pump";
            });

            // The ListView is looked up before any results come; its visibility is checked once
            // they have.
            var results = Tree(documents).OfType<Xamarin.Forms.ListView>().Single();
            var found = await Until(() => ((SearchVM)search.BindingContext).SearchResultsHierarchy?.Count > 0 ? ((SearchVM)search.BindingContext).SearchResultsHierarchy : null);
            Assert.Equal(new[] { "Pumping station", "Pumping overview" }, found.Select(h => h.Nombre));
            Assert.True(results.IsVisible);

            // Selecting a result opens it: Pumping station opens as a signals page titled with its
            // name.
            await Device.InvokeOnMainThreadAsync(() => results.SelectedItem = found[0]);
            Assert.Equal("Pumping station", (await Until(() => Current as SignalsView)).Title);
        }

        [Fact]
        public async Task PullingTheHierarchyReloadsItsNodes()
        {
            var page = await Explore();
            var vm = (HierarchyVM)page.BindingContext;
            // The old node list is kept, so the wait can see the pull replace it with a new
            // instance.
            var (before, pull) = (vm.Hierarchies, Tree(page).OfType<SfPullToRefresh>().Single());

            Assert.True(await Device.InvokeOnMainThreadAsync(pull.Pull));

            // Waits for both a new Hierarchies instance and the end of the refresh; the names must
            // match the old ones, since the data is unchanged.
            await Until(() => vm.Hierarchies != before && !pull.IsRefreshing ? vm : null);
            Assert.Equal(Names(page), before.Select(h => h.Nombre));
        }

        [Fact]
        public async Task AWebPartsParametersAreTypedOrPickedAndSentToThePage()
        {
            var page = await ProcessOverview();
            // The page sends tag first and limit second, so section 0 is filled from the signal
            // search and section 1 by a typed prompt.
            var web = await Native(page, "sendParametersMobileCallback", "[{'ID':'tag','Type':1,'isRequired':true},{'ID':'limit','Type':0}]");
            var form = await Until(() => Current as ParamsWebPartView);
            var sections = Tree(form).OfType<TableView>().Single().Root;
            // Taps the first row of a section through that row's single tap recognizer.
            Task TapRow(int section) => Device.InvokeOnMainThreadAsync(() =>
            {
                var row = ((ViewCell)sections[section][0]).View;
                row.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(row);
            });

            await TapRow(1);
            var prompt = await Asked();
            await Device.InvokeOnMainThreadAsync(() => prompt.Answer(true, "80"));
            await TapRow(0);
            var search = await Until(() => Current as SignalsSearchView);
            await Device.InvokeOnMainThreadAsync(() => ((SearchVM)search.BindingContext).SearchText = "LT-104");
            var found = await Until(() => Tree(search).OfType<SfListView>().FirstOrDefault(l => l.AutomationId == "list" && l.DataSource.DisplayItems.Count == 1));
            await Device.InvokeOnMainThreadAsync(() => found.RaiseItemTapped(0));
            await Activate(search.ToolbarItems[0]);
            await Until(() => Current == form ? form : null);
            // The form's toolbar item 0 sends the values to the page.
            await Activate(form.ToolbarItems[0]);

            var call = await Until(() => web.Scripts.LastOrDefault(s => s.StartsWith("replace_params_JSON(")));
            // The slice [20..^2] strips "replace_params_JSON(" (20 characters) and the closing
            // ");". What remains is a JSON string literal whose text is itself the parameter
            // array, so it is parsed twice.
            Assert.Equal(new[] { "LT-104", "80" }, JArray.Parse((string)JToken.Parse(call[20..^2])).Select(p => (string)p["Value"]));
            // Saving the drawing for offline use starts again.
            await Ran(web, "saveDocumentMobile();");
        }

        [Fact]
        public async Task AnOperationButtonSendsATypedNumberOrTheChosenKey()
        {
            var page = await ProcessOverview();

            // This button asks for a typed value with a number keyboard and sends the text back
            // through sendOperationButtonResult.
            var web = await Native(page, "openOperationButtonCallback", "{'Type':0,'valueKeyboard':'5'}");
            var prompt = await Asked();
            Assert.Equal(InputType.Number, prompt.InputType);
            await Device.InvokeOnMainThreadAsync(() => prompt.Answer(true, "7.5"));
            await Ran(web, "sendOperationButtonResult(\"7.5\");");

            // The picker offers the combobox's labels, and the page gets back the chosen label's
            // key: "0" for Closed.
            await Native(page, "openOperationButtonCallback", "{'Type':1,'valueCombobox':{'1':'Open','0':'Closed'}}");
            // Only an open picker matches, so SingleOrDefault finds the one this button raised.
            var combo = await Until(() => Tree(page).OfType<SfPicker>().SingleOrDefault(p => p.IsOpen));
            Assert.Equal(new[] { "Open", "Closed" }, combo.ItemsSource.Cast<string>());
            await Device.InvokeOnMainThreadAsync(() => combo.Pick("Closed"));
            await Ran(web, "sendOperationButtonResult(\"0\");");
        }

        [Fact]
        public async Task AHomeDrawingTileLoadsItsViewerAndIsKeptForOffline()
        {
            root = await LoggedIn("demo");
            // The drawing "Process overview" (11) is a tile of the home page.
            var web = await Until(() => Tree(Current).OfType<CachedHybridWebView>().LastOrDefault(w => (w.BindingContext as ElementoDashboard)?.Id_Elemento_Jerarquia == "11"));
            // A set source means the tile has built its viewer address; it must carry id 11 and a
            // token the server accepts.
            var url = await Until(() => web.Source?.AbsoluteUri);
            Assert.StartsWith(SellaNorServer.Server.Address(server) + "/Synoptic/Viewer/Index?Id=11&st=", url);
            Assert.Equal(HttpStatusCode.OK, (await new HttpClient().GetAsync(url)).StatusCode);

            // The callback is retried until the page's callbacks exist; then the app asks for the
            // drawing.
            await Until(() => web.InvokeCallback("isLoadedFunctionCallback", "true") ? web : null);
            await Ran(web, "saveDocumentMobile();");
            // The tile's drawing is stored under id 11, just as the document page's is.
            web.InvokeCallback("saveDocumentMobileCallback", "<svg><text>LT-104</text></svg>");
            await Stored("11");

            // Offline, the home page shows the kept drawing.
            await server.StopAsync();
            await Open<DashboardView>(root, typeof(DashboardVM));
            // Reopened offline, the home page builds new web views, and one other than the first,
            // holding content, shows the kept drawing.
            var offline = await Until(() => Tree(Current).OfType<CachedHybridWebView>().LastOrDefault(w => w != web && w.Content != null));
            Assert.Contains("<text>LT-104</text>", offline.Content);
        }

        [Fact]
        public async Task AHomeDrawingPageWithNoSvgIsNoLongerAskedForIt()
        {
            root = await LoggedIn("demo");
            var web = await Until(() => Tree(Current).OfType<CachedHybridWebView>().LastOrDefault(w => (w.BindingContext as ElementoDashboard)?.Id_Elemento_Jerarquia == "11"));
            await Until(() => web.InvokeCallback("isLoadedFunctionCallback", "true") ? web : null);
            await Ran(web, "saveDocumentMobile();");
            // The page has no svg element, so its script answers with an empty text.
            web.InvokeCallback("saveDocumentMobileCallback", "");
            // The first 2 seconds let any request already due arrive; no more
            // saveDocumentMobile(); runs may follow in the next 3.5 seconds.
            await Task.Delay(2000);
            var asked = web.Scripts.Count(s => s == "saveDocumentMobile();");
            await Task.Delay(3500);
            Assert.Equal(asked, web.Scripts.Count(s => s == "saveDocumentMobile();"));
        }
    }
}
