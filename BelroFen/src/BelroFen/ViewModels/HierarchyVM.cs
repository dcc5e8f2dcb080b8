/*
 * Shows one level of a navigable hierarchy and decides which page a tapped element opens. Children
 * come from the hierarchy manager, or from the asset manager when the parent is a real hierarchy
 * leaf asset. Setting SelectedHierarchy calls the static NavigateToNextElementHierarchy on the
 * main thread: non-leaf nodes push another HierarchyVM, and leaves go through
 * LoadLeafHierarchyElement to an asset, signal, alarm, dashboard, report or document page. Only
 * the instance built while LoadRootHierarchy is set loads the root; every later instance gets its
 * parent node or a ready list through ReceiveParam. The static OfflineMode flag is shared by all
 * instances and is re-read from ConnectionManager on each load and on OnAppearing.
 */
using BelroFen.Models;
using SMFramework.Navigation;
using SMFramework.ViewModels;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using BelroFen.Helpers;
using BelroFen.Services.Settings;
using BelroFen.Views;
using BelroFen.Managers;
using BelroFen.Platform;
using BelroFen.Resources;
using SellaNor.Enums;

namespace BelroFen.ViewModels
{
    public class HierarchyVM : SellaNorBaseViewModel
    {

        #region Const

        /// <summary>
        /// Passed to GetHierarchy when no parent element is set, so it asks for the root level.
        /// </summary>
        public const string _nodoRoot = "-1";

        #endregion

        #region privates properties
        private string _footer;

        Models.Hierarchy _selectedHierarchy;
        List<Models.Hierarchy> _hierarchies;

        IAppSettings _appSettings;

        HierarchyManager _hierarchyManager;
        AssetManager _assetManager;

        /// <summary>
        /// Static, so the static navigation helpers and every instance see the last detected
        /// connection state; each load or OnAppearing overwrites it.
        /// </summary>
        public static bool OfflineMode = false;

        #endregion


        #region navigation properties

            public List<Models.Hierarchy> Hierarchies
        {
            get { return this._hierarchies; }
            set { this.SetProperty(ref this._hierarchies, value); }
        }

        #endregion

        #region public properties

        public string Footer
        {
            get { return this._footer; }
            set { this.SetProperty(ref this._footer, value); }
        }

