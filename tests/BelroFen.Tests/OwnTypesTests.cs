/*
 * Checks the app's own helpers with no server. Permalinks are turned into a page type, and the
 * flags that choice writes into AppSettings are asserted. Also covered are the URL-safe base64
 * decoding of scanned ids, notification status texts, the hierarchy's document filter and viewer
 * URLs, and hierarchy navigation, which is captured by a recording navigator. The settings object
 * is the state that a helper call and the asserts after it share. VersionManager.ActualVersion is
 * static, so the one test that sets it puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BelroFen.Helpers;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using BelroFen.Views;
using SellaNor.Enums;
using SellaNor.WebAPI.Basic.DTOs.InfoRequest;
using SMFramework.Navigation;
using SMFramework.ViewModels;
using Xamarin.Forms;
using Xunit;
using PageType = BelroFen.Helpers.PermalinkHelper.PageType;

namespace BelroFen.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own settings object and
    /// its own HOME folder from the constructor.
    /// </summary>
    public class OwnTypesTests
    {
        // Each test keeps its settings file in a fresh personal folder.
        readonly AppSettings settings;

        public OwnTypesTests()
        {
            // This runs before AppSettings is created, so the settings built below resolve their
            // personal folder to the new, empty directory and not to one another test has written.
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory().FullName);
            Forms.Init(null, null);
            settings = new AppSettings();
        }

        PageType Open(string kind, string id = "31") =>
            PermalinkHelper.SelectPermalinkPage("sellanor://elements?id=" + id + "&page=" + kind, settings);

        /// <summary>
        /// A null key gives null, so theory rows with no button text compare against null instead
        /// of failing a resource lookup.
        /// </summary>
        static string Text(string key) => key == null ? null : AppResources.ResourceManager.GetString(key);

        // Records what the hierarchy asks to open.
        class RecordingNavigator : INavigator
        {
            /// <summary>
            /// One entry per parameterised push, in call order: the view model type and the
            /// parameter it was given.
            /// </summary>
            public readonly List<(Type Page, object Parameter)> Pushed = new List<(Type, object)>();

            /// <summary>
            /// The hierarchy code under test is expected to use only the parameterised push, so
            /// this overload throws and a path that takes it fails the test.
            /// </summary>
            public Task<TViewModel> PushAsync<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : BaseViewModel =>
                throw new NotSupportedException();

            /// <summary>
            /// This records the generic type, not the passed instance, and ignores the view model
            /// argument. It completes at once, so no page is built.
            /// </summary>
            public Task PushAsyncWithParameter<TViewModel>(object parameter, TViewModel viewModel = null) where TViewModel : BaseViewModel
            {
                Pushed.Add((typeof(TViewModel), parameter));
                return Task.CompletedTask;
            }

            /// <summary>
            /// Popping has no effect on the recorded pushes.
            /// </summary>
            public Task PopAsync() => Task.CompletedTask;
        }

        [Fact]
        public void GraphPermalinkOpensADocumentByGraphId()
        {
            // The "trendchart" kind opens the document page, keeps the id as given and marks the
            // parameter as a graph id.
            Assert.Equal(PageType.DOCUMENT, Open("trendchart"));
            Assert.Equal("31", settings.PermalinkParameterID);
            Assert.True(settings.PermalinkParameterIsGraph);
        }

        [Fact]
        public void SynopticPermalinkOpensARootDocumentByNode()
        {
            // The flags are first set to the opposite of what the synoptic link must leave, so the
            // asserts prove the link sets them.
            settings.PermalinkParameterIsGraph = true;
            settings.IsRoot = false;

            Assert.Equal(PageType.DOCUMENT, Open("synopthic"));
            Assert.False(settings.PermalinkParameterIsGraph);
            Assert.True(settings.IsRoot);
        }

        [Fact]
        public void AlarmsSignalsAndDashboardPermalinksLeaveTheirMenuMode()
        {
            // The three links run in order against one settings object. Each link clears its own
            // flag, and the flag checked next is true at that point; for example, ChargeFavorites
            // is true after "alarms" and is cleared by "pointsgroup".
            settings.ChargeAlarmsFromMenu = true;

            Assert.Equal(PageType.ALARMS, Open("alarms"));
            Assert.False(settings.ChargeAlarmsFromMenu);
            Assert.True(settings.ChargeFavorites);

            Assert.Equal(PageType.SIGNALS, Open("pointsgroup"));
            Assert.False(settings.ChargeFavorites);
            Assert.True(settings.ChargeDashboardInitPage);

            Assert.Equal(PageType.DASHBOARD, Open("dashboards"));
            Assert.False(settings.ChargeDashboardInitPage);
        }

        [Fact]
        public void UnknownKindIsAnErrorAndKeepsTheId()
        {
            // The capital D makes the kind unknown, so kind matching is case-sensitive. The id 5
            // is still stored, and unlike "dashboards" the link leaves ChargeDashboardInitPage
            // true.
            Assert.Equal(PageType.ERROR, Open("Dashboards", "5"));
            Assert.Equal("5", settings.PermalinkParameterID);
            Assert.True(settings.ChargeDashboardInitPage);
        }

        [Fact]
        public void LinkWithoutQueryIsAnErrorThatKeepsTheStoredIdAndOneWithoutIdClearsIt()
        {
            // A known id is stored first so the next call can show it survives.
            settings.PermalinkParameterID = "99";

            // A link without a query string gives ERROR and leaves the stored id untouched.
            Assert.Equal(PageType.ERROR, PermalinkHelper.SelectPermalinkPage("sellanor://elements", settings));
            Assert.Equal("99", settings.PermalinkParameterID);

            // An id that is present but empty also gives ERROR, yet it overwrites the stored id
            // with the empty string.
            Assert.Equal(PageType.ERROR, Open("dashboards", ""));
            Assert.Equal("", settings.PermalinkParameterID);
            Assert.True(settings.ChargeDashboardInitPage);
        }

        [Fact]
        public void QrIdIsUrlSafeBase64WithTildeOrDotPadding()
        {
            // "7>?|x" is "Nz4/fHg=" in base64.
            Assert.Equal("7>?|x", ScanView.Base64ToString("Nz4_fHg~"));
            // Against the standard form in the comment above, '_' stands where base64 has '/', and
            // either '~' or '.' stands where it has '=' padding. Both padded variants decode to
            // the same text.
            Assert.Equal("7>?|x", ScanView.Base64ToString("Nz4_fHg."));
        }

        [Fact]
        public void EachReadableLabelNamesAPageKeyThePermalinkAccepts()
        {
            // Reports are left out: their page depends on the platform's PDF support.
            var pages = new Dictionary<NodeType, PageType>
            {
                { NodeType.PuntosAgrupados, PageType.SIGNALS }, { NodeType.VisualizacionAlarmas, PageType.ALARMS },
                { NodeType.Dashboard, PageType.DASHBOARD }, { NodeType.Diagrama, PageType.DOCUMENT },
                { NodeType.GraficaAgrupados, PageType.DOCUMENT }, { NodeType.GraficaComparacion, PageType.DOCUMENT },
                { NodeType.GraficaCorrelacion, PageType.DOCUMENT }, { NodeType.GraficaPrediccion, PageType.DOCUMENT },
                { NodeType.GraficaPuntos, PageType.DOCUMENT }, { NodeType.GraficaTendencia, PageType.DOCUMENT },
                { NodeType.Mapa, PageType.DOCUMENT }, { NodeType.Sinoptico, PageType.DOCUMENT },
            };

            // Round trip: the node type becomes a readable label, the label becomes the kind
            // string, and that kind goes into a permalink whose page must match the table.
            foreach (var page in pages)
            {
                string label = PermalinkHelper.ConvertTipoAgrupacionEnumToReadableText(page.Key);
                string kind = PermalinkHelper.ConvertFromReadableTextToTipoAgrupacionString(label);
                // The node type sits in both tuples, so a failed assert names the node type that
                // broke.
                Assert.Equal((page.Key, page.Value), (page.Key, Open(kind)));
            }
        }

        [Theory]
        [InlineData(NotificationType.ENVIADO, "NotifStatusSent", "Recognize", "ic_reconocer_white_24dp")]
        [InlineData(NotificationType.ENTREGADO, "NotifStatusDelivered", "Recognize", "ic_reconocer_white_24dp")]
        [InlineData(NotificationType.LEIDO, "NotifStatusRead", "Recognize", "ic_reconocer_white_24dp")]
        [InlineData(NotificationType.RECONOCIDO, "NotifStatusRecognize", "RecognizedNotification", "ic_reconocido_white_24dp")]
        [InlineData((NotificationType)9, "Undefined", null, null)]
        public void NotificationDetailsShowTheStatusAndRecognizeButton(NotificationType status, string text, string button, string image)
        {
            // SetStatus reads only the integer status and returns the status text, button text and
            // button image for the details screen.
            NotificationStatus shown = NotificationManager.SetStatus(new Notification { Status = (int)status });

            // The last theory row uses a number no other row uses. Its text then comes from the
            // "Undefined" resource key, and the button has neither text nor image.
            Assert.Equal(Text(text), shown.Status);
            Assert.Equal(Text(button), shown.TextRecognizeButton);
            Assert.Equal(image, shown.ImageRecognizeButton);
        }

        [Fact]
        public void NotificationRowOffersTheNextActionAndStaysBoldUntilRead()
        {
            // The row's text, next-action text and font are computed from Status each time it is
            // read, so changing Status below changes all three.
            var row = new Notification { Status = (int)NotificationType.ENTREGADO };
            Assert.Equal((Text("NotifStatusDelivered"), Text("NotifStatusReadAction"), FontAttributes.Bold),
                (row.StatusDescripcion, row.StatusDescripcionAction, row.DescripcionFontAttributes));

            // Once read, the row drops to normal weight and offers the recognize action.
            row.Status = (int)NotificationType.LEIDO;
            Assert.Equal((Text("NotifStatusRead"), Text("NotifStatusRecognizeAction"), FontAttributes.None),
                (row.StatusDescripcion, row.StatusDescripcionAction, row.DescripcionFontAttributes));

            // A recognized row's action text is the same as its status text.
            row.Status = (int)NotificationType.RECONOCIDO;
            Assert.Equal((Text("NotifStatusRecognize"), Text("NotifStatusRecognize"), FontAttributes.None),
                (row.StatusDescripcion, row.StatusDescripcionAction, row.DescripcionFontAttributes));

            // An unknown status gives the literal text "Undefined", not a resource lookup, with an
            // empty action, and the row stays bold.
            row.Status = -1;
            Assert.Equal(("Undefined", "", FontAttributes.Bold),
                (row.StatusDescripcion, row.StatusDescripcionAction, row.DescripcionFontAttributes));
        }

        [Fact]
        public void HierarchyKeepsFoldersSignalGroupsAssetsAndDocumentsButNotDataFiles()
        {
            // Folders, signal groups, assets and SVG documents pass the hierarchy filter, while
            // data files are rejected.
            Assert.True(WebPartHelper.IsDocumentValid(NodeType.NodoTipoDocCarpeta));
            Assert.True(WebPartHelper.IsDocumentValid(NodeType.Signal_Agrupation));
            Assert.True(WebPartHelper.IsDocumentValid(NodeType.Leaf_type_Asset));
            Assert.True(WebPartHelper.IsDocumentValid(NodeType.NodeTipoDocSvg));
            Assert.False(WebPartHelper.IsDocumentValid(NodeType.NodoTipoDocFicheroDatos));
        }

        [Fact]
        public void DocumentUrlIsItsViewerOnTheWebSchemeAndPort()
        {
            // The host is taken from the given URL, while the scheme and port come from the web
            // info. Here https becomes http and ":5080" is appended.
            string web = WebPartHelper.GetUrlServer("https://127.0.0.1", new DTOWebInfo { Scheme = "http", Port = "5080" });

            Assert.Equal("http://127.0.0.1:5080", web);
            // An SVG document maps to the synoptic viewer URL ending in "Id=", ready for a node
            // id. A folder has no viewer, so it gets the bare web URL.
            Assert.Equal(web + "/Synoptic/Viewer/Index?Id=", WebPartHelper.GetUrlDocument(web, NodeType.NodeTipoDocSvg));
            Assert.Equal(web, WebPartHelper.GetUrlDocument(web, NodeType.NodoTipoDocCarpeta));
        }

        [Fact]
        public void GraphUrlNamesTheGraphForAPermalinkAndTheNodeOtherwise()
        {
            const string web = "http://127.0.0.1:5080";

            // The trailing true marks a permalink, which names the graph by IdGraph; without it
            // the trend graph is named by its hierarchy node.
            Assert.Equal(web + "/GraphTrend/Trend/Index?IdGraph=", WebPartHelper.GetUrlDocument(web, NodeType.NodoTipoDocFormGrafica, true));
            Assert.Equal(web + "/GraphTrend/Trend/Index?IdHierarchy=", WebPartHelper.GetUrlDocument(web, NodeType.NodoTipoDocFormGrafica));
            Assert.Equal(web + "/GraphGrouped/GraphGrouped/Index?idJerarquia=", WebPartHelper.GetUrlDocument(web, NodeType.NodoTipoDocGraficaAgrupada));
        }

        /// <summary>
        /// The id is the string "12"; the signal-group push below expects it parsed to the number
        /// 12.
        /// </summary>
        static Hierarchy Node(NodeType kind, bool leaf) =>
            new Hierarchy { Id = "12", Nombre = "Line 1", IdTipoAgrupacion = (int)kind, Leaf = leaf };

        [Fact]
        public async Task HierarchyLeafOpensThePageOfItsKind()
        {
            // A 2.7 server: the report check on a document leaf asks for the version.
            VersionManager.ActualVersion = VersionManager.Version27;
            // The two menu flags are set first, so the asserts after navigation show that opening
            // a leaf clears them.
            var navigator = new RecordingNavigator();
            settings.ChargeFavorites = true;
            settings.ChargeAlarmsFromMenu = true;

            try
            {
                // Each leaf kind must report success and push exactly one page.
                foreach (var kind in new[] { NodeType.Signal_Agrupation, NodeType.Alarm_Node, NodeType.Dashboard_Node, NodeType.NodeTipoDocSvg })
                    Assert.True(await HierarchyVM.NavigateToNextElementHierarchy(Node(kind, true), navigator, false));
            }
            finally
            {
                VersionManager.ActualVersion = null;
            }

            // The pushes appear in the same order as the node kinds above.
            Assert.Equal(new[] { typeof(SignalsVM), typeof(AlarmsVM), typeof(DashboardVM), typeof(DocumentVM) },
                navigator.Pushed.ConvertAll(p => p.Page));
            // A signal group is opened with an id-and-name pair, so the string id "12" arrives as
            // the integer 12.
            var group = Assert.IsType<IDAndName>(navigator.Pushed[0].Parameter);
            Assert.Equal((12, "Line 1"), (group.Id, group.Name));
            // A document leaf is opened with the hierarchy node itself.
            Assert.Equal("12", Assert.IsType<Hierarchy>(navigator.Pushed[3].Parameter).Id);
            Assert.False(settings.ChargeFavorites);
            Assert.False(settings.ChargeAlarmsFromMenu);
            Assert.False(settings.ChargeDashboardInitPage);
            Assert.False(settings.IsRoot);
        }

        [Fact]
        public async Task HierarchyBranchOpensItsChildrenAndADataFileLeafNothing()
        {
            var navigator = new RecordingNavigator();
            // Leaf false makes this a branch whatever its kind.
            var branch = Node(NodeType.NodoTipoDocCarpeta, false);

            Assert.True(await HierarchyVM.NavigateToNextElementHierarchy(branch, navigator, false));
            // A data-file leaf still reports success but pushes nothing, which Assert.Single below
            // confirms.
            Assert.True(await HierarchyVM.NavigateToNextElementHierarchy(Node(NodeType.NodoTipoDocFicheroDatos, true), navigator, false));

            // The branch opens another hierarchy page with the branch node as its parameter.
            Assert.Equal((typeof(HierarchyVM), (object)branch), Assert.Single(navigator.Pushed));
            Assert.False(settings.LoadRootHierarchy);
        }
    }
}
