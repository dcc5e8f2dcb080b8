/*
 * Loads the dashboard elements under a parent id, from a REST API when online or from a local
 * SQLite table when offline, and copies online results into that table. GetDashboard is the entry
 * point. It checks offline mode, calls GetFromWebAPI, drops elements without a hierarchy id,
 * stamps each element with the parent id and a ChildsOnLocalDB flag, then clears that parent's
 * cached rows and saves the new ones. SaveToDB also creates Hierarchy records for elements that
 * HierarchyManager does not yet have. Most failures are logged through the platform features
 * service and give null or no change; GetElementFromDatabaseAsync and MarkChildsOnLocalDBAsync let
 * exceptions reach the caller.
 */
namespace BelroFen.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Autofac;
    using Helpers;
    using BelroFen.Models;
    using Platform;
    using Refit;
    using Services.Rest;
    using Services.Settings;
    using SMFramework.Bootstrapping;
    using SMFramework.Database;
    using SMFramework.Repositories;
    using Xamarin.Forms;

    public class DashboardManager
    {
        private IDashboardApi _dashboardApi;
        private IHierarchyApi _hierarchyAPI;
        private IAppSettings _iAppSettings;
        private IDashboardRepository _iDashboardRepository;

        /// <summary>
        /// Both REST clients use the same base URL built from the app settings. The database is
        /// resolved from the bootstrapper container, so the container must be built before this
        /// constructor runs.
        /// </summary>
        public DashboardManager()
        {
            _iAppSettings = new AppSettings();
            _dashboardApi = RestService.For<IDashboardApi>(ApiHelper.GetUrlApi(_iAppSettings.Server, _iAppSettings.Port, _iAppSettings.ApiPath));
            _hierarchyAPI = RestService.For<IHierarchyApi>(ApiHelper.GetUrlApi(_iAppSettings.Server, _iAppSettings.Port, _iAppSettings.ApiPath));
            var db = Bootstrapper.Container.Resolve<ISQLiteDatabase>();
            _iDashboardRepository = new DashboardRepository(db);
        }

        /// <summary>
        /// Returns null if the web call fails. If the API returns an empty list, or every element
        /// lacks a hierarchy id, the empty list is returned and the cached rows for this parent are
        /// left as they were.
        /// </summary>
        public async Task<List<ElementoDashboard>> GetDashboard(int id, bool chargeInitPage)
        {
            try
            {
                // In offline mode only the cached rows for this parent are read, and the web API
                // is never called.
                if (await ConnectionManager.OffLineModeAsync())
                {
                    return await GetFromDatabase(id);
                }

                List<ElementoDashboard> dashboards = null;
                try
                {
                    dashboards = await GetFromWebAPI(id, chargeInitPage);

                    if (dashboards != null && dashboards.Count > 0)
                    {
                        // Elements with no hierarchy id are dropped before caching, because both
                        // the cache lookups and the upsert are keyed on that id.
                        dashboards.RemoveAll(a => a.Id_Elemento_Jerarquia == null);
                    }

                    if (dashboards != null && dashboards.Count > 0)
                    {
                        foreach (var e in dashboards)
                        {
                            e.Id_Padre = id;
                            // Folders take their ChildsOnLocalDB flag from the row already cached
                            // for the same element and parent, so a refresh keeps it. Queries
                            // always get true. Other widget types keep the value the API sent.
                            if (e.TipoDocumentoEnum == SellaNor.Enums.Dashboards.WidgetType.infolder)
                            {
                                var response = await GetElementFromDatabaseAsync(e.Id_Elemento_Jerarquia, e.Id_Padre);
                                if (response != null)
                                {
                                    e.ChildsOnLocalDB = response.ChildsOnLocalDB;
                                }
                                else
                                {
                                    e.ChildsOnLocalDB = false;
                                }
                            }
                            else if (e.TipoDocumentoEnum == SellaNor.Enums.Dashboards.WidgetType.inquery)
                            {
                                e.ChildsOnLocalDB = true;
                            }
                        }

                        // Deleting before saving removes cached rows that the API no longer
                        // returns. After the delete, the lookup in SaveToDB finds a row only if
                        // the delete failed or the list repeats an element.
                        await DeleteRecordsOfFather(id);

                        await SaveToDB(dashboards, id);
                    }
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                }

                // If saving fails after the fetch, the inner catch logs the error and the fetched
                // list is still returned.
                return dashboards;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);

                return null;
            }
        }

        /// <summary>
        /// Matches on both the element id and the parent id, and returns null when no cached row
        /// matches.
        /// </summary>
        public async Task<ElementoDashboard> GetElementFromDatabaseAsync(string idElementoJerarquia, int idPadre)
        {
            var response = await _iDashboardRepository.FirstOrDefaultAsync(s => s.Id_Elemento_Jerarquia.Equals(idElementoJerarquia) && s.Id_Padre.Equals(idPadre));

            return response;
        }

        private async Task<List<ElementoDashboard>> GetFromWebAPI(int id, bool chargeInitPage)
        {
            // The API is sent 3 on a phone and 1 on any other idiom; both branches overwrite the
            // starting value.
            var widthReduced = 3;
            if (Device.Idiom == TargetIdiom.Phone)
            {
                widthReduced = 3;
            }
            else
            {
                widthReduced = 1;
            }

            // The init-page endpoint ignores id. GetDashboard still uses id afterwards as the
            // parent id for caching.
            if (chargeInitPage)
            {
                try
                {
                    return await _hierarchyAPI.GetInitPageElements(widthReduced, ApiHelper.GetTokenBearer());
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);

                    return null;
                }
            }
            else
            {
                try
                {
                    return await _dashboardApi.GetDashboard(id, widthReduced, ApiHelper.GetTokenBearer());
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);

                    return null;
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the read fails.
        /// </summary>
        private async Task<List<ElementoDashboard>> GetFromDatabase(int id)
        {
            try
            {
                var response = await _iDashboardRepository.WhereAsync(s => s.Id_Padre == id);

                return response;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);

                return null;
            }
        }

        private async Task DeleteRecordsOfFather(int Id)
        {
            try
            {
                // The parent id is passed as a query parameter. Only rows for this parent are
                // removed.
                await _iDashboardRepository.Query("DELETE FROM ElementoDashboard WHERE Id_Padre=?", Id);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Runs synchronously. Errors are logged and then swallowed.
        /// </summary>
        internal void DeleteRecords()
        {
            try
            {
               _iDashboardRepository.DeleteRecords();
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
                return _iDashboardRepository.ExecuteScalar<int>("SELECT COUNT(*) FROM ElementoDashboard", 1);
            }
        }

        /// <summary>
        /// Gives a rough storage estimate of 85 per cached row, so 20 rows gives 1700. It returns 0
        /// if the count query throws.
        /// </summary>
        internal int GetSize()
        {
            int size = 0;
            try
            {
                size = 85 * Count;//se calcula el tamaño de un elemento del árbol y se multiplica por el número de elementos
            }
            catch (Exception)
            {
                size = 0;
            }

            return size;
        }

        private async Task SaveToDB(List<ElementoDashboard> list, int Id)
        {
            try
            {
                // Each element whose hierarchy id has no Hierarchy record gets a new one with Back
                // set and Id_Padre of -3. All new records are saved in one batch before the
                // dashboard rows.
                var hierarchyManager = new HierarchyManager();

                var hierarchyList = new List<Hierarchy>();

                for (int i = 0; i < list.Count; i++)
                {
                    var h = await hierarchyManager.GeHierarchyFromDatabaseByIDAsync(list[i].Id_Elemento_Jerarquia);

                    if (h == null)
                    {
                        // If Convert.ToInt32 cannot convert Id_Tipo_Jerarquia, it throws. The
                        // outer catch then logs the error, and none of the dashboard rows are
                        // saved.
                        hierarchyList.Add(new Hierarchy()
                        {
                            Back = true,
                            Id = list[i].Id_Elemento_Jerarquia,
                            IdTipoAgrupacion = Convert.ToInt32(list[i].Id_Tipo_Jerarquia),
                            Id_Padre = -3,
                            Leaf = list[i].EsHoja,
                            Nombre = list[i].Titulo,
                            Icon = list[i].Icon
                        });
                    }
                }

                if (hierarchyList.Count > 0)
                {
                    await hierarchyManager.SaveToDB(hierarchyList);
                }

                // Each element is upserted, keyed on its hierarchy id plus the parent id that
                // GetDashboard stamped on it. Null entries are skipped.
                foreach (var element in list)
                {
                    if (element != null)
                    {
                        var response = await _iDashboardRepository.FirstOrDefaultAsync(s => s.Id_Elemento_Jerarquia.Equals(element.Id_Elemento_Jerarquia) && s.Id_Padre.Equals(element.Id_Padre));
                        if (response != null)
                        {
                            await _iDashboardRepository.UpdateAsync(element);
                        }
                        else
                        {
                            await _iDashboardRepository.InsertAsync(element);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Sets the flag on every cached row with this element id, under any parent. Nothing here
        /// catches exceptions, so a failure reaches the caller.
        /// </summary>
        public async Task MarkChildsOnLocalDBAsync(string fatherID)
        {
            var dashboards = await _iDashboardRepository.WhereAsync(s => s.Id_Elemento_Jerarquia.Equals(fatherID));
            foreach (var dashboard in dashboards)
            {
                dashboard.ChildsOnLocalDB = true;
                await _iDashboardRepository.UpdateAsync(dashboard);
            }
        }
    }
}
