/*
 * Reads and caches signals for a grouping, choosing between a REST API and a local SQLite table
 * depending on whether the app is in offline mode. Online calls fetch a page of signals. Each
 * signal is stamped with its grouping id and upserted into SQLite through SaveToDB, so later
 * offline reads through GetFromDatabase can return the same rows. Favorites follow the same path
 * under the fixed grouping id -99, after the code makes sure a favorites hierarchy node exists. A
 * static part loads the state descriptions once through InitializeStates and shares them across
 * instances, and the status helpers resolve a status value against that list.
 */
using Autofac;
using SellaNor.States;
using SellaNor.States.Models;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using Refit;
using SMFramework.Bootstrapping;
using SMFramework.Database;
using SMFramework.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BelroFen.Managers
{
    public class SignalManager
    {
        private IAppSettings _appSettings;
        private ISignalsApi _iSignalApi;
        private ISignalRepository _iSignalRepository;
        /// <summary>
        /// Hierarchy id under which the favorites node is stored locally; the favorite signals
        /// themselves are saved under grouping id -99 instead.
        /// </summary>
        private string favoritesID = "-2";
        private static IRealTimeApi _realTimeApi;

        /// <summary>
        /// Shared by all instances and set only by InitializeStates; until that call completes this
        /// is null and the status helpers fall back to their defaults.
        /// </summary>
        private static List<DTOStatus> StatesInfo { get; set; }

        /// <summary>
        /// Needs the Bootstrapper container to be built already, since the SQLite database is
        /// resolved from it; the API URL is read from settings here, so a later settings change
        /// affects only new instances.
        /// </summary>
        public SignalManager()
        {
            _appSettings = new AppSettings();
            _iSignalApi = RestService.For<ISignalsApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath));
            var test = Bootstrapper.Container.Resolve<ISQLiteDatabase>();
            _iSignalRepository = new SignalRepository(test);
        }

        
        /// <summary>
        /// Same as the filtered overload with no search text.
        /// </summary>
        public async Task<PagedSignal> GetPagedSignals(int Id_Agrupacion, int _contPage, int _numReg)
        {
            return await GetPagedSignals(Id_Agrupacion, _contPage, _numReg, null);
        }

        /// <summary>
        /// Returns null when any step throws, including when GetFromWebAPI failed and returned
        /// null, because reading TotalPuntos then throws into the catch below.
        /// </summary>
        public async Task<PagedSignal> GetPagedSignals(int Id_Agrupacion, int _contPage, int _numReg, string filter)
        {
            try
            {
                bool offLineConnection = await ConnectionManager.OffLineModeAsync();
                if (offLineConnection)
                {
                    // Offline there is no paging: every stored row matching the grouping or filter
                    // is returned at once, TotalPuntos is just the row count, and _contPage and
                    // _numReg are ignored.
                    var _signals = await GetFromDatabase(Id_Agrupacion, filter);

                    PagedSignal pagedSignal = new PagedSignal()
                    {
                        Puntos = _signals,
                        TotalPuntos = _signals.Count
                    };

                    return pagedSignal;
                }
                else
                {
                    var list = await GetFromWebAPI(Id_Agrupacion, _contPage, _numReg, filter);

                    // Results are cached when the server reports any signals, or on the first page
                    // even when it reports none; a later page with a zero total is returned
                    // without touching the database.
                    if (list.TotalPuntos > 0
                        || (list.TotalPuntos == 0 && _contPage == 0))
                    {
                        foreach (var item in list.Puntos)
                        {
                            // Stamping the requested grouping lets SaveToDB match existing rows
                            // and lets offline queries by Id_Agrupacion find them.
                            item.Id_Agrupacion = Id_Agrupacion;
                        }

                        await SaveToDB(list.Puntos, Id_Agrupacion);
                    }

                    return list;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Count registers Favorites
        /// </summary>
        internal int Count
        {
            get
            {
                // Counts every cached signal across all groupings, favorites included.
                string sql = "SELECT COUNT(*) FROM Signal";
                int row = _iSignalRepository.ExecuteScalar<int>(sql, 1);
                return row;
            }
        }

        internal int GetSize()
        {
            int size = 0;
            try
            {
                // Estimates a size from the row count: 10 cached rows give 4200, and any failure
                // while counting gives 0.
                size = 420 * Count;
            }
            catch (Exception ex)
            {
                size = 0;
            }
            return size;

        }

        public async Task<PagedSignal> GetFavorites()
        {
            try
            {
                bool offLineConnection = await ConnectionManager.OffLineModeAsync();
                // Favorites use the fixed grouping -99 both for offline reads and for stamping the
                // rows saved online.
                int Id_Agrupacion = -99;
                //If offline mode all signals are on SQLite Db
                if (offLineConnection)
                {
                    var _signals = await GetFromDatabase(Id_Agrupacion);

                    PagedSignal pagedSignal = new PagedSignal()
                    {
                        Puntos = _signals,
                        TotalPuntos = _signals.Count
                    };

                    return pagedSignal;
                }
                else
                {
                    HierarchyManager _hierarchyManager = new HierarchyManager();
                    // Makes sure a local favorites node exists before its signals are cached. A
                    // missing node is created, and an existing node whose children are not yet
                    // marked local is saved again with IdTipoAgrupacion -99.
                    Hierarchy h = await _hierarchyManager.GeHierarchyFromDatabaseByIDAsync(favoritesID);
                    if (h == null)
                    {
                        List<Hierarchy> listHierarchy = new List<Hierarchy>();
                        listHierarchy.Add(new Hierarchy()
                        {
                            Back = true,
                            Id = favoritesID,
                            IdTipoAgrupacion = -99,
                            Id_Padre = -3,
                            Leaf = true,
                            Nombre = "Mis favoritos",
                            Icon = "F_579.png"
                        });
                        await _hierarchyManager.SaveToDB(listHierarchy);
                    }
                    else
                    {
                        if (!h.ChildsOnLocalDB)
                        {
                            List<Hierarchy> listHierarchy = new List<Hierarchy>();
                            h.IdTipoAgrupacion = -99;
                            listHierarchy.Add(h);
                            await _hierarchyManager.SaveToDB(listHierarchy);
                        }
                    }


                    await _hierarchyManager.ChildsOnLocalDB(favoritesID, offLineConnection);

                    // Unlike paged signals, favorites are cached only when the response holds at
                    // least one signal.
                    var list = await _iSignalApi.GetFavorites(ApiHelper.GetTokenBearer());
                    //add IdGroup
                    if (list.TotalPuntos > 0)
                    {
                        foreach (var item in list.Puntos)
                        {
                            item.Id_Agrupacion = Id_Agrupacion;
                        }

                        await SaveToDB(list.Puntos, Id_Agrupacion);
                    }

                    return list;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Get signals from Web Api.
        /// </summary>
        /// <returns></returns>
        private async Task<PagedSignal> GetFromWebAPI(int Id_Agrupacion, int _contPage, int _numReg, string filter)
        {
            try
            {
                // A null or empty filter selects the plain paged endpoint; otherwise the text goes
                // to the search endpoint.
                if (string.IsNullOrEmpty(filter))
                {
                    var list = await _iSignalApi.GetPagedSignals(Id_Agrupacion, _contPage, _numReg, ApiHelper.GetTokenBearer());

                    return list;
                }
                else
                {
                    var list = await _iSignalApi.GetPagedSignalsSearch(Id_Agrupacion, _contPage, _numReg, filter, ApiHelper.GetTokenBearer());

                    return list;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        private async Task<List<Signal>> GetFromDatabase(int Id_Agrupacion)
        {
            return await GetFromDatabase(Id_Agrupacion, null);
        }

        private async Task<List<Signal>> GetFromDatabase(int Id_Agrupacion, string filter)
        {
            try
            {
                List<Signal> list = new List<Signal>();
                IEnumerable<Signal> _signals;
                // Without a filter, rows are selected by grouping. With a filter, the match is on
                // PID or Descripcion containing the text, and the grouping id is not part of that
                // query.
                if (string.IsNullOrEmpty(filter))
                {
                    _signals = await _iSignalRepository.Query("SELECT * FROM Signal WHERE Id_Agrupacion=?", Id_Agrupacion);
                }
                else
                {
                    _signals = await _iSignalRepository.WhereAsync(s => s.PID.Contains(filter) || s.Descripcion.Contains(filter));
                }


                list = new List<Signal>(_signals.Count());
                // Each row is reloaded by IdAutoIncrement together with its child relations, one
                // database call per signal, so the list holds fully populated signals in query
                // order.
                foreach (var signal in _signals)
                {
                    list.Add(await _iSignalRepository.GetWithChildrenAsync(signal.IdAutoIncrement));
                }

                return list;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Removes the cached signals of one grouping; callers cannot await it, and failures are
        /// only logged.
        /// </summary>
        private async void DeleteRecords(int Id_Agrupacion)
        {
            try
            {
                await _iSignalRepository.Query("DELETE FROM Signal WHERE Id_Agrupacion=?", Id_Agrupacion);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Clears the signal table through the repository; exceptions are logged, not rethrown.
        /// </summary>
        public void DeleteRecords()
        {
            try
            {
                _iSignalRepository.DeleteRecords();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Upserts each signal keyed by PID plus grouping, so the same PID can be stored once per
        /// grouping.
        /// </summary>
        private async Task SaveToDB(List<Signal> list, int Id_Agrupacion)
        {
            try
            {
                foreach (var element in list)
                {
                    // Null entries are skipped. An exception on one element ends the loop, so
                    // earlier elements stay saved and later ones are not written.
                    if (element != null)
                    {
                        Signal existing = await _iSignalRepository.FirstOrDefaultAsync(s => s.PID.Equals(element.PID) && s.Id_Agrupacion.Equals(Id_Agrupacion));

                        if (existing != null)
                        {
                            // Copying the stored key makes the replace overwrite that row instead
                            // of inserting a duplicate.
                            element.IdAutoIncrement = existing.IdAutoIncrement;
                            await _iSignalRepository.InsertOrReplaceWithChildrenAsync(element);
                        }
                        else
                            await _iSignalRepository.InsertWithChildrenAsync(element);
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Must complete before GetPriorityStateInfo or GetStatusInfo can give real results; being
        /// static, it builds its own settings and API client.
        /// </summary>
        public static async Task InitializeStates()
        {
            AppSettings _appSettings = new AppSettings();
            _realTimeApi = RestService.For<IRealTimeApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath));

            StatesInfo = await _realTimeApi.GetStatusInfo(ApiHelper.GetTokenBearer());
        }

        public DTOStatus GetPriorityStateInfo(int status)
        {
            try
            {
                // PriorityState picks one state for the status value from the shared list; its
                // Mascara then locates the matching DTOStatus, and Find returns null when no entry
                // matches.
                StatusPoint statusPoint = States.PriorityState(status, StatesInfo.Cast<StatusPoint>().ToList());
                int priorityStatus = Convert.ToInt32(statusPoint.Mascara);
                DTOStatus infoState = StatesInfo.Find(s => s.Mascara == priorityStatus);
                return infoState;
            }
            catch (Exception ex)
            {
                // Any failure, for example when StatesInfo is not loaded yet, yields a state with
                // Mascara 0, an empty description and a green style.
                return new DTOStatus { Mascara = 0, Descripcion = "", Estilo = "#009900" };
            }
        }

        public List<DTOStatus> GetStatusInfo(int status, bool includeNormal = false)
        {
            List<DTOStatus> configurableListStatus = new List<DTOStatus>();
            try
            {
                // If resolving the states throws, the list stays empty and the error is dropped.
                configurableListStatus = States.AllStates<DTOStatus>(status, StatesInfo, includeNormal);
            }
            catch (Exception ex)
            {
            }

            try
            {
                if (!includeNormal)
                {
                    // When normal is excluded, the entry with Mascara 0 is removed only if it sits
                    // after the first position, because the check requires an index greater than
                    // 0.
                    int indexNormal = configurableListStatus.FindIndex(s => s.Mascara == 0);
                    if (indexNormal > 0)
                        configurableListStatus.RemoveAt(indexNormal);
                }
            }
            catch (Exception ex)
            {
            }

            return configurableListStatus;
        }

        /// <summary>
        /// Joins the descriptions with commas and no trailing separator: descriptions A, B and C
        /// give A,B,C, and an empty list gives an empty string.
        /// </summary>
        public string FormatStringStates(List<DTOStatus> statusInfo)
        {
            string tooltip = "";
            if (statusInfo.Count > 0)
            {
                for (int i = 0; i < statusInfo.Count; i++)
                {
                    tooltip = tooltip + statusInfo[i].Descripcion + (i != statusInfo.Count - 1 ? "," : "");
                }
            }

            return tooltip;
        }        
    }
}
