/*
 * Serves lists and single records of hierarchy nodes. It reads from a local SQLite table when
 * ConnectionManager reports offline mode, and from a Refit REST client otherwise. Online list
 * results get an icon code and the ChildsOnLocalDB flag already stored locally, are filtered by
 * document type and server version, and are then upserted into the table so later offline reads
 * find them; both paths end sorted by Orden then Nombre. Graph details are turned into a Hierarchy
 * row and stored too. Other members maintain the table: resetting or setting ChildsOnLocalDB,
 * counting rows, estimating size and deleting everything.
 */
using BelroFen.Helpers;
using BelroFen.Models ;
using BelroFen.Platform;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using SMFramework.Bootstrapping;
using SMFramework.Database;
using SMFramework.Repositories;
using Autofac;
using SellaNor.WebAPI.Basic.Enums;
using SellaNor.WebAPI.Basic.DTOs;
using System.Threading.Tasks;
using Xamarin.Forms;
using SellaNor.WebAPI.Basic.DTOs.Graphs;

namespace BelroFen.Managers
{
    public class HierarchyManager
    {
        private IAppSettings _iAppSettings;
        private IHierarchyApi _iHierarchyApi;
        private IHierarchyRepository _iHierarchyRepository;
        /// <summary>
        /// Each HierarchyManager creates its own DashboardManager and AssetManager; the asset one
        /// feeds the leaf check in GetFromWebAPI and the dashboard one repeats the ChildsOnLocalDB
        /// marking.
        /// </summary>
        private DashboardManager _dashboardManager;
        private AssetManager _assetManager;

        /// <summary>
        /// Settings are created first because the API base URL is built from their Server, Port and
        /// ApiPath; Bootstrapper's container must already hold an ISQLiteDatabase registration
        /// before this constructor runs.
        /// </summary>
        public HierarchyManager()
        {
            _iAppSettings = new AppSettings();
            _iHierarchyApi = Refit.RestService.For<IHierarchyApi>(ApiHelper.GetUrlApi(_iAppSettings.Server,
                                                                                       _iAppSettings.Port,
                                                                                       _iAppSettings.ApiPath));

            var iSQLiteDatabase = Bootstrapper.Container.Resolve<ISQLiteDatabase>();
            _iHierarchyRepository = new HierarchyRepository(iSQLiteDatabase);

            _dashboardManager = new DashboardManager();
            _assetManager = new AssetManager();
        }

       
        /// <summary>
        /// A null filter makes both the database and API paths take their parent-id branch rather
        /// than a search.
        /// </summary>
        public async Task<List<Hierarchy>> GetHierarchy(string selectedHierarchyId)
        {
            return await GetHierarchy(selectedHierarchyId, null); //Sin formateo de librería
        }

        /// <summary>
        /// Returns null when the API fails or yields nothing, but an empty list when the database
        /// read throws, so callers must handle both. Only a non-empty online result is saved, so a
        /// failed request never overwrites stored rows.
        /// </summary>
        public async Task<List<Hierarchy>> GetHierarchy(string selectedHierarchyId, string filter) //Sin formateo de librería
        {
            List<Hierarchy> list = null;

            if (await ConnectionManager.OffLineModeAsync())
            {
                list = await GetFromDatabase(selectedHierarchyId, filter);
            }
            else
            {
                list = await GetFromWebAPI(selectedHierarchyId, filter);

                if (list != null && list.Count > 0)
                {
                    await SaveToDB(list);
                }
            }

            // Sorting happens after the save, so stored rows keep the API order while the caller
            // gets, for example, (Orden 1 "B", Orden 1 "A", Orden 0 "C") as C, A, B.
            if (list != null && list.Count > 0)
            {
                list = list.OrderBy(m => m.Orden)
                           .ThenBy(m => m.Nombre).ToList();
            }

            return list;
        }

        #region GetHierarchy - Privates Methods