        public Models.Hierarchy SelectedHierarchy
        {
            get { return this._selectedHierarchy; }

            // The value is stored first, then navigation runs on the main thread; ChildsOnLocalDB
            // for value.Id runs only if navigation returned true and the element's own screen does
            // not store its children. A null value makes navigation return false, so value is
            // never dereferenced.
            set
            {
                this.SetProperty(ref this._selectedHierarchy, value);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await NavigateToNextElementHierarchy(value, Navigator, OfflineMode))
                    {
                        if (IsNotDocumentThatSavesChildsOnLocalDBOnItsScreen(value))
                        {
                            await _hierarchyManager.ChildsOnLocalDB(value.Id, HierarchyVM.OfflineMode);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// True for every non-leaf and for leaves of the five listed types; false only for leaves
        /// of any other type, the case where SelectedHierarchy skips ChildsOnLocalDB.
        /// </summary>
        public static bool IsNotDocumentThatSavesChildsOnLocalDBOnItsScreen(Hierarchy value)
        {
            return !value.Leaf
            || (int)value.IdTipoAgrupacionEnum == (int)NodeType.Dashboard_Node
            || (int)value.IdTipoAgrupacionEnum == (int)NodeType.Leaf_type_Asset
            || value.IdTipoAgrupacionEnum == NodeType.Signal_Agrupation
            || (int)value.IdTipoAgrupacionEnum == (int)NodeType.Alarm_Node
            || (int)value.IdTipoAgrupacionEnum == (int)NodeType.Signal_Document
            ;
        }

		/// <summary>
		/// Returns true whenever value is non-null and has an Id or an IdAsset, even when nothing
		/// was pushed (offline message, invalid document type); false only for null or for an
		/// element with neither identifier. Settings go through a new AppSettings instance, not an
		/// injected one.
		/// </summary>
		public static async Task<bool> NavigateToNextElementHierarchy(Models.Hierarchy value, INavigator Navigator, bool OfflineMode)
		{
			var _appSettings = new AppSettings();
            if (value != null)
            {
                if (!string.IsNullOrEmpty(value.Id) || value.IdAsset != null)
				{
                    // Online every element can be entered; offline only those whose children are
                    // already in the local database.
                    if (!OfflineMode || value.ChildsOnLocalDB)
                    {
						if (value.Leaf)
						{
							_appSettings.ChargeDashboardInitPage = false;
							if (WebPartHelper.IsDocumentValid(value.IdTipoAgrupacionEnum))
							{
                                await LoadLeafHierarchyElement(value, Navigator, _appSettings, OfflineMode);
							}
						}
						else
						{
							// Cleared so the pushed HierarchyVM's constructor skips the root load
							// and waits for ReceiveParam to deliver this node.
							_appSettings.LoadRootHierarchy = false;
							await Navigator.PushAsyncWithParameter<HierarchyVM>(value);
						}
                    }
                    else
                    {
                        MessageHelper.ShowInformationMessage(AppResources.CannotEnterElementOffline, 1500);
                    }

					return true;
				}
            }

			return false;
        }

        /// <summary>
        /// Checks run in this order, and the report check is async, so a type matched earlier never
        /// reaches it; anything left over opens DocumentVM with the whole element. Convert.ToInt32
        /// on Id throws FormatException for a non-numeric Id.
        /// </summary>
        public static async Task LoadLeafHierarchyElement(Hierarchy value, INavigator Navigator, IAppSettings _appSettings, bool offlineMode)
        {
            // A page pushed from here is no root page: back returns to this list.
            _appSettings.IsRoot = false;
            // LoadDetails navigates only for real hierarchy leaf assets, so other asset leaves
            // open nothing.
            if ((int)value.IdTipoAgrupacionEnum == (int)NodeType.Leaf_type_Asset)
            {
                //Asset
                await LoadDetails(value, Navigator, offlineMode);
            }
            else if (value.IdTipoAgrupacionEnum == NodeType.Signal_Agrupation)
            {
                //Agrupation
                _appSettings.ChargeFavorites = false;
                // Signal groupings get only the numeric id and name, while asset leaves pass the
                // full element to the same SignalsVM.
                await Navigator.PushAsyncWithParameter<SignalsVM>(new IDAndName
                {
                    Id = Convert.ToInt32(value.Id),
                    Name = value.Nombre
                });
            }
            else if ((int)value.IdTipoAgrupacionEnum == (int)NodeType.Alarm_Node)
            {
                //Alarms
                _appSettings.ChargeAlarmsFromMenu = false;

                await Navigator.PushAsyncWithParameter<AlarmsVM>(new IDAndName
                {
                    Id = Convert.ToInt32(value.Id),
                    Name = value.Nombre
                });
            }
            else if ((int)value.IdTipoAgrupacionEnum == (int)NodeType.Dashboard_Node)
            {
                //Dashboard

                await Navigator.PushAsyncWithParameter<DashboardVM>(new IDAndName
                {
                    Id = Convert.ToInt32(value.Id),
                    Name = value.Nombre
                });
            }
            else if (await WebPartHelper.CanViewAndIsReportAsync(value.IdTipoAgrupacionEnum))
            {
                await Navigator.PushAsyncWithParameter<ReportsVM>(new IDAndName
                {
                    Id = Convert.ToInt32(value.Id),
                    Name = value.Nombre
                });
            }
            else
            {
                // Static field, set before the push so the new DocumentVM can read it.
                DocumentVM.isTransition = value.IsTransition;
                _appSettings.IsRoot = false;

                await Navigator.PushAsyncWithParameter<DocumentVM>(value);
            }
        }

        /// <summary>
        /// True when the list is empty or loading failed; both view modes are then hidden.
        /// </summary>
        public bool IsVisibleLabelListViewEmpty
        {
            get { return this._isVisibleLabelListViewEmpty; }
            set { this.SetProperty(ref this._isVisibleLabelListViewEmpty, value); }
        }

        public bool IsVisibleListModeView
        {
            get { return this._isVisibleListModeView; }
            set { this.SetProperty(ref this._isVisibleListModeView, value); }
        }

        public bool IsVisibleThumbnailModeView
        {
            get { return this._isVisibleThumbnailModeView; }
            set { this.SetProperty(ref this._isVisibleThumbnailModeView, value); }
        }

        public string ChangeViewModeIcon
        {
            get { return this._changeViewModeIcon; }
            set { this.SetProperty(ref this._changeViewModeIcon, value); }
        }

        /// <summary>
        /// True from construction until a load or a delivered list finishes; ChangeViewMode ignores
        /// taps while it is true.
        /// </summary>
        public bool IsRunningActivity
        {
            get { return this._isRunningActivity; }
            set { this.SetProperty(ref this._isRunningActivity, value); }
        }

        /// <summary>
        /// Refresh remote command.
        /// </summary>
        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Change view mode command.
        /// </summary>
        public ICommand ChangeViewModeCommand { get; private set; }
        #endregion

        #region constructor and methods


        bool _isVisibleLabelListViewEmpty;

        bool _isVisibleListModeView;
        bool _isVisibleThumbnailModeView;

        bool _isRunningActivity;

        string _changeViewModeIcon;

        /// <summary>
        /// Parent whose children are shown; null means the root level.
        /// </summary>
        public Models.Hierarchy actualHierarchyElement;
        char pathSeparator = '/';

        /// <summary>
        /// Starts with IsRunningActivity true and the view mode taken from settings. The root load
        /// runs in Task.Run without being awaited, so Hierarchies fills after the constructor
        /// returns.
        /// </summary>
        public HierarchyVM(IAppSettings appSettings)
        {
            this.IsRunningActivity = true;

            this._appSettings = appSettings;

            this.IsVisibleThumbnailModeView = false;
            this.IsVisibleListModeView = false;
            this.UpdateVisibleMode();

            _hierarchyManager = new HierarchyManager();
            _assetManager = new AssetManager();

            RefreshCommand = new Command(GetHierarchiesRefresh);
            ChangeViewModeCommand = new Command(ChangeViewMode);

            if (this._appSettings.LoadRootHierarchy)
            {
                this.Title = AppResources.Hierarchy;

                // Cleared here so later instances, built for child levels, do not reload the root.
                this._appSettings.LoadRootHierarchy = false;

                this._selectedHierarchy = new Models.Hierarchy();
                this.actualHierarchyElement = null;

                // Backing field set directly; AddItemFooter and RemoveItemFooter build paths from
                // this text.
                this._footer = AppResources.RootNode;

                Task.Run(async () =>
                {
                    await this.GetHierarchiesAsync();
                });
            }
        }

        /// <summary>
        /// A Hierarchy becomes the parent and its children load in the background; a ready list is
        /// shown directly and IsRunningActivity is cleared in finally. Any other type is only
        /// passed to the base.
        /// </summary>
        public override Task ReceiveParam(object node)
        {
            if (node is Models.Hierarchy)
            {
                this.actualHierarchyElement = (Models.Hierarchy)node;
                this.Title = this.actualHierarchyElement.Nombre;

                Task.Run(async () =>
                {
                    await this.GetHierarchiesAsync();
                });
            }
            else if (node is List<Models.Hierarchy>)
            {
                try
                {
                    this.Hierarchies = (List<Models.Hierarchy>)node;

                    if (this.Hierarchies != null && this.Hierarchies.Count > 0)
                    {
                        this.IsVisibleLabelListViewEmpty = false;

                        this.UpdateVisibleMode();
                    }
                    else
                    {
                        this.IsVisibleLabelListViewEmpty = true;
                        this.IsVisibleThumbnailModeView = false;
                        this.IsVisibleListModeView = false;
                    }
                }
                finally
                {
                    this.IsRunningActivity = false;
                }
            }

            return base.ReceiveParam(node);
        }


        /// <summary>
        /// Runs only when items are already shown. It re-reads the offline state, realigns the view
        /// mode if the setting changed while the page was hidden, and recomputes ChildsOnLocalDB
        /// and boldness for each item. Exceptions are swallowed, and the work is not awaited.
        /// </summary>
        public override Task OnAppearing()
        {
            Task.Run(async () =>
            {
                try
                {
                    if (this.Hierarchies != null && this.Hierarchies.Count > 0)
                    {
                        OfflineMode = await ConnectionManager.OffLineModeAsync();

                        this.NetworkStatusOffline = OfflineMode;

                        // && binds tighter than ||, so this is true exactly when the visible view
                        // does not match ThumbnailModeOn.
                        if (_appSettings.ThumbnailModeOn && this.IsVisibleListModeView || !_appSettings.ThumbnailModeOn && this.IsVisibleThumbnailModeView)
                        {
                            this.UpdateVisibleMode();
                        }

                        for (int i = 0; i < this.Hierarchies.Count; i++)
                        {
                            if (OfflineMode)
                            {
                                if ((int)this.Hierarchies[i].IdTipoAgrupacionEnum == (int)NodeType.Leaf_type_Asset && this.Hierarchies[i].isRealHierarchyLeafAsset)
                                {
                                    // IdAsset.Value throws if IdAsset is null; the catch below
                                    // then ends the loop for the remaining items.
                                    AssetNode localNode = await _assetManager.GetAssetListFromDatabaseByIDAsync(Hierarchies[i].IdAsset.Value);

                                    if (localNode != null)
                                    {
                                        Hierarchies[i].ChildsOnLocalDB = localNode.ChildsOnLocalDB;
                                    }
                                    else
                                    {
                                        Hierarchies[i].ChildsOnLocalDB = false;
                                    }


                                }
                                else
                                {
                                    // A missing local record, here or for assets, counts as no
                                    // children stored locally.
                                    Hierarchy localHierarchy = await _hierarchyManager.GeHierarchyFromDatabaseByIDAsync(this.Hierarchies[i].Id);

                                    if (localHierarchy != null)
                                    {
                                        Hierarchies[i].ChildsOnLocalDB = localHierarchy.ChildsOnLocalDB;
                                    }
                                    else
                                    {
                                        Hierarchies[i].ChildsOnLocalDB = false;
                                    }
                                }
                            }
                            else
                            {
                                // Online every item is treated as enterable.
                                Hierarchies[i].ChildsOnLocalDB = true;
                            }

                            // Online always bold; offline bold only when the children are stored
                            // locally, matching the rule in NavigateToNextElementHierarchy.
                            Hierarchies[i].NombreFontAttributes = OfflineMode ? (Hierarchies[i].ChildsOnLocalDB ? FontAttributes.Bold : FontAttributes.None) : FontAttributes.Bold;
                        }
                    }
                }
                catch (Exception)
                {
                }
            });

            return base.OnAppearing();
        }

        /// <summary>
        /// async void because it backs RefreshCommand; IsBusy brackets the load, which already logs
        /// and reports its own errors.
        /// </summary>
        public async void GetHierarchiesRefresh()
        {
            try
            {
                this.IsBusy = true;

                await this.GetHierarchiesAsync();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Refreshes the offline flag, fetches the children of actualHierarchyElement, assigns icon
        /// names, then shows either the list or the empty state. Every outcome ends with
        /// IsRunningActivity false.
        /// </summary>
        public async Task GetHierarchiesAsync()
        {
            try
            {
                OfflineMode = await ConnectionManager.OffLineModeAsync();

                this.NetworkStatusOffline = OfflineMode;

                if (!OfflineMode)
                {
                    // WebInfo is rebuilt from the server settings only when online.
                    ConnectionManager.WebInfo = ConnectionManager.GetWebInfo(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath);
                }

                List<Models.Hierarchy> localHierarchies = new List<Models.Hierarchy>();

                if (actualHierarchyElement != null && (int)actualHierarchyElement.IdTipoAgrupacionEnum == (int)NodeType.Leaf_type_Asset && actualHierarchyElement.isRealHierarchyLeafAsset)
                {
                    // Sends the numeric Id only when IdAsset is null: Id "42" with no IdAsset
                    // calls GetAssetList(42, null), and IdAsset 7 calls GetAssetList(null, 7).
                    localHierarchies = await this._assetManager.GetAssetList(actualHierarchyElement.IdAsset == null ? Convert.ToInt32(actualHierarchyElement.Id) : (int?)null, actualHierarchyElement.IdAsset);
                }
                else
                {
                    localHierarchies = await _hierarchyManager.GetHierarchy(this.actualHierarchyElement == null ? HierarchyVM._nodoRoot : this.actualHierarchyElement.Id);
                }

                if (localHierarchies != null)
                {
                    foreach (Hierarchy h in localHierarchies)
                    {
                        // Both branches below overwrite this value. Asset leaves get "B_F_" or
                        // "B_D_" plus the numeric value of Leaf_type_Asset, depending on
                        // isRealHierarchyLeafAsset; other types get "B_" plus GetIconHierarchy.
                        string name = "B_" + HierarchyManager.GetIconHierarchy(h);

                        if ((int)h.IdTipoAgrupacionEnum == (int)NodeType.Leaf_type_Asset)
                        {
                            if (h.isRealHierarchyLeafAsset)
                            {
                                name = "B_F_" + (int)NodeType.Leaf_type_Asset;
                            }
                            else
                            {
                                name = "B_D_" + (int)NodeType.Leaf_type_Asset;
                            }
                        }
                        else
                        {
                            name = "B_" + HierarchyManager.GetIconHierarchy(h);
                        }

                        h.IconElement = name;
                    }

                    Hierarchies = localHierarchies;

                    // An empty result, a null result and both error paths all show the empty label
                    // and hide both views.
                    if (this.Hierarchies != null && this.Hierarchies.Count > 0)
                    {
                        this.IsVisibleLabelListViewEmpty = false;

                        this.UpdateVisibleMode();
                    }
                    else
                    {
                        this.IsVisibleLabelListViewEmpty = true;
                        this.IsVisibleThumbnailModeView = false;
                        this.IsVisibleListModeView = false;
                    }
                }
                else
                {
                    this.IsVisibleLabelListViewEmpty = true;
                    this.IsVisibleThumbnailModeView = false;
                    this.IsVisibleListModeView = false;
                }
            }
            catch (WebException ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                MessageHelper.ShowErrorMessage(AppResources.ConnectionError, 1000);
                this.IsVisibleLabelListViewEmpty = true;
                this.IsVisibleThumbnailModeView = false;
                this.IsVisibleListModeView = false;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                MessageHelper.ShowErrorMessage(AppResources.GenericError, 1000);
                this.IsVisibleLabelListViewEmpty = true;
                this.IsVisibleThumbnailModeView = false;
                this.IsVisibleListModeView = false;
            }
            finally
            {
                this.IsRunningActivity = false;
            }
        }
        /// <summary>
        /// Acts only on non-null real hierarchy leaf assets; any other input does nothing. For a
        /// leaf with an IdAsset it marks the asset's children as stored locally before pushing
        /// SignalsVM with the whole element.
        /// </summary>
        public static async Task LoadDetails(Hierarchy h, INavigator Navigator, bool offlineConnection)
        {
            AppSettings _appSettings = new AppSettings();
            AssetManager _assetManager = new AssetManager();

            if (h != null && (int)h.IdTipoAgrupacionEnum == (int)NodeType.Leaf_type_Asset && h.isRealHierarchyLeafAsset)
            {

                if (h.Leaf)
                {
                    if (h.IdAsset.HasValue)
                    {
                        await _assetManager.ChildsOnLocalDB(h.IdAsset.Value, offlineConnection);
                    }
                }

                _appSettings.ChargeFavorites = false;
                await Navigator.PushAsyncWithParameter<SignalsVM>(h);
            }
        }

        /// <summary>
        /// Flips the stored ThumbnailModeOn setting, so the choice also applies to other hierarchy
        /// pages, which realign in OnAppearing.
        /// </summary>
        void ChangeViewMode(object obj)
        {
            if (!this.IsRunningActivity && this.Hierarchies != null && this.Hierarchies.Count > 0)
            {
                _appSettings.ThumbnailModeOn = !_appSettings.ThumbnailModeOn;
                this.UpdateVisibleMode();
            }
        }

        /// <summary>
        /// Update the both the listView and thumbnailView  depending on the user configuration.
        /// </summary>
        public void UpdateVisibleMode()
        {
            // The icon names the mode that a tap switches to, not the current one.
            if (_appSettings.ThumbnailModeOn)
            {
                this.IsVisibleListModeView = false;
                this.IsVisibleThumbnailModeView = true;
                this.ChangeViewModeIcon = "modoLista";
            }
            else
            {
                this.IsVisibleThumbnailModeView = false;
                this.IsVisibleListModeView = true;
                this.ChangeViewModeIcon = "modoThumbnail";
            }
        }

        /// <summary>
        /// Returns the extended path without storing it: Footer "Root" and item "A" give "Root/A".
        /// </summary>
        private string AddItemFooter(string item)
        {
            return Footer + pathSeparator + item;
        }

        /// <summary>
        /// Drops the last segment: "Root/A/B" gives "Root/A", and a single segment "Root" gives an
        /// empty string. A null Footer throws on Split.
        /// </summary>
        private string RemoveItemFooter()
        {
            string res = string.Empty;
            string[] arrayFooter = Footer.Split(pathSeparator);
            for (int i = 0; i < arrayFooter.Length - 1; i++)
            {
                res += arrayFooter[i];
                if (i < arrayFooter.Length - 2)
                {
                    res += pathSeparator;
                }
            }

            return res;
        }

        #endregion
    } //end class
}
