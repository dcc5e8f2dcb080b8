/*
 * Loads dashboard screens and their widgets for a given parent id, from the web API when the
 * device is online and from the local SQLite store when it is offline, and keeps that store in
 * step with what the server returned. GetDashboard drives the online path: it asks GetFromWebAPI
 * for the screens, re-keys and filters their widgets, carries over each hierarchy widget's
 * ChildsOnLocalDB flag from the stored row, clears that parent's old widget rows and hands the
 * list to SaveToDB, which also registers unknown hierarchy entries through HierarchyManager.
 * Errors are logged through the platform service and end in null or a skipped step rather than
 * being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelroFen.Services.Rest;
using Refit;
using BelroFen.Helpers;
using BelroFen.Services.Settings;
using BelroFen.Models;
using SMFramework.Repositories;
using Xamarin.Forms;
using BelroFen.Platform;
using SMFramework.Bootstrapping;
using Autofac;
using SMFramework.Database;

namespace BelroFen.Managers
{
    public class DashboardManager27
    {
        IDashboardApi27 _dashboardApi;
        IHierarchyApi27 _hierarchyAPI;
        IAppSettings _iAppSettings;
        IDashboardRepository _iDashboardRepository;
        ITransitionDashboardRepository _iTransitionDashboardRepository;

        /// <summary>
        /// Settings are read once here, so both API clients share the same base URL for the life of
        /// the instance, and both repositories work on the one database resolved from the
        /// container.
        /// </summary>
        public DashboardManager27()
        {
            _iAppSettings = new AppSettings();
            _dashboardApi = RestService.For<IDashboardApi27>(ApiHelper.GetUrlApi(_iAppSettings.Server, _iAppSettings.Port, _iAppSettings.ApiPath));
            _hierarchyAPI = RestService.For<IHierarchyApi27>(ApiHelper.GetUrlApi(_iAppSettings.Server, _iAppSettings.Port, _iAppSettings.ApiPath));
            var database = Bootstrapper.Container.Resolve<ISQLiteDatabase>();
            _iDashboardRepository = new DashboardRepository(database);
            _iTransitionDashboardRepository = new TransitionDashboardRepository(database);
        }
        /// <summary>
        /// Gestiona los dashboard desde la web API y desde Base de Datos.
        /// </summary>
        /// <returns>Lista de Dashboards</returns>
        public async Task<List<DTODashboardTransition>> GetDashboard(int id, bool chargeInitPage)
        {
            try
            {
                // Offline, the server is not asked at all and the stored screens for this id are
                // returned sorted by Order; if the database read gives null, the sort throws and
                // the outer catch returns null.
                if (await ConnectionManager.OffLineModeAsync())
                {
                    List<DTODashboardTransition> dashboards = await GetFromDatabase(id);
                    dashboards = dashboards.OrderBy(s => s.Order).ToList();
                    return dashboards;
                }
                List<DTODashboardTransition> response = null;
                try
                {
                    // GetFromWebAPI returns null on any API error, so a failed call leaves the
                    // local store untouched and null is returned; an empty list is also returned
                    // as is, without saving.
                    response = await GetFromWebAPI(id, chargeInitPage);
                    if (response != null && response.Count > 0)
                    {
                        bool clearOld = false;
                        for (int i = 0; i < response.Count; i++)
                        {
                            List<ElementoDashboard> elements = null;
                            try
                            {

                                elements = response[i].DashboardElements;
                                if (elements != null && elements.Count > 0)
                                {
                                    // Widgets with no hierarchy id are dropped here, before
                                    // re-keying, so they are neither saved as widget rows nor
                                    // registered as hierarchy entries in SaveToDB.
                                    elements.RemoveAll(a => a.Id_Elemento_Jerarquia == null);
                                }

                                // Every screen is stored under the requested id, even on the
                                // init-page path where the server was not given that id, so
                                // GetFromDatabase(id) finds them later.
                                response[i].Id = id;
                                if (elements != null && elements.Count > 0)
                                {
                                    foreach (ElementoDashboard element in elements)
                                    {
                                        element.Id_Padre = id;
                                        if (element.TipoDocumentoEnum == SellaNor.Enums.Dashboards.WidgetType.Hierarchy)
                                        {
                                            // This lookup reads the row saved on an earlier visit,
                                            // which is why it must run before
                                            // DeleteRecordsOfFather below; after that delete the
                                            // stored flag would be gone and every hierarchy widget
                                            // would fall back to false.
                                            ElementoDashboard elementdb = await GetElementFromDatabaseAsync(element.Id_Elemento_Jerarquia, element.Id_Padre);
                                            if (elementdb != null)
                                            {
                                                element.ChildsOnLocalDB = elementdb.ChildsOnLocalDB;
                                            }
                                            else
                                            {
                                                element.ChildsOnLocalDB = false;
                                            }

                                        }
                                        else if (element.TipoDocumentoEnum == SellaNor.Enums.Dashboards.WidgetType.Document)
                                        {
                                            // Document widgets are marked as present locally;
                                            // widgets of any other type keep whatever flag came
                                            // from the server.
                                            element.ChildsOnLocalDB = true;
                                        }
                                    }
                                     // Every widget on the screen is re-keyed to this id, so
                                     // clearing the old rows for the same parent before saving
                                     // keeps widgets that were dropped on the server from staying
                                     // in the local copy. This runs once, after every screen is
                                     // read, only when a filtered list still has widgets.
                                     clearOld = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one screen is logged and the loop moves on, so the
                                // remaining screens are still processed and saved.
                                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                            }
                        }
                        if (clearOld)
                        {
                            await DeleteRecordsOfFather(id);
                        }
                        // Sorting happens after the delete, and the sorted list is both saved and
                        // returned, so the caller sees the same order as the offline path.
                        response = response.OrderBy(s => s.Order).ToList();
                        await SaveToDB(response, id);
                    }
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                }
                // This is the server's list as modified above, returned even if SaveToDB failed,
                // since that method logs its own errors.
                return response;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }
        public async Task<ElementoDashboard> GetElementFromDatabaseAsync(string idElementoJerarquia, int idPadre)
        {
            // Returns the first stored widget that matches both the hierarchy id and the parent
            // id, or null when this parent has never saved it.
            return await _iDashboardRepository.FirstOrDefaultAsync(s => s.Id_Elemento_Jerarquia.Equals(idElementoJerarquia) && s.Id_Padre.Equals(idPadre));
        }
        /// <summary>
        /// Método que recupera los dashboards desde la web API
        /// </summary>
        private async Task<List<DTODashboardTransition>> GetFromWebAPI(int id, bool chargeInitPage)
        {
            // Phones ask the server for 3 levels of nesting and every other idiom for 1.
            int Levels = 3;
            if (Device.Idiom == TargetIdiom.Phone)
            {
                Levels = 3;
            }
            else
            {
                Levels = 1;
            }
            // With chargeInitPage set, the init-page endpoint is used and the id is not sent;
            // otherwise the dashboard for that id is requested.
            if (chargeInitPage)
            {
                try
                {
                    return await _hierarchyAPI.GetInitPageElements(Levels, ApiHelper.GetTokenBearer());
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
                    return await _dashboardApi.GetDashboard(id, Levels, ApiHelper.GetTokenBearer());
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                    return null;
                }
            }


        }
        /// <summary>
        /// Método que recupera los dashboards desde la base de datos
        /// </summary>
        private async Task<List<DTODashboardTransition>> GetFromDatabase(int id)
        {
            try
            {
                // The Where query returns the screens without their widgets, so each one is
                // reloaded below with its children by its auto-increment key.
                var result = await _iTransitionDashboardRepository.WhereAsync(s => s.Id == id);
                if (result != null)
                {
                    for (int i = 0; i < result.Count; i++)
                    {
                        try
                        {
                            // If reloading one screen fails, the entry from the Where query stays
                            // in the list, so that screen comes back without its widgets instead
                            // of being removed.
                            result[i] = await _iTransitionDashboardRepository.GetWithChildrenAsync(result[i].Id_AutoIncrement);
                        }
                        catch (Exception ex)
                        {
                            DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                        }
                    }
                }
                // On a failed query the catch returns null, which the offline path in GetDashboard
                // does not handle itself.
                return result;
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
                // The parent id is passed as a parameter to the placeholder; only widget rows are
                // removed, while screen rows are updated in place by SaveToDB.
                await _iDashboardRepository.Query("DELETE FROM ElementoDashboard WHERE Id_Padre=?", Id);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }
        internal void DeleteRecords()
        {
            try
            {
                // Both tables are emptied in this order; if the first delete throws, the second
                // one is skipped and the error is only logged.
                _iDashboardRepository.DeleteRecords();
                _iTransitionDashboardRepository.DeleteRecords();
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
        internal int CountTransitionDash
        {
            get
            {
                return _iTransitionDashboardRepository.ExecuteScalar<int>("SELECT COUNT(*) FROM DTODashboardTransition", 1);
            }
        }
        internal int GetSize()
        {
            int result = 0;
            try
            {
                // The size is a weighted sum of both row counts; with 10 widget rows and 2 screen
                // rows it is 85 × 10 + 32 × 2 = 914, and any error in counting gives 0.
                result = (85 * Count);
                result += (32 * CountTransitionDash);
            }
            catch (Exception)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Salva el dashboard en la BD.
        /// </summary>
        private async Task SaveToDB(List<DTODashboardTransition> dash, int Id)
        {
            try
            {
                // One HierarchyManager serves every screen; since the try surrounds the whole
                // loop, an error on one screen stops the screens after it.
                HierarchyManager hierarchyManager = new HierarchyManager();
                for (int i = 0; i < dash.Count; i++)
                {
                    List<ElementoDashboard> elements = dash[i].DashboardElements;
                    int idDash = dash[i].Id;
                    int orderDash = dash[i].Order;
                    // A stored screen with the same Id and Order is reused by copying its
                    // auto-increment key, so the replace updates that row and its children instead
                    // of adding a duplicate.
                    var old = await _iTransitionDashboardRepository.FirstOrDefaultAsync(s => s.Id == idDash && s.Order == orderDash);
                    if (old != null)
                    {
                        //Copiar Id
                        dash[i].Id_AutoIncrement = old.Id_AutoIncrement;
                        await _iTransitionDashboardRepository.InsertOrReplaceWithChildrenAsync(dash[i]);
                    }
                    else
                    {
                        await _iTransitionDashboardRepository.InsertWithChildrenAsync(dash[i]);
                    }
                    List<Hierarchy> hierarchies = new List<Hierarchy>();
                    // A screen that has no element list adds no hierarchy entries.
                    for (int j = 0; elements != null && j < elements.Count; j++)
                    {
                        // Only hierarchy ids not yet in the hierarchy table are collected, so
                        // entries that already exist are never overwritten from widget data.
                        if (await hierarchyManager.GeHierarchyFromDatabaseByIDAsync(elements[j].Id_Elemento_Jerarquia) == null)
                        {
                            hierarchies.Add(new Hierarchy
                            {
                                Back = true,
                                Id = elements[j].Id_Elemento_Jerarquia,
                                IdTipoAgrupacion = Convert.ToInt32(elements[j].Id_Tipo_Jerarquia),
                                Id_Padre = -3,
                                Leaf = elements[j].EsHoja,
                                Nombre = elements[j].Titulo,
                                Icon = elements[j].Icon
                            });
                        }
                    }
                    if (hierarchies.Count > 0)
                    {
                        // New entries are saved in one batch per screen, and nothing is written
                        // when every id was already known.
                        await hierarchyManager.SaveToDB(hierarchies);
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }
    }
}