        private async Task<List<Hierarchy>> GetFromWebAPI(string selectedHierarchyId)
        {
            return await GetFromWebAPI(selectedHierarchyId, "");
        }

        /// <summary>
        /// An empty or null filter requests the children of selectedHierarchyId, and any other
        /// filter goes to the search endpoint. Request failures are logged and become a null result
        /// instead of propagating.
        /// </summary>
        private async Task<List<Hierarchy>> GetFromWebAPI(string selectedHierarchyId, string filter)
        {
            List<Hierarchy> hierarchies = null;

            if (string.IsNullOrEmpty(filter))
            {
                try
                {
                    hierarchies = await _iHierarchyApi.GetHierarchies(selectedHierarchyId, ApiHelper.GetTokenBearer());
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                    hierarchies = null;
                }
            }
            else
            {
                try
                {
                    hierarchies = await _iHierarchyApi.GetHierarchiesSearch(selectedHierarchyId, filter, ApiHelper.GetTokenBearer());
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                    hierarchies = null;
                }
            }

            List<Hierarchy> listDocValid = null;
            if (hierarchies != null && hierarchies.Count() > 0)
            {
                // Each node looks up its own stored row, one query per node, so the
                // ChildsOnLocalDB value already in the table is carried over rather than replaced
                // by the API's value when GetHierarchy saves the list; nodes never stored get
                // false.
                foreach (Hierarchy hierarchy in hierarchies)
                {
                    //Formateos de librería
                    hierarchy.Icon = GetIconHierarchy(hierarchy);

                    //Marcas de ChildsOnLocalDB de Hierarchy
                    var childOnDb = await GeHierarchyFromDatabaseByIDAsync(hierarchy.Id);
                    if (childOnDb != null)
                        hierarchy.ChildsOnLocalDB = childOnDb.ChildsOnLocalDB;
                    else
                        hierarchy.ChildsOnLocalDB = false;

                }

                listDocValid = new List<Hierarchy>();
                for (int i = 0; i < hierarchies.Count; i++)
                {
                    // Nodes whose type IsDocumentValid rejects are dropped. ForgeAssetDefinition
                    // nodes are kept only when the server is not version 21, 23 or 25, and all
                    // other accepted types are kept unchanged.
                    if (WebPartHelper.IsDocumentValid(hierarchies[i].IdTipoAgrupacionEnum))
                    {
                        // if hierarchy
                        if (hierarchies[i].IdTipoAgrupacionEnum == SellaNor.Enums.NodeType.ForgeAssetDefinition)
                        {
                            
                            // if not version 21, 23 or 25
                            if (!(await VersionManager.IsVersion23() || await VersionManager.IsVersion25() || await VersionManager.IsVersion21()))
                            {
                                // The server's Leaf value is copied to isRealHierarchyLeafAsset
                                // before Leaf may be overwritten. A leaf with assets under it then
                                // shows as expandable: Leaf true with two assets becomes Leaf
                                // false while isRealHierarchyLeafAsset stays true. Assets are
                                // fetched only for leaves, and a failed fetch keeps the node a
                                // leaf.
                                hierarchies[i].isRealHierarchyLeafAsset = hierarchies[i].Leaf;

                                if (hierarchies[i].Leaf)
                                {
                                    try
                                    {
                                        var childsAssets = await _assetManager.GetAssetList(Convert.ToInt32(hierarchies[i].Id), null);
                                        if (childsAssets != null && childsAssets.Count > 0)
                                        {
                                            hierarchies[i].Leaf = false;
                                        }
                                        else
                                            hierarchies[i].Leaf = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        hierarchies[i].Leaf = true;
                                        DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                                    }
                                }

                                listDocValid.Add(hierarchies[i]);
                            }
                        }
                        else
                        {
                            listDocValid.Add(hierarchies[i]);
                        }
                    }
                }
            }

            // Null when the request failed or returned nothing; empty when every node was filtered
            // out.
            return listDocValid;
        }

