using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using SMFramework.Bootstrapping;
using SMFramework.Database;
using SMFramework.Repositories;
using Xamarin.Forms;
using Plugin.Connectivity;

namespace BelroFen.Managers
{
    public class AssetManager
    {
        private IAppSettings _iAppSettings;
        private IAssetRepository _iAssetRepository;
        private ISignalRepository _iSignalRepository;

        /// <summary>
        /// Instanciacion de la clase
        /// </summary>
        public AssetManager()
        {
            _iAppSettings = new AppSettings();

            // Both repositories share the one database instance resolved from the container. The
            // Bootstrapper must be configured before this constructor runs.
            var sqliteDatabase = Bootstrapper.Container.Resolve<ISQLiteDatabase>();
            _iAssetRepository = new AssetRepository(sqliteDatabase);
            _iSignalRepository = new SignalRepository(sqliteDatabase);
        }

        /// <summary>
        /// Retrieve childs list from tree
        /// </summary>
        /// <param name="idHierarchy">Hierarchy id</param>
        /// <param name="idAsset">Asset id</param>
        /// <returns></returns>
        public async Task<List<Hierarchy>> GetAssetList(int? idHierarchy, int? idAsset)
        {
            //Check Connectivity
            bool _offlineModeConnection = await ConnectionManager.OffLineModeAsync();

            List<Hierarchy> res = new List<Hierarchy>();
            List<AssetNode> lstAssets;

            if (_offlineModeConnection)
            {
                lstAssets = await GetFromDatabase(idHierarchy, idAsset);
            }
            else
            {
                //Recover from WebAPI
                lstAssets = await GetFromWebAPI(idHierarchy, idAsset);
                // A null result (API failure) or an empty one leaves the cache unchanged, and the
                // caller gets an empty list.
                if (lstAssets != null && lstAssets.Count > 0)
                {
                    for (int i = 0; i < lstAssets.Count; i++)
                    {
                        // The father ids are stamped before saving because the offline queries in
                        // GetFromDatabase filter on idHierarchyFather or idAssetFather.
                        lstAssets[i].idHierarchyFather = idHierarchy;
                        lstAssets[i].idAssetFather = idAsset;
                    }

                    //Guardamos la información en la BBDD local
                    await SaveToDB(lstAssets);

                    // The father is marked only after its children are saved, so ChildsOnLocalDB
                    // is set only when a cached child list exists. Calls with only a hierarchy id
                    // mark no father.
                    if (idAsset.HasValue)
                    {
                        await ChildsOnLocalDB(idAsset.Value, _offlineModeConnection);
                    }
                }
            }

            if (lstAssets != null && lstAssets.Count > 0)
            {
                for (int i = 0; i < lstAssets.Count; i++)
                {
                    res.Add(new Hierarchy
                    {
                        Back = true,
                        IdAsset = lstAssets[i].ID,
                        Nombre = lstAssets[i].Name,
                        IdTipoAgrupacion = 593,
                        Leaf = (lstAssets[i].CountChildren.HasValue ? lstAssets[i].CountChildren.Value == 0 : false),
                        isRealHierarchyLeafAsset = true,
                        Icon = $"F_593",
                        ChildsOnLocalDB = lstAssets[i].ChildsOnLocalDB
                    });
                }
            }

            return res;
        }

        /// <summary>
        /// Get asset's list signals paginated
        /// </summary>
        /// <param name="idHierarchy">Hierarchy id</param>
        /// <param name="idAsset">Asset id</param>
        /// <param name="top">Top rows</param>
        /// <param name="skip">Skip rows</param>
        /// <returns></returns>
        public async Task<PagedSignalAsset> GetAssetSignalsPaginated(int? idHierarchy, int? idAsset, int top, int skip)
        {
            PagedSignalAsset res;
            if (await ConnectionManager.OffLineModeAsync())
            {
                // Offline paging ignores top and skip. Every cached signal of the father comes
                // back as a single page, and TotalPuntos is the cached count.
                List<Signal> sigList = await GetAssetSignalsFromDatabase(idHierarchy, idAsset);

                res = new PagedSignalAsset();
                res.Puntos = sigList;
                res.TotalPuntos = sigList.Count;
            }
            else
            {
                res = await GetSignalsPaginatedFromWebAPI(idHierarchy, idAsset, top, skip);

                // Saves the page when it has rows, or when the first page is empty. A later empty
                // page (skip > 0, total 0) is never saved. A null response is not saved,
                // because GetSignalsPaginatedFromWebAPI returns null on failure.
                if (res != null && (res.TotalPuntos > 0 || (res.TotalPuntos == 0 && skip == 0)))
                {
                    foreach (var item in res.Puntos)
                    {
                        item.idHierarchyFather = idHierarchy;
                        item.idAssetFather = idAsset;
                    }

                    await SaveAssetSignalsToDB(res.Puntos, idHierarchy, idAsset);
                }
            }

            return res;
        }

