/*
 * Dashboard tile that is both a SQLite row (layout position, hierarchy ids, widget type) and a
 * bindable view model for its title colour, visibility flags and tap/press commands. Setting the
 * hierarchy element id, the hierarchy type id and the widget type, in any order, rebuilds an
 * online document URL once all three are present and the dashboard is online. When offline,
 * UpdateURLOffline instead reads a stored Document and draws its SVG into the web view passed in
 * through setWebView. A tap checks connectivity, writes navigation flags to app settings and
 * pushes the page that matches the node type, converting the tile to a Hierarchy for tree pages.
 * Press and release darken and restore the title colour from a saved initial colour.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using SMFramework.ViewModels;
using SMFramework.Styles;
using BelroFen.Managers;
using SellaNor.Enums;
using SellaNor.Enums.Dashboards;
using BelroFen.Services.Settings;
using BelroFen.Controls;
using BelroFen.ViewModels;
using BelroFen.Views;
using BelroFen.Helpers;
using System.Windows.Input;
using SQLiteNetExtensions.Attributes;

using SQLite;
using BelroFen.Platform;
using SMFramework.Entities;

namespace BelroFen.Models
{
    public class ElementoDashboard : BaseViewModel, IEntity
    {
        #region Campos
        /// <summary>
        /// Static, so every tile shares one value; each constructor overwrites it with the server
        /// from a new settings instance.
        /// </summary>
        public static String Server;

        private String _url;

        private Boolean _enabled;

        private Boolean _offlineMode;

        /// <summary>
        /// Ignored by SQLite, so it is rebuilt at runtime by UpdateURLOnline rather than loaded
        /// from the database.
        /// </summary>
        [Ignore]
        public String Url {
            get
            {
                return this._url;
            }
            set
            {
                base.SetProperty<String>(ref this._url, value, "Url", true);
            }
        }
        [Ignore]
        public Boolean Enabled {
            get
            {
                return this._enabled;
            }
            set
            {
                base.SetProperty<Boolean>(ref this._enabled, value, "Enabled", true);
            }
        }

        /// <summary>
        /// Every tile creates its own settings and document manager instances; UpdateURLOnline
        /// reads Server and TokenWeb from this settings instance.
        /// </summary>
        private IAppSettings iAppSettings = new AppSettings();

        private DocumentManager documentManager = new DocumentManager();

        [Ignore]
        public ICommand TapCommand { get; private set; }
        [Ignore]
        public ICommand DownCommand { get; private set; }
        [Ignore]
        public ICommand UpCommand { get; private set; }
        private Boolean _hasCheckedOffline;

        private Boolean _titleVisible;

        private Boolean _isVisibleNoDataStack;

        private Boolean _childsOnLocalDB;

        /// <summary>
        /// Stays null until setWebView is called; while it is null, UpdateURLOffline shows the
        /// no-data stack instead of drawing.
        /// </summary>
        public CachedHybridWebView webView;

        private Boolean savingDocument;

        /// <summary>
        /// Plain field with no change notification; it is set to true when a RealTime widget type
        /// is assigned, or when offline loading finds nothing to draw.
        /// </summary>
        public Boolean finishedLoading;

        #endregion
        /// <summary>
        /// Titles start visible; the Color and TipoDocumento setters can only turn them off
        /// afterwards.
        /// </summary>
        public ElementoDashboard()
        {
            this.TitleVisible = true;
            ElementoDashboard.Server = this.iAppSettings.Server;
            this.TapCommand = new Command(this.Tap);
            this.DownCommand = new Command(this.Down);
            this.UpCommand = new Command(this.Up);
            this.IsVisibleNoDataStack = false;
        }

        public Int32 Alto { get; set; }

        public Int32 Ancho { get; set; }

        #region ColorTitle
        [Ignore]
        public Color TitleBackgroundColor {
            get
            {
                return this._titleBackgroundColor;
            }
            set
            {
                base.SetProperty<Color>(ref this._titleBackgroundColor, value, "TitleBackgroundColor", true);
            }
        }

        private String _color = "";

        public String Color {
            get
            {
                return this._color;
            }
            set
            {
                // Null or empty input becomes "" before trimming, so _color is never null after
                // this line.
                this._color = (String.IsNullOrEmpty(value) ? "" : value).Trim();
                // The AND means that once TitleVisible is false (empty colour or a RealTime
                // widget) it stays false. No shown code sets it back to true outside the
                // constructor.
                this.TitleVisible = this.TitleVisible && !String.IsNullOrEmpty(this._color);
                String t = this._color;
                if (t != null)
                {

                    // Named tokens map to fixed colours. Any other string is parsed as hex, so
                    // "#123456" is used as given, and a string that FromHex rejects by throwing
                    // falls back to MainColor.
                    switch (this._color)
                    {
                        case "x-date-middle color00":
                            this.TitleBackgroundColor = Colors.MainColor;
                            break;
                        case "color01":
                            this.TitleBackgroundColor = Xamarin.Forms.Color.FromHex("#ff0000");
                            break;
                        case "color02":
                            this.TitleBackgroundColor = Xamarin.Forms.Color.FromHex("#ff6a00");
                            break;
                        case "color03":
                            this.TitleBackgroundColor = Xamarin.Forms.Color.FromHex("#00ff21");
                            break;
                        case "color04":
                            this.TitleBackgroundColor = Xamarin.Forms.Color.FromHex("#0026ff");
                            break;
                        case "color05":
                            this.TitleBackgroundColor = Xamarin.Forms.Color.FromHex("#b200ff");
                            break;
                        case "color06":
                            this.TitleBackgroundColor = Xamarin.Forms.Color.FromHex("#808080");
                            break;
                        default:
                            try
                            {
                                this.TitleBackgroundColor = Xamarin.Forms.Color.FromHex(_color);
                            }
                            catch (Exception ex)
                            {
                                this.TitleBackgroundColor = Colors.MainColor;
                            }
                            break;                        
                    }
                    
                }
                // Kept as the base that Up restores and Down darkens; any later change to the
                // title colour must update it too, or a press and release reverts the change.
                this._titleBackgroundColorInitial = this.TitleBackgroundColor;
            }
        }

        [Ignore]
        public Boolean TitleVisible {
            get
            {
                return this._titleVisible;
            }
            set
            {
                base.SetProperty<Boolean>(ref this._titleVisible, value, "TitleVisible", true);
            }
        }

        /// <summary>
        /// Public field, not a property, so it raises no change notification.
        /// </summary>
        public Color _titleBackgroundColorInitial;

        /// <summary>
        /// Tiles start in the main colour until Color is assigned.
        /// </summary>
        private Color _titleBackgroundColor = Colors.MainColor;
        #endregion
        public Int32 Columna { get; set; }

        public Boolean EsHoja { get; set; }

        public Int32 Fila { get; set; }

        public String Id_Agrupacion { get; set; }

        [PrimaryKey, AutoIncrement]
        public Int32 Id_Autoincrement { get; set; }

        private String _id_Elemento_Jerarquia = "";
        [Indexed]
        public String Id_Elemento_Jerarquia {
            get { return _id_Elemento_Jerarquia; }
            set
            {
                _id_Elemento_Jerarquia = value;
                // Rebuilds the URL only when both ids are non-empty, a widget type other than -1
                // is set and the dashboard is online. Whichever of the three setters runs last
                // triggers the rebuild, so loading them in any order gives the same URL.
                if (!String.IsNullOrEmpty(Id_Tipo_Jerarquia) && !String.IsNullOrEmpty(Id_Elemento_Jerarquia) && TipoDocumento != -1 && !DashboardVM.OfflineMode)
                {
                    UpdateURLOnline();
                }
            }
        }
        private String _id_Tipo_Jerarquia = "";
        [Indexed]
        public String Id_Tipo_Jerarquia {
            get { return _id_Tipo_Jerarquia; }
            set
            {
                _id_Tipo_Jerarquia = value;
                // Mirror of the element-id setter, so the URL is built whether the type id or the
                // element id arrives last.
                if (!String.IsNullOrEmpty(Id_Elemento_Jerarquia) && !String.IsNullOrEmpty(Id_Tipo_Jerarquia) && TipoDocumento != -1 && !DashboardVM.OfflineMode)
                {
                    UpdateURLOnline();
                }
            }
        }

        public Int32 Id_Padre { get; set; }

        [ForeignKey(typeof(DTODashboardTransition))]
        public Int32 IdAutoIncrDTODashboardTransition { get; set; }
        public Boolean EsTransicion { get; set; }

        public Boolean ChildsOnLocalDB {
            get
            {
                return this._childsOnLocalDB;
            }
            set
            {
                // Offline with no cached children, the title is lightened and saved as the new
                // initial colour so press and release keep the lighter shade. Setting true leaves
                // the colour unchanged.
                if (!value && DashboardVM.OfflineMode)
                {
                    this.TitleBackgroundColor = Colors.LighterColorHierarchy(this.TitleBackgroundColor);
                    this._titleBackgroundColorInitial = this.TitleBackgroundColor;
                }
                base.SetProperty<Boolean>(ref this._childsOnLocalDB, value, "ChildsOnLocalDB", true);
            }
        }

        /// <summary>
        /// Builds the Hierarchy that HierarchyVM is pushed with. Convert.ToInt32 returns 0 for a
        /// null type id and throws FormatException for non-numeric text.
        /// </summary>
        private Hierarchy ConvertFromElementoDashboardToHierarchy()
        {
            Hierarchy hierarchy = new Hierarchy();
            hierarchy.Back = true;
            hierarchy.Id = this.Id_Elemento_Jerarquia;
            hierarchy.IdTipoAgrupacion = Convert.ToInt32(this.Id_Tipo_Jerarquia);
            hierarchy.Id_Padre = this.Id_Padre;
            hierarchy.Leaf = this.EsHoja;
            hierarchy.isRealHierarchyLeafAsset = this.EsHoja; // an asset leaf opens its asset tree
            hierarchy.Nombre = this.Titulo;
            hierarchy.Icon = base.Icon;
            hierarchy.ChildsOnLocalDB = true; // It's true in order te read in the Dashboard from the localDB

            return hierarchy;
        }

        /// <summary>
        /// Only Document widgets get a URL: the server base from settings and WebInfo, a
        /// type-specific document path, the element id, then the web token, app flags and a time
        /// value. That value is the millisecond component of the current time, 0 to 999.
        /// </summary>
        public void UpdateURLOnline()
        {
            try
            {
                if (this.TipoDocumentoEnum == WidgetType.Document)
                {
                    this.Url = WebPartHelper.GetUrlDocument(WebPartHelper.GetUrlServer(this.iAppSettings.Server, ConnectionManager.WebInfo), this.IdTipoJeraquiaEnum) + this.Id_Elemento_Jerarquia + "&st=" + this.iAppSettings.TokenWeb + "&IsApp=1&IsExternal=1&time=" + DateTime.Now.Millisecond;
                    // Any exception while building the URL is logged at Information level and not
                    // rethrown, so Url keeps its previous value.
                    this.Enabled = false; //false si es un documento online
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Information);
            }
        }

        public void UpdateURLOffline()
        {
            try
            {
                if (this.TipoDocumentoEnum == WidgetType.Document)
                {
                    // The lambda runs later on the UI thread. The surrounding catch only sees
                    // exceptions thrown before it is queued; an exception from GetDocumentAsync or
                    // the SVG load does not reach it.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Document document = await this.documentManager.GetDocumentAsync(this.Id_Elemento_Jerarquia);
                        // Drawing needs all three: an attached web view, a stored Document for
                        // this element id and non-empty SVG. Otherwise the no-data stack is shown
                        // and loading counts as finished.
                        if (this.webView != null && document != null && !String.IsNullOrEmpty(document.svg))
                        {
                            DocumentVM.LoadWebViewSvg(this.webView, document.svg);
                        }
                        else
                        {
                            this.IsVisibleNoDataStack = true;
                            this.finishedLoading = true;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                this.IsVisibleNoDataStack = true;
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Information);
                this.finishedLoading = true;
            }
        }

        public Int64 Intervalo { get; set; }

        /// <summary>
        /// -1 means no widget type yet; the id setters and the TipoDocumento setter all skip URL
        /// building while it is -1.
        /// </summary>
        private Int32 _tipoDocumento = -1;

        public WidgetType TipoDocumentoEnum {
            // Casts the raw stored integer, so it is only meaningful after TipoDocumento has been
            // assigned.
            get { return (WidgetType)this.TipoDocumento; }
        }

        public Int32 TipoDocumento {
            get { return this._tipoDocumento; }
            set
            {
                this._tipoDocumento = value;
                // RealTime widgets count as loaded at once, since nothing further is fetched for
                // them here, and they lose their title on the next line.
                if (this.TipoDocumento != -1 && this.TipoDocumentoEnum == WidgetType.RealTime)
                {
                    this.finishedLoading = true;
                }

                this.TitleVisible = this.TitleVisible && !TipoDocumentoEnum.Equals(WidgetType.RealTime);

                // Same three-part gate as the id setters, so assigning the widget type last still
                // triggers the URL build.
                if (!String.IsNullOrEmpty(this.Id_Elemento_Jerarquia) && !String.IsNullOrEmpty(this.Id_Tipo_Jerarquia) && this.TipoDocumento != -1  && !DashboardVM.OfflineMode)
                {
                    UpdateURLOnline();
                }
            }
        }

        public String IconElement { get; set; }

        private String _titulo = "";

        public String Titulo {
            get { return this._titulo; }
            set
            {
                this._titulo = value;
                base.SetProperty<String>(ref this._titulo, value, "Titulo", true);
            }
        }

        [Ignore]
        public Int32 Height {
            get
            {
                Int32 screenHeight = SizeHelper.GetScreenHeight();
                Int32 padding = 0;
                Int32 margin = 0;

                // Divides the screen height by DashboardView.MAX_ROWS / Alto, giving a tile Alto
                // rows tall about that share of the screen. Alto must be non-zero. Padding and
                // margin are subtracted, and both are zero.
                return Convert.ToInt32(Math.Round(((Double)screenHeight / (DashboardView.MAX_ROWS / this.Alto)) - padding - margin));
            }
        }
        [Ignore]
        public Int32 HeightTitle {
            get
            {
                // Fixed title height that every derived height below subtracts.
                return 100;
            }
        }
        [Ignore]
        public Int32 HeightWithoutTitle {
            get
            {
                return this.Height - this.HeightTitle;
            }
        }
        [Ignore]
        public Int32 HeightWrapperImg {
            get
            {
                // Worked example: with Height 300, HeightWithoutTitle is 200, HeightImg is 50 and
                // the half gap is (300-100-50)/2 = 75, so the wrapper is 300-150 = 150.
                return this.Height - this.HeightWithoutTitleAndImageDividedBy2 * 2;
            }
        }
        [Ignore]
        public Int32 HeightImg {
            get
            {
                Int32 min = 20;
                // Caps the image at 50 and leaves at least 20 of the untitled area free; if Height
                // is below 120 the result is under 20 and can go negative.
                return Math.Min(50, this.HeightWithoutTitle - min);
            }
        }
        [Ignore]
        public Int32 HeightWithoutTitleAndImageDividedBy2 {
            get
            {
                return (this.Height - this.HeightTitle - this.HeightImg) / 2;
            }
        }

        [Ignore]
        public NodeType IdTipoJeraquiaEnum {
            // Parses Id_Tipo_Jerarquia on every read, so a non-numeric type id throws here and in
            // every branch of Tap that reads it.
            get { return (NodeType)Convert.ToInt32(this.Id_Tipo_Jerarquia); }
        }

        [Ignore]
        public AlarmsVM ViewModelAlarms { get; set; }

        private void Down()
        {
            // Pressed state: darkens from the saved initial colour rather than the current one, so
            // repeated presses do not stack.
            this.TitleBackgroundColor = this._titleBackgroundColorInitial.Darker();
        }

        private void Up()
        {
            // Release restores the saved colour exactly.
            this.TitleBackgroundColor = this._titleBackgroundColorInitial;
        }

        /// <summary>
        /// async void, so exceptions outside the one try block are not returned to the command
        /// caller.
        /// </summary>
        private async void Tap()
        {
            Boolean offlineMode = await ConnectionManager.OffLineModeAsync();
            // Navigation is allowed online, or offline when this tile's children are already in
            // the local database; otherwise only a message is shown.
            if (!offlineMode || this.ChildsOnLocalDB)
            {
                IAppSettings iAppSettings = new AppSettings();
                HierarchyManager hierarchyManager = new HierarchyManager();

                // These settings flags are written before the push so they are already set when
                // the pushed view model is created.
                iAppSettings.ChargeDashboardInitPage = false;
                iAppSettings.IsRoot = false; // a page pushed from a tile is no root page

                // Branch order matters: the Signal and Drawing types are checked before EsHoja, so
                // those tiles navigate the same way whether they are leaves or not.
                if (this.IdTipoJeraquiaEnum == NodeType.Signal)
                {
                    iAppSettings.ChargeFavorites = false;
                    await this.Navigator.PushAsyncWithParameter<SignalsVM>(new IDAndName { Id = Convert.ToInt32(this.Id_Elemento_Jerarquia), Name = this.Titulo });
                    // ChildsOnLocalDB is called only after the push completes, and with the
                    // offline state read at the start of the tap.
                    await hierarchyManager.ChildsOnLocalDB(this.Id_Elemento_Jerarquia, offlineMode);
                }
                else if (this.IdTipoJeraquiaEnum == NodeType.Drawing) // Favoritos
                {
                    iAppSettings.ChargeFavorites = true;
                    await this.Navigator.PushAsync<SignalsVM>();
                    await hierarchyManager.ChildsOnLocalDB(this.Id_Elemento_Jerarquia, offlineMode);
                }
                else if (this.EsHoja)
                {
                    // Asset-definition leaves open a hierarchy page instead of a document page.
                    if (this.IdTipoJeraquiaEnum == NodeType.ForgeAssetDefinition)
                    {
                        iAppSettings.LoadRootHierarchy = false;
                        Hierarchy hierarchy = this.ConvertFromElementoDashboardToHierarchy();
                        await this.Navigator.PushAsyncWithParameter<HierarchyVM>(hierarchy);
                    }
                    else if (this.IdTipoJeraquiaEnum == NodeType.AlarmsFolder)
                    {
                        iAppSettings.ChargeAlarmsFromMenu = false;
                        await this.Navigator.PushAsyncWithParameter<AlarmsVM>(new IDAndName{Id = Convert.ToInt32(this.Id_Elemento_Jerarquia), Name = this.Titulo });
                    }
                    else if (this.IdTipoJeraquiaEnum == NodeType.SignalsFolder)
                    {
                        iAppSettings.ChargeDashboardInitPage = false;
                        await this.Navigator.PushAsyncWithParameter<DashboardVM>(new IDAndName { Id = Convert.ToInt32(this.Id_Elemento_Jerarquia), Name = this.Titulo });
                        await hierarchyManager.ChildsOnLocalDB(this.Id_Elemento_Jerarquia, offlineMode);
                    }
                    else if (await WebPartHelper.CanViewAndIsReportAsync(this.IdTipoJeraquiaEnum))
                    {
                        // Reached only for leaves that match none of the earlier types and that
                        // CanViewAndIsReportAsync accepts.
                        await this.Navigator.PushAsyncWithParameter<ReportsVM>(new IDAndName { Id = Convert.ToInt32(this.Id_Elemento_Jerarquia), Name = this.Titulo });
                    }
                    else
                    {
                        // Static, so the flag is shared by all DocumentVM pages; it must be set
                        // before the push for the new page to see this tile's value.
                        DocumentVM.isTransition = this.EsTransicion;

                        iAppSettings.IsRoot = false;
                        // The tile itself is the parameter, so DocumentVM receives its Url, web
                        // view fields and loading flags directly.
                        await this.Navigator.PushAsyncWithParameter<DocumentVM>(this);
                    }
                }
                else
                {
                    // Inner nodes open the next tree level. Errors in the conversion, the push or
                    // the local-DB call are logged as errors rather than thrown.
                    iAppSettings.LoadRootHierarchy = false;

                    try
                    {
                        Hierarchy hierarchy = this.ConvertFromElementoDashboardToHierarchy();
                        await this.Navigator.PushAsyncWithParameter<HierarchyVM>(hierarchy);
                        await hierarchyManager.ChildsOnLocalDB(hierarchy.Id, offlineMode);
                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                    }
                }
            }
            else
            {
                MessageHelper.ShowInformationMessage(Resources.AppResources.CannotEnterElementOffline);
            }
        }

        internal void setWebView(CachedHybridWebView _webView)
        {
            // Must be called before UpdateURLOffline for the SVG to be drawn; otherwise the
            // no-data stack is shown.
            this.webView = _webView;
        }

        /// <summary>
        /// Unlike the other bindable properties, this raises no change notification, so bound views
        /// do not see updates.
        /// </summary>
        [Ignore]
        public Boolean SavingDocument
        {
            get
            {
                return this.savingDocument;
            }
            set
            {
                this.savingDocument = value;
            }
        }

        [Ignore]
        public Boolean IsVisibleNoDataStack
        {
            get
            {
                return this._isVisibleNoDataStack;
            }
            set
            {
                base.SetProperty<Boolean>(ref this._isVisibleNoDataStack, value, "IsVisibleNoDataStack", true);
            }
        }
    }
}