        /// <summary>
        /// Matches on exact Id and returns null when no row exists; used here to carry flags
        /// forward and also callable from outside.
        /// </summary>
        public async Task<Hierarchy> GeHierarchyFromDatabaseByIDAsync(string id)
        {            
            return await _iHierarchyRepository.FirstOrDefaultAsync<Hierarchy>(s => s.Id.Equals(id));
        }

        #endregion GetHierarchy - Privates Methods



        /// <summary>
        /// Only graph results are written to the table here; a non-graph detail fetched online is
        /// returned without being stored. Unlike GetFromWebAPIDetails, the graph request has no try
        /// block, so its failures reach the caller.
        /// </summary>
        public async Task<Hierarchy> GetHierarchyDetails(string selectedHierarchyId, bool isGraph)
        {                      
            if (await ConnectionManager.OffLineModeAsync())
            {                
                return await GetFromDatabaseDetailsAsync(selectedHierarchyId);
            }
            else
            {
                Hierarchy objFromAPI;
               
                if (isGraph)
                {
                    // selectedHierarchyId must parse as an integer for Convert.ToInt32, and a
                    // fresh Refit client is built for this call from the same settings.
                    var graphModelFromAPI = await Refit.RestService.For<IGraphsApi>(ApiHelper.GetUrlApi(_iAppSettings.Server, _iAppSettings.Port, _iAppSettings.ApiPath)).GetGraphDetails(Convert.ToInt32(selectedHierarchyId), ApiHelper.GetTokenBearer());
                    //convierto modelo de grafica en modelo de jerarquia para guardar en DB
                    objFromAPI = new Hierarchy();
                    // Only Id, IdTipoAgrupacion and Nombre are filled; the other Hierarchy fields
                    // keep their defaults, and an existing row with this Id is updated from this
                    // object on save.
                    objFromAPI.Id = graphModelFromAPI.Id_Grafica.ToString();
                    objFromAPI.IdTipoAgrupacion = graphModelFromAPI.NodeKind;
                    objFromAPI.Nombre = graphModelFromAPI.Title;
                }
                else
                {
                    objFromAPI = await GetFromWebAPIDetails(selectedHierarchyId);
                }

                if (isGraph && objFromAPI != null)
                {
                    var lstHierarchy = new List<Hierarchy>();
                    lstHierarchy.Add(objFromAPI);
                    await this.SaveToDB(lstHierarchy);
                }

                return objFromAPI;
            }
        }

