/*
 * Hierarchy tree node stored in SQLite and bound as a view model. It holds the node's id, parent,
 * type and name, and derives display values such as arrow visibility, font, thumbnail URL and
 * fixed tile heights from them. ChildsOnLocalDB drives the background colour and name weight, and
 * saves the initial colour that press and release darken and restore. A tap checks connectivity,
 * then opens a leaf document through HierarchyVM or pushes a new HierarchyVM page for an inner
 * node, calling HierarchyManager.ChildsOnLocalDB for the node afterwards. Equality is by Id and
 * ordering by Nombre.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using BelroFen.Managers;
using BelroFen.Helpers;
using BelroFen.ViewModels;
using SellaNor.Enums;
using BelroFen.Services.Settings;
using System.Windows.Input;

using SQLite;
using SMFramework.ViewModels;
using SMFramework.Styles;
using BelroFen.Platform;
using SMFramework.Entities;

namespace BelroFen.Models
{
    public class Hierarchy : BaseViewModel, IEquatable<Hierarchy>, IComparable<Hierarchy>, IEntity
    {
        #region Campos
        /// <summary>
        /// Ignored by SQLite, so it is never persisted and is null after loading from the database.
        /// </summary>
        [Ignore]
        public int? IdAsset { get; set; }
        /// <summary>
        /// Stored column; tiles converted from ElementoDashboard copy EsHoja into it.
        /// </summary>
        public bool isRealHierarchyLeafAsset { get; set; }
        private Boolean _childsOnLocalDB;

        private FontAttributes _nombreFontAttributes;
        [Ignore]
        public ICommand TapCommand { get; private set; }
        [Ignore]
        public ICommand DownCommand { get; private set; }
        [Ignore]
        public ICommand UpCommand { get; private set; }
        public Boolean IsShortcut {
            get
            {
                return this._isShortcut;
            }
            set
            {
                base.SetProperty<Boolean>(ref this._isShortcut, value, "IsShortcut", true);
            }
        }

        private bool _isShortcut;

        /// <summary>
        /// Supplies the bold and light style ids for FontFamily and the server for the thumbnail
        /// URL.
        /// </summary>
        private IAppSettings _appSettings = new AppSettings();

        private bool firstTime = true;

        #endregion
        public Hierarchy() 
        {
            this.TapCommand = new Command(this.Tap);
            this.DownCommand = new Command(this.Down);
            this.UpCommand = new Command(this.Up);
            this.BackgroundColor = Colors.MainColor;
            // The initial colour must be set together with BackgroundColor, because Up restores it
            // and Down darkens it.
            this._backgroundColorInitial = this.BackgroundColor;
            IsShortcut = false;
        }

        [PrimaryKey]
        public String Id { get; set; }
        public int IdAgrupacion { get; set; }

        public int IdTipoAgrupacion { get; set; }

        public int Orden { get; set; }

        public String Nombre { get; set; }

        public Boolean Leaf { get; set; }

        public int Id_Padre { get; set; }

        public Boolean IsTransition { get; set; }

        public Boolean Back { get; set; }

        [Ignore]
        public FontAttributes NombreFontAttributes {
            get
            {
                return this._nombreFontAttributes;
            }
            set
            {
                base.SetProperty<FontAttributes>(ref this._nombreFontAttributes, value, "NombreFontAttributes", true);
            }
        }

        public Color _backgroundColorInitial;

        public String Icon { get; set; } 

        [Ignore]
        public Boolean IsVisibleArrow {
            // The arrow shows for inner nodes and for signals even when they are leaves.
            get { return this.IdTipoAgrupacionEnum == NodeType.Signal || !this.Leaf; }
        }
        [Ignore]
        public NodeType IdTipoAgrupacionEnum {
            get { return (NodeType)this.IdTipoAgrupacion; }
        }

        [Ignore]
        public String FontFamily {
            get
            {
                // The bold style marks nodes whose children are cached locally; the same font is
                // returned for every device.
                String font = this.ChildsOnLocalDB ? this._appSettings.StyleIdBold : this._appSettings.StyleIdLight;
                return DeviceHelper.ValueForDevice<String>(font, font);
            }
        }
        [Ignore]
        public String IconElement { get; set; }

        public Int32 CompareTo(Hierarchy other)
        {
            // Orders by name with ordinal-agnostic string comparison; a null other sorts first,
            // and a null Nombre on this instance throws.
            return other == null ? 1 : this.Nombre.CompareTo(other.Nombre);
        }

        public Boolean Equals(Hierarchy other)
        {
            if (other is null)
                return false;
            else
            {
                // Two nodes with null Ids are never equal, not even to each other.
                if (this.Id is null || other.Id is null)
                    return false;
                else
                    return this.Id.Equals(other.Id);
            }
        }

        [Ignore]
        public String uriPathThumbnail {
            // Thumbnail path built from the server base, the group type and the Id, with the 320
            // size suffix appended.
            get { return WebPartHelper.GetUrlThumbnail(WebPartHelper.GetUrlServer(this._appSettings.Server, ConnectionManager.WebInfo), this.IdTipoAgrupacion, this.Id) + "_320.png"; }
        }
        [Ignore]
        public String IconOrThumbnail
        {
            get
            {
                if (WillLoadThumbnail())
                {
                    return this.uriPathThumbnail;
                }
                else
                {
                    return this.IconElement;
                }
            }
        }
        private Boolean WillLoadThumbnail()
        {
            // Short-circuit order keeps the server check last, so it only runs online, for leaves
            // whose document type has thumbnails.
            return !HierarchyVM.OfflineMode && this.Leaf && WebPartHelper.DocumentHasThumbnail(this.IdTipoAgrupacionEnum) && ThumbnailExistsOnServer();
        }

        private Boolean ThumbnailExistsOnServer()
        {
            // Platform call made on every read of IconOrThumbnail; its result is not cached.
            return DependencyService.Get<IPlatformFeatures>().ExistsThumbnail(this.uriPathThumbnail);
        }

        [Ignore]
        public Int32 Height {
            get
            {
                // Fixed tile height; with title 50 the untitled area is 120.
                return 170;
            }
        }
        [Ignore]
        public Int32 HeightTitle {
            get
            {
                return 50;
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
        public Int32 HeightImg {
            get
            {
                Int32 min = 20;
                // Worked example: min(100, 120-20) = 100, so the half gap below is (170-50-100)/2
                // = 10.
                return Math.Min(100, this.HeightWithoutTitle - min);
            }
        }

        [Ignore]
        public Int32 HeightWithoutTitleAndImageDividedBy2 {
            get
            {
                return (this.Height - this.HeightTitle - this.HeightImg) / 2;
            }
        }

        private void Down()
        {
            // Darkens from the saved initial colour, so repeated presses do not stack.
            this.BackgroundColor = this._backgroundColorInitial.Darker();
        }

        private void Up()
        {
            this.BackgroundColor = this._backgroundColorInitial;
        }

        private async void Tap()
        {
            Boolean offlineMode = await ConnectionManager.OffLineModeAsync();
            // Entry is allowed online, or offline only when children are already cached.
            if (!offlineMode || this.ChildsOnLocalDB)
            {
                IAppSettings _appSettings = new AppSettings();
                HierarchyManager _hierarchyManager = new HierarchyManager();

                if (this.Leaf)
                {
                    _appSettings.ChargeDashboardInitPage = false;

                    // Leaves whose type IsDocumentValid rejects are ignored without any message.
                    if (WebPartHelper.IsDocumentValid(this.IdTipoAgrupacionEnum))
                    {
                        await HierarchyVM.LoadLeafHierarchyElement(this, this.Navigator, _appSettings, offlineMode);

                        // Some document screens record their own children; for the rest the node
                        // is recorded here after loading.
                        if (HierarchyVM.IsNotDocumentThatSavesChildsOnLocalDBOnItsScreen(this))
                        {
                            await _hierarchyManager.ChildsOnLocalDB(this.Id, offlineMode);
                        }
                    }

                }
                else
                {
                    _appSettings.LoadRootHierarchy = false;
                    // The node itself is the parameter for the next tree level, and
                    // ChildsOnLocalDB is called only after the push completes.
                    await this.Navigator.PushAsyncWithParameter<HierarchyVM>(this);
                    await _hierarchyManager.ChildsOnLocalDB(this.Id, offlineMode);
                }
            }
            else
            {
                MessageHelper.ShowInformationMessage(Resources.AppResources.CannotEnterElementOffline);
            }
        }

        [Ignore]
        public Color BackgroundColor {
            get
            {
                return this._backgroundColor;
            }
            set
            {
                base.SetProperty<Color>(ref this._backgroundColor, value, "BackgroundColor", true);
            }
        }

        public Boolean ChildsOnLocalDB {
            get
            {
                return this._childsOnLocalDB;
            }
            set
            {
                // Offline and not cached gives a lighter colour; otherwise the colour resets to
                // MainColor. The new colour is then saved as the press/release base.
                if (!value && HierarchyVM.OfflineMode)
                {
                    this.BackgroundColor = Colors.LighterColorHierarchy(this.BackgroundColor);
                }
                else
                {
                    this.BackgroundColor = Colors.MainColor;
                }
                this._backgroundColorInitial = this.BackgroundColor;
                // Names are bold when online or when children are cached; only offline nodes
                // without cached children show in normal weight.
                this.NombreFontAttributes = !HierarchyVM.OfflineMode || value ? FontAttributes.Bold : FontAttributes.None;
                base.SetProperty<Boolean>(ref this._childsOnLocalDB, value, "ChildsOnLocalDB", true);
            }
        }

        private Color _swipeViewBackgroundColor;

        [Ignore]
        public Color SwipeViewBackgroundColor {
            get
            {
                return this._swipeViewBackgroundColor;
            }
            set
            {
                base.SetProperty<Color>(ref this._swipeViewBackgroundColor, value, "SwipeViewBackgroundColor", true);
            }
        }

        private bool _swipeDetailsVisibility;

        [Ignore]
        public bool SwipeDetailsVisibility {
            get
            {
                return this._swipeDetailsVisibility;
            }
            set
            {
                base.SetProperty<bool>(ref this._swipeDetailsVisibility, value, "SwipeDetailsVisibility", true);
            }
        }

        private Color _backgroundColor;
    }
}