        #region DB
        /// <summary>
        /// Get Hierarchys from WebAPI
        /// </summary>
        /// <param name="idHierarchy">Hierarchy id</param>
        /// <param name="idAsset">Asset id</param>
        /// <returns></returns>
        private async Task<List<AssetNode>> GetFromWebAPI(int? idHierarchy, int? idAsset)
        {
            List<AssetNode> res;
            try
            {
                res = await AssetManagementApi.GetAssetList(idHierarchy, idAsset, _iAppSettings.Server, _iAppSettings.Port, _iAppSettings.ApiPath, ApiHelper.Token);
            }
            catch (Exception e)
            {
                // On any API error this logs and returns null. GetAssetList treats null the same
                // as an empty result.
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                res = null;
            }
            return res;
        }

        /// <summary>
        /// Get asset's list signals paginated from WebAPI
        /// </summary>
        /// <param name="idHierarchy">Hierarchy id</param>
        /// <param name="idAsset">Asset id</param>
        /// <param name="top">Top rows</param>
        /// <param name="skip">Skip rows</param>
        /// <returns></returns>
        private async Task<PagedSignalAsset> GetSignalsPaginatedFromWebAPI(int? idHierarchy, int? idAsset, int top, int skip)
        {
            PagedSignalAsset res = null;

            try
            {
                res = await AssetManagementApi.GetAssetSignalsPaginated(idHierarchy, idAsset, top, skip, _iAppSettings.Server, _iAppSettings.Port, _iAppSettings.ApiPath, ApiHelper.Token);
            }
            catch (Exception e)
            {
                // On failure res stays null, and GetAssetSignalsPaginated skips saving on null.
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }

            return res;
        }

        /// <summary>
        /// Recover assets from database
        /// </summary>
        /// <param name="idHierarchy">Hierarchy id</param>
        /// <param name="idAsset">Asset id</param>
        /// <returns></returns>
        private async Task<List<AssetNode>> GetFromDatabase(int? idHierarchy, int? idAsset)
        {
            List<AssetNode> res = new List<AssetNode>();
            try
            {
                // The hierarchy id wins when both ids are set. With neither set, the result is
                // empty.
                if (idHierarchy != null)
                    res = await _iAssetRepository.Query("SELECT * FROM AssetNode WHERE idHierarchyFather=?", idHierarchy);
                else if (idAsset != null)
                    res = await _iAssetRepository.Query("SELECT * FROM AssetNode WHERE idAssetFather=?", idAsset);
            }
            catch (Exception e)
            {
                // On a database error the caller receives an empty list rather than an exception.
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                // something failed, to avoid problems, we set the list to empty
                res = new List<AssetNode>();
            }
            return res;
        }

        /// <summary>
        /// Get asset's list signals from database
        /// </summary>
        /// <param name="idHierarchy">Hierarchy id</param>
        /// <param name="idAsset">Asset id</param>
        /// <returns></returns>
        private async Task<List<Signal>> GetAssetSignalsFromDatabase(int? idHierarchy, int? idAsset)
        {
            List<Signal> res = new List<Signal>();
            try
            {
                // Same rule as for assets: hierarchy id first, then asset id, otherwise an empty
                // list.
                if (idHierarchy.HasValue)
                    res = await _iSignalRepository.Query("SELECT * FROM Signal WHERE idHierarchyFather=?", idHierarchy);
                else if (idAsset.HasValue)
                    res = await _iSignalRepository.Query("SELECT * FROM Signal WHERE idAssetFather=?", idAsset);
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                // something failed, to avoid problems, we set the list to empty
                res = new List<Signal>();
            }
            return res;
        }