        /// <summary>
        /// Clears the flag on every stored row; each update has its own try, so a failing row is
        /// logged and the rest are still reset.
        /// </summary>
        internal async Task SetChildsOnLocalDbToFalseAsync()
        {
            try
            {
                var lst = await _iHierarchyRepository.GetAllAsync();

                for (int i = 0; i < lst.Count; i++)
                {
                    try
                    {
                        lst[i].ChildsOnLocalDB = false;
                        await _iHierarchyRepository.UpdateAsync(lst[i]);
                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }   
        }

        #region GetHierarchyDetails - Privates methods

        /// <summary>
        /// FindAsync looks up by primary key, and errors are turned into null just like a missing
        /// row.
        /// </summary>
        private async Task<Hierarchy> GetFromDatabaseDetailsAsync(string selectedHierarchyId)
        {
            try
            {
                return await _iHierarchyRepository.FindAsync(selectedHierarchyId);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }

        }

        private async Task<Hierarchy> GetFromWebAPIDetails(string selectedHierarchyId)
        {
            try
            {
                return await _iHierarchyApi.GetHierarchy(selectedHierarchyId, ApiHelper.GetTokenBearer());
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        #endregion GetHierarchyDetails - Privates methods

        #region GetHierarchy - Privates methods

        private async Task<List<Hierarchy>> GetFromDatabase(string selectedHierarchyId)
        {
            return await GetFromDatabase(selectedHierarchyId, null);
        }

        private async Task<List<Hierarchy>> GetFromDatabase(string selectedHierarchyId, string filter) //Sin formateo de librería
        {
            try
            {
                List<Hierarchy> lstHierarchy = null;

                // An incoming "-1" is mapped to "0" before matching Id_Padre. A null id throws
                // here and ends in the catch, which returns an empty list.
                if (selectedHierarchyId.Equals("-1"))
                {
                    selectedHierarchyId = "0";
                }

                if (string.IsNullOrEmpty(filter))
                {
                    lstHierarchy = await _iHierarchyRepository.Query("SELECT * FROM Hierarchy WHERE Id_Padre=?", selectedHierarchyId);
                }
                else
                {
                    // With a filter the parent id is ignored, and every stored node whose Id or
                    // Nombre contains the text matches; for example, filter "12" finds Id "120"
                    // and Id "312".
                    lstHierarchy = await _iHierarchyRepository.WhereAsync(s => s.Id.Contains(filter) || s.Nombre.Contains(filter));
                }

                return lstHierarchy;

            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                // Errors yield an empty list, not null, so GetHierarchy skips sorting and returns
                // it empty.
                return new List<Hierarchy>();
            }
        }

        #endregion GetHierarchy - Privates methods

        public void DeleteRecords()
        {
            try
            {
                _iHierarchyRepository.DeleteRecords();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        internal int Count
        {
            get
            {
                // Exceptions from the scalar query are not caught here; GetSize catches them.
                return _iHierarchyRepository.ExecuteScalar<int>("SELECT COUNT(*) FROM Hierarchy", 1);
            }
        }

        internal int GetSize()
        {
            int location = 0;
            try
            {
                // The row count is scaled by a fixed 59 per row, so 10 stored rows report 590; any
                // failure reports 0.
                location = 59 * this.Count;
            }
            catch (Exception ex)
            {
                location = 0;
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
            return location;
        }

        /// <summary>
        /// Upserts by Id, updating an existing row and inserting otherwise. The single try wraps
        /// the whole loop, so the first failure is logged and the remaining elements are not
        /// written.
        /// </summary>
        public async Task SaveToDB(List<Hierarchy> list)
        {
            try
            {
                foreach (Hierarchy element in list)
                {
                    if (await _iHierarchyRepository.FirstOrDefaultAsync<Hierarchy>(s => s.Id.Equals(element.Id)) != null)
                    {						
                        await _iHierarchyRepository.UpdateAsync(element);
                    }
                    else
                    {						
                        await _iHierarchyRepository.InsertAsync(element);
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Does nothing in offline mode. Online, it marks the parent row as having its children
        /// stored and then lets DashboardManager mark the same id. If no row has fatherID, the
        /// resulting exception is caught and logged and the dashboard step is skipped.
        /// </summary>
        public async Task ChildsOnLocalDB(string fatherID, bool offlineMode)
        {
            try
            {
                if (!offlineMode)
                {
                    var HierarchyFather = await _iHierarchyRepository.FirstOrDefaultAsync<Hierarchy>(s => s.Id.Equals(fatherID));

                    HierarchyFather.ChildsOnLocalDB = true;
                    await _iHierarchyRepository.UpdateAsync(HierarchyFather);

                    await _dashboardManager.MarkChildsOnLocalDBAsync(fatherID);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        public static string GetIconHierarchy(Hierarchy hierarchy)
        {
            // Prefixes F for leaves and D otherwise, joined to the type id: a leaf of type 3 gives
            // "F_3" and a non-leaf gives "D_3". In GetFromWebAPI it reads the server's Leaf value,
            // before any asset-based change.
            return (hierarchy.Leaf ? 'F' : 'D') + "_" + hierarchy.IdTipoAgrupacion;
        }
    }
}