        /// <summary>
        /// Clears only the asset repository. Signal rows are not deleted here.
        /// </summary>
        public void DeleteRecords()
        {
            try
            {
                _iAssetRepository.DeleteRecords();
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }
        #endregion

        #region Database Info
        /// <summary>
        /// Number of asset records in database
        /// </summary>
        internal int Count
        {
            get
            {
                // ExecuteScalar throws on a database error. GetSize catches that, but direct
                // readers of Count do not.
                int res = _iAssetRepository.ExecuteScalar<int>("SELECT COUNT(*) FROM AssetNode", 1);
                return res;
            }
        }

        /// <summary>
        /// Bytes used by assets
        /// </summary>
        /// <returns></returns>
        internal int GetSize()
        {
            int res = 0;
            try
            {
                // This is an estimate, not a measured size: the row count times an average of 84
                // bytes. For example, 1,000 assets gives 84,000. A failed count query gives 0.
                res = 84 * Count; // (Average item = 84 bytes)
            }
            catch (Exception e)
            {
                res = 0;
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
            return res;
        }
        #endregion

        /// <summary>
        /// Actualizamos el asset padre para poner a true el flag ChildsOnLocalDB
        /// </summary>
        /// <param name="fatherID">ID del padre</param>
        /// <param name="offlineMode">Indica si estamos en modo sin conexión</param>
        /// <returns></returns>
        public async Task ChildsOnLocalDB(int fatherID, bool offlineMode)
        {
            try
            {
                // In offline mode nothing was fetched, so the flag is left as it is.
                if (!offlineMode)
                {
                    //Buscamos el asset padre
                    AssetNode fatherAsset = await this._iAssetRepository.FirstOrDefaultAsync(s => s.ID.Equals(fatherID));

                    //Establecemos el flag de tener hijos en consulta local
                    fatherAsset.ChildsOnLocalDB = true;

                    //Actualizamos
                    await this._iAssetRepository.UpdateAsync(fatherAsset);
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Guardamos en la BBDD local la lista de Asset
        /// </summary>
        /// <param name="list">Lista de asset</param>
        /// <returns>--</returns>
        public async Task SaveToDB(List<AssetNode> list)
        {
            try
            {
                // Null entries are skipped. Any exception stops the loop, and the elements already
                // written stay saved.
                foreach (var element in list)
                {
                    if (element != null)
                    {
                        //Recuperamos el elemento si existe
                        AssetNode item = await this._iAssetRepository.FirstOrDefaultAsync(s => s.ID.Equals(element.ID));

                        if (item != null)
                        {
                            await this._iAssetRepository.UpdateAsync(element);
                        }
                        else
                        {
                            await this._iAssetRepository.InsertAsync(element);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Actualizamos los Asset para poner a false el flag ChildsOnLocalDB en los Asset que no tienen hijos
        /// </summary>
        /// <returns></returns>
        internal async Task SetLeafChildsOnLocalDbToFalseAsync()
        {
            try
            {
                //Get all the assets
                List<AssetNode> lst = await this._iAssetRepository.GetAllAsync();

                //Recorremos la lista
                for (int i = 0; i < lst.Count; i++)
                {
                    // The inner catch lets one failed update be logged without stopping the rest
                    // of the pass.
                    try
                    {
                        // A null CountChildren is not 0, so those assets keep their flag.
                        if (lst[i].CountChildren == 0)
                        {
                            lst[i].ChildsOnLocalDB = false;
                            await this._iAssetRepository.UpdateAsync(lst[i]);
                        }
                    }
                    catch (Exception e)
                    {
                        DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                    }

                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Guardamos en la BBDD local la lista de puntos
        /// </summary>
        /// <param name="list">Lista de puntos</param>
        /// <param name="idHierarchy">Hierarchy ID</param>
        /// <param name="idAsset">Asset ID</param>
        /// <returns></returns>
        private async Task SaveAssetSignalsToDB(List<Signal> list, int? idHierarchy, int? idAsset)
        {
            try
            {
                foreach (var element in list)
                {
                    if (element != null)
                    {
                        Signal item = null;

                        //Recuperamos el elemento si existe
                        if (idHierarchy.HasValue && element.idHierarchyFather.HasValue)
                        {
                            // A signal under a hierarchy matches on its father hierarchy and PID.
                            // A signal under an asset matches on PID and Id_Agrupacion, not on
                            // idAssetFather. Only the first matching row is reused.
                            List<Signal> lstSignals = await this._iSignalRepository.Query("SELECT * FROM Signal WHERE idHierarchyFather=? AND PID = ?", element.idHierarchyFather.Value, element.PID);
                            if (lstSignals != null && lstSignals.Count > 0)
                            {
                                item = lstSignals[0];
                            }
                        }
                        else if (idAsset.HasValue && element.idAssetFather.HasValue)
                        {
                            // This branch runs only when no hierarchy id was given. If both ids
                            // are null, item stays null and the signal is inserted as new.
                            item = await this._iSignalRepository.FirstOrDefaultAsync(s => s.PID.Equals(element.PID) && s.Id_Agrupacion.Equals(idAsset.Value));
                        }

                        //Create the element on database
                        if (item != null)
                        {
                            // Copying the stored IdAutoIncrement makes InsertOrReplace overwrite
                            // the existing row instead of adding a duplicate signal.
                            element.IdAutoIncrement = item.IdAutoIncrement;
                            await this._iSignalRepository.InsertOrReplaceWithChildrenAsync(element);
                        }
                        else
                        {
                            await this._iSignalRepository.InsertWithChildrenAsync(element);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Recuperamos el asset de la BBDD segun su ID
        /// </summary>
        /// <param name="id">ID del asset</param>
        /// <returns></returns>
        internal async Task<AssetNode> GetAssetListFromDatabaseByIDAsync(int id)
        {
            return await this._iAssetRepository.FirstOrDefaultAsync(s => s.ID.Equals(id));
        }
    }
}
