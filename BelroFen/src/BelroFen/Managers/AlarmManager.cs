/*
 * Fetches alarms, alarm filters, the duration limit and severity metadata from a Refit REST client
 * and mirrors them into local SQLite repositories, so the same calls can be answered from the
 * database when the app is offline. Online paths call the API first, stamp each alarm with the
 * group key it was requested under, then upsert by (Id, Id_Agrupacion). Offline paths, chosen by a
 * parameter or by ConnectionManager, read the cached rows back or return null. Severity data lives
 * in static state, so InitializeSeverities should run before colours or images are requested.
 * Every failure is logged through the platform service and turned into null, false or an empty
 * result instead of being thrown.
 */
using Autofac;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using Refit;
using SMFramework.Bootstrapping;
using SMFramework.Database;
using SMFramework.Interfaces;
using SMFramework.Repositories;
using SMFramework.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BelroFen.Managers
{
    /// <summary>
    /// Instance methods share one REST client and three repositories built over the same SQLite
    /// database, while the severity cache, image cache and duration limit are static and shared by
    /// all instances.
    /// </summary>
    public class AlarmManager
    {
        private IAppSettings _appSettings;
        private IAlarmsApi _iAlarmsApi;
        private IAlarmRepository _iAlarmRepository;
        private IAlarmFilterRepository _iAlarmFilterRepository;
        private ISeveritiesRepository _severitiesRepository;

        /// <summary>
        /// Filled only by InitializeSeverities, keyed by severity number; GetSeverityColor,
        /// LoadImageSeveritiesAsync and the image helpers read it and treat null or a missing key
        /// as no data.
        /// </summary>
        private static Dictionary<int, Severity> SeveritiesInfo { get; set; }

        /// <summary>
        /// Filter row Id under which GetPersonalizedFilterAsync stores and reloads the user's own
        /// filter in the AlarmFilter table.
        /// </summary>
        public static int idPersonalizedFilter = -99;
        public static int idNoSaveFilter = -95;

        /// <summary>
        /// In-memory cache of severity icon bytes keyed by severity number, filled by
        /// LoadImageSeveritiesAsync from images already on disk.
        /// </summary>
        public static Dictionary<int, byte[]> SeveritiesImgs { get; set; } = new Dictionary<int, byte[]>();

        /// <summary>
        /// Replaced by InitializeDurationMaximum; until then, or if that call fails, this default
        /// stays in effect.
        /// </summary>
        public static int DurationMaximum { get; set; } = 2592000; // 30 days

        /// <summary>
        /// Width and height passed to the image API when severity icons are downloaded, so the 20
        /// becomes the strings "20", "20".
        /// </summary>
        public static readonly int SEVERITY_IMAGE_SIZE = 20;
               
        /// <summary>
        /// Group key written into Id_Agrupacion for alarms returned by the active-alarms endpoints,
        /// so they share the Alarm table with hierarchy pages but can be queried apart.
        /// </summary>
        private int Id_ActiveAlarms = -99;
        
        /// <summary>
        /// The REST client URL is built once from the settings read here, so later changes to
        /// server, port or path do not reach this instance. The database is resolved from the
        /// bootstrap container and shared by all three repositories.
        /// </summary>
        public AlarmManager()
        {
            _appSettings = new AppSettings();
            _iAlarmsApi = RestService.For<IAlarmsApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath));
            var sqLiteDatabase = Bootstrapper.Container.Resolve<ISQLiteDatabase>();
            _severitiesRepository = new SeveritiesRepository(sqLiteDatabase);
            _iAlarmRepository = new AlarmRepository(sqLiteDatabase);
            _iAlarmFilterRepository = new AlarmFilterRepository(sqLiteDatabase);
        }

        #region AlarmFiltered

        /// <summary>
        /// Offline, returns a page from the cache. Online, fetches the page for Id_Jerarquia, tags
        /// each alarm with that group and upserts it before returning the list. An empty or null
        /// API result is returned as is and nothing is saved.
        /// </summary>
        public async Task<List<Alarm>> GetPagedAlarms(bool offline, int Id_Jerarquia, int numReg, int skip)
        {
            try
            {
                if (offline)
                {
                    return await GetFromDatabase(Id_Jerarquia, numReg, skip);
                }

                // get from API
                var res = await GetFromWebAPI(Id_Jerarquia, numReg, skip);
                if (res != null && res.Count > 0)
                {
                    foreach (var alarm in res)
                    {
                        // The API result does not carry the group it was requested for; setting it
                        // here is what lets GetFromDatabase find these rows offline.
                        alarm.Id_Agrupacion = Id_Jerarquia;
                    }
                    await SaveToDB(res, Id_Jerarquia); 
                }
                
                return res; 
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Filtered search is online only: offline mode returns null and no cache is read or
        /// written. The request goes through AlarmsApi with the server settings and ApiHelper.Token
        /// rather than through the instance REST client.
        /// </summary>
        public async Task<List<Alarm>> GetPagedFilterAlarms(bool offlineMode, int numReg, int skip,
            DateTime startDate, DateTime? endDate, SellaNor.WebAPI.Basic.Enums.Severity? severity, bool? actives, bool? acknowledged,
            int durationFrom, int durationTo, List<string> tags)
        {
            try
            {
                if (offlineMode)
                {
                    return null;
                }

                try
                {
                    // The inner catch logs and falls through to return null, so the outer catch
                    // only sees failures outside this call.
                    return await AlarmsApi.GetPagedFilterAlarms(numReg, skip, startDate, endDate, severity,
                        actives, acknowledged, durationFrom, durationTo, tags, _appSettings.Server,
                        _appSettings.Port, _appSettings.ApiPath, ApiHelper.Token);
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                }

                return null;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Same filters as GetPagedFilterAlarms plus lastCheckDate, for fetching changes since a
        /// previous check; it decides offline mode itself through ConnectionManager and never
        /// touches the database.
        /// </summary>
        public async Task<List<Alarm>> GetPagedFilterAlarmsUpdates(DateTime lastCheckDate,
            DateTime startDate, DateTime? endDate, SellaNor.WebAPI.Basic.Enums.Severity? severity, bool? actives, bool? acknowledged,
            int durationFrom, int durationTo, List<string> tags)
        {
            try
            {
                if (await ConnectionManager.OffLineModeAsync())
                {
                    return null;
                }

                try
                {
                    return await AlarmsApi.GetPagedFilterAlarmsUpdates(lastCheckDate, startDate, endDate, severity,
                        actives, acknowledged, durationFrom, durationTo, tags, _appSettings.Server,
                        _appSettings.Port, _appSettings.ApiPath, ApiHelper.Token);
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                }

                return null;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        #endregion

        #region AlarmFilters

        /// <summary>
        /// Offline, reads the filter stored under Id_Jerarquia. Online, fetches it and stores it
        /// under that Id for later offline use. A failed fetch leaves the result null; a null
        /// filter from the API is still passed to the save step, which logs the resulting error.
        /// </summary>
        public async Task<AlarmFilter> GetFilterOfAlarm(bool offline, int Id_Jerarquia)
        {
            AlarmFilter filter = null;
            try
            {
                if (offline) //cargamos de base de datos
                {
                    filter = await GetAlarmFilterFromDBAsync(Id_Jerarquia);
                }
                else //cargamos de rest
                {
                    try
                    {
                        filter = await _iAlarmsApi.GetFiltersOf(Id_Jerarquia, ApiHelper.GetTokenBearer());
                        await SaveAlarmFilterFromDB(filter, Id_Jerarquia);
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

            return filter;
        }

        #endregion

        #region Alarm

        /// <summary>
        /// Fetches alarms changed since date for one group and upserts them like GetPagedAlarms.
        /// Offline it returns null rather than reading the cache, since the database holds no
        /// record of what changed.
        /// </summary>
        public async Task<List<Alarm>> GetUpdatesAlarms(DateTime date, int Id_Jerarquia)
        {
            try
            {
                if (await ConnectionManager.OffLineModeAsync())
                {
                    return null;
                }

                //get from API
                var res = await GetUpdatesFromWebAPI(date, Id_Jerarquia);
                if (res != null && res.Count > 0)
                {
                    foreach (var alarm in res)
                    {
                        alarm.Id_Agrupacion = Id_Jerarquia;
                    }
                    await SaveToDB(res, Id_Jerarquia);
                }

                return res;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Offline, returns every cached row in the active-alarms group, ignoring numReg. Online,
        /// fetches up to numReg active alarms, files them under Id_ActiveAlarms and upserts them.
        /// </summary>
        public async Task<List<Alarm>> GetActiveAlarms(bool offline, int numReg)
        {
            try
            {
                // get from database
                if (offline)
                {
                    return await GetActivesFromDatabase(Id_ActiveAlarms);
                }

                // get from API
                var res = await GetFromActiveAlarmsWebAPIAsync(numReg);
                if (res != null && res.Count > 0)
                {
                    foreach (var alarm in res)
                    {
                        alarm.Id_Agrupacion = Id_ActiveAlarms;
                    }
                    await SaveToDB(res, Id_ActiveAlarms);
                }

                return res;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Online-only delta of active alarms since date, stored under the same group key as
        /// GetActiveAlarms so later offline reads include these changes.
        /// </summary>
        public async Task<List<Alarm>> GetActiveUpdatesAlarms(DateTime date)
        {
            try
            {
                if (await ConnectionManager.OffLineModeAsync())
                {
                    return null;
                }

                //get from API
                var res = await GetActiveUpdatesFromWebAPI(date);
                if (res != null && res.Count > 0)
                {
                    foreach (var alarm in res)
                    {
                        alarm.Id_Agrupacion = Id_ActiveAlarms;
                    }
                    await SaveToDB(res, Id_ActiveAlarms);
                }

                return res;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Loads the personalized filter, or on first use creates a default one starting at the
        /// current UTC time with no end, severity, tags or state restrictions, and saves it so the
        /// next call reads it back from the database.
        /// </summary>
        internal async Task<AlarmFilter> GetPersonalizedFilterAsync()
        {
            var personalizedFilter = await GetAlarmFilterFromDBAsync(idPersonalizedFilter);
            if (personalizedFilter == null)
            {
                personalizedFilter = new AlarmFilter
                {
                    Id = idPersonalizedFilter,
                    StartDate = DateTime.UtcNow,
                    EndDate = null,
                    SelectedIndexRange = 0,
                    Actives = null,
                    Acknowledged = null,
                    DurationFrom = 0,
                    DurationTo = -1,
                    RealTime = false,
                    Severity = null,
                    Tags = null
                };
                await SaveAlarmFilterFromDB(personalizedFilter, idPersonalizedFilter);
            }
            return personalizedFilter;
        }

        /// <summary>
        /// Checks that a parent row exists before loading it with its children, so a missing Id
        /// yields null without calling GetWithChildrenAsync; any exception also yields null.
        /// </summary>
        internal async Task<AlarmFilter> GetAlarmFilterFromDBAsync(int idFilter)
        {
            try
            {
                var parent = await _iAlarmFilterRepository.FirstOrDefaultAsync(s => s.Id.Equals(idFilter));
                if (parent == null)
                {
                    return null;
                }

                return await _iAlarmFilterRepository.GetWithChildrenAsync(idFilter);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
            return null;
        }

        /// <summary>
        /// Forces filter.Id to idFilter first, so whatever Id the caller's object had, the row is
        /// stored under the requested key. An existing row is replaced together with its children;
        /// otherwise a new row and children are inserted.
        /// </summary>
        internal async Task SaveAlarmFilterFromDB(AlarmFilter filter, int idFilter)
        {
            try
            {
                filter.Id = idFilter;

                var parent = await _iAlarmFilterRepository.FirstOrDefaultAsync(s => s.Id.Equals(idFilter));
                if (parent != null)
                {
                    await _iAlarmFilterRepository.InsertOrReplaceWithChildrenAsync(filter);
                }
                else
                {
                    await _iAlarmFilterRepository.InsertWithChildrenAsync(filter);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        #endregion

        #region information

        /// <summary>
        /// Both counts run a scalar SQL query on each access, so every read goes to the database.
        /// </summary>
        internal int Count => _iAlarmRepository.ExecuteScalar<int>("SELECT COUNT(*) FROM Alarm", 1);
        internal int CountFilters => _iAlarmFilterRepository.ExecuteScalar<int>("SELECT COUNT(*) FROM AlarmFilter", 1);

        /// <summary>
        /// Estimates cache size as 266 per alarm plus 156 per filter; for 10 alarms and 2 filters
        /// that is 2660 + 312 = 2972. If either count query throws, the result is 0.
        /// </summary>
        internal int GetSize()
        {
            var res = 0;
            try
            {
                res = 266 * Count;   // Media ponderada del peso del objeto
                res += 156 * CountFilters;
            }
            catch (Exception)
            {
                res = 0;
            }

            return res;
        }

        #endregion

        #region privateMethods

        // Database

        private async Task<List<Alarm>> GetFromWebAPI(int Id_Jerarquia, int numReg, int skip)
        {
            try
            {
                // Each request carries a bearer token fetched from ApiHelper at call time;
                // failures are logged and returned as null, which the public callers treat as
                // nothing to save.
                return await _iAlarmsApi.GetPagedAlarms(Id_Jerarquia, numReg, skip, ApiHelper.GetTokenBearer());
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        private async Task<List<Alarm>> GetUpdatesFromWebAPI(DateTime date, int Id_Jerarquia)
        {
            try
            {
                // The date is sent as its own year-month-day, a literal T, then 24-hour hours,
                // minutes and seconds, with no fractional seconds or offset and no time-zone
                // conversion.
                return await _iAlarmsApi.GetUpdates(date.ToString("yyyy-MM-dd") + "T" + date.ToString("HH:mm:ss"), Id_Jerarquia, ApiHelper.GetTokenBearer());
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        private async Task<List<Alarm>> GetFromActiveAlarmsWebAPIAsync(int numReg)
        {
            try
            {
                // numReg is passed to the endpoint as the count of active alarms wanted.
                return await _iAlarmsApi.GetActiveAlarms(numReg, ApiHelper.GetTokenBearer());
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        private async Task<List<Alarm>> GetActiveUpdatesFromWebAPI(DateTime date)
        {
            try
            {
                // Formats date the same way as GetUpdatesFromWebAPI; this endpoint takes no group,
                // since active alarms are tied to a single group key.
                return await _iAlarmsApi.GetActiveUpdates(date.ToString("yyyy-MM-dd") + "T" + date.ToString("HH:mm:ss"), ApiHelper.GetTokenBearer());
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Loads every cached alarm of the group, newest Date first, then pages in memory: skip 20
        /// and numReg 10 return the 21st to 30th newest rows. An empty list is returned without
        /// paging.
        /// </summary>
        private async Task<List<Alarm>> GetFromDatabase(int Id_Jerarquia, int _numReg, int _nextRegister)
        {
            try
            {
                var res = await _iAlarmRepository.Query("SELECT * FROM Alarm WHERE Id_Agrupacion = ? ORDER BY Date DESC", Id_Jerarquia);
                if (res != null && res.Count > 0)
                {
                    res = res.Skip(_nextRegister).Take(_numReg).ToList();
                }
                return res;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        private async Task<List<Alarm>> GetActivesFromDatabase(int Id_Agrupacion)
        {
            try
            {
                // No ordering or limit is applied, so the rows come back in whatever order the
                // database returns them.
                return await _iAlarmRepository.Query("SELECT * FROM Alarm WHERE Id_Agrupacion=?", Id_Agrupacion);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Removes the cached alarms of a single group by running a DELETE statement through the
        /// repository's Query method.
        /// </summary>
        private async void DeleteRecords(int Id_Agrupacion)
        {
            try
            {
                await _iAlarmRepository.Query("DELETE FROM Alarm WHERE Id_Agrupacion=?", Id_Agrupacion);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Asks the alarm and filter repositories to delete their records; severities and images on
        /// disk are left in place.
        /// </summary>
        public void DeleteRecords()
        {
            try
            {
                _iAlarmRepository.DeleteRecords();
                _iAlarmFilterRepository.DeleteRecords();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Upserts one alarm at a time, matching an existing row on both Id and Id_Agrupacion, so
        /// the same alarm can be cached once per group. Null entries are skipped. An exception
        /// stops the loop, and alarms already written stay saved.
        /// </summary>
        private async Task SaveToDB(List<Alarm> list, int Id_Agrupacion)
        {
            try
            {
                foreach (var element in list)
                {
                    if (element == null)
                    {
                        continue;
                    }

                    if (await _iAlarmRepository.FirstOrDefaultAsync(s => s.Id.Equals(element.Id) && s.Id_Agrupacion.Equals(Id_Agrupacion)) != null)
                    {
                        await _iAlarmRepository.UpdateAsync(element);
                    }
                    else
                    {
                        await _iAlarmRepository.InsertAsync(element);
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }
        #endregion

        #region Server

        /// <summary>
        /// Offline, restores the limit saved in app settings. Online, fetches it and writes it back
        /// to settings so a later offline start has it. On failure the previous value is kept.
        /// </summary>
        public async Task InitializeDurationMaximum(bool offlineMode)
        {
            try
            {
                if (offlineMode)
                {
                    DurationMaximum = _appSettings.DurationMaximum;
                }
                else
                {
                    DurationMaximum = await _iAlarmsApi.GetDurationLimit(ApiHelper.GetTokenBearer());
                    _appSettings.DurationMaximum = DurationMaximum;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Returns true only when the acknowledge request completes with a success status; an error
        /// status or an exception both give false.
        /// </summary>
        public async Task<bool> RecognizeAlarm(string guid)
        {
            var res = false;
            try
            {
                var result = await _iAlarmsApi.PutRecognize(guid, ApiHelper.GetTokenBearer());
                if (result.IsSuccessStatusCode)
                {
                    res = true;
                }
                else
                {
                    res = false;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }

            return res;
        }

        #endregion

        #region Severity

        /// <summary>
        /// Maps a number to its name in the WebAPI Severity enum; Enum.GetName returns null for a
        /// value the enum does not define.
        /// </summary>
        public static string GetSeverityDescription(int severity)
        {
            var sev = Enum.GetName(typeof(SellaNor.WebAPI.Basic.Enums.Severity), severity);
            return sev;
        }

        /// <summary>
        /// Fills the static severity map from the database offline or from the API online, then
        /// refreshes icons on disk. Any exception leaves the map as an empty dictionary, so later
        /// lookups fall back on defaults instead of failing on null.
        /// </summary>
        public async Task InitializeSeverities(int idClient, bool offlineMode)
        {
            try
            {
                if (offlineMode)
                {
                    SeveritiesInfo = await GetSeveritiesFromDatabaseAsync();
                }
                else
                {
                    SeveritiesInfo = await _iAlarmsApi.GetSeverities(idClient, ApiHelper.GetTokenBearer());

                    // La interfaz no envía los ids. Lo añadimos nosotros.
                    if (SeveritiesInfo != null)
                    {
                        // Copies each dictionary key into its Severity's Id, which the database
                        // lookups and saves below use as the key.
                        foreach (var severity in SeveritiesInfo)
                        {
                            severity.Value.Id = severity.Key;
                        }
                    }
                }

                await SaveImageSeverities();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                SeveritiesInfo = new Dictionary<int, Severity>();
            }
        }

        /// <summary>
        /// Reads each known severity's icon from disk into SeveritiesImgs; it downloads nothing, so
        /// it is meant to run after InitializeSeverities has saved the files.
        /// </summary>
        public async Task LoadImageSeveritiesAsync()
        {
            if (SeveritiesInfo != null && SeveritiesInfo.Count > 0)
            {
                foreach (var severity in SeveritiesInfo)
                {
                    var sev = severity.Key;
                    await GetSeverityImageAsync(sev);
                }
            }
        }

        /// <summary>
        /// Returns the severity's configured hex colour, or Colors.MainColor when the map is null,
        /// the severity is unknown or parsing the colour throws.
        /// </summary>
        public Color GetSeverityColor(int Severity)
        {
            Color col;
            if (SeveritiesInfo != null && SeveritiesInfo.ContainsKey(Severity))
            {
                try
                {
                    col = Color.FromHex(SeveritiesInfo[Severity].Color);
                }
                catch (Exception)
                {
                    col = Colors.MainColor;
                }
            }
            else
            {
                return Colors.MainColor;
            }
            return col;
        }

        /// <summary>
        /// Only non-empty images are cached, so a missing file leaves any earlier entry for that
        /// severity in place.
        /// </summary>
        private async Task GetSeverityImageAsync(int Severity)
        {
            if (SeveritiesInfo != null && SeveritiesInfo.ContainsKey(Severity))
            {
                var img = await DependencyService.Get<IPicture>().GetPictureFromDiskAsync(SeveritiesInfo[Severity].FileName);
                if (img != null && img.Count() > 0)
                {
                    if (SeveritiesImgs != null)
                    {
                        SeveritiesImgs[Severity] = img;
                    }
                }
            }
        }

        /// <summary>
        /// For each severity whose icon is missing on disk or whose Hash differs from the stored
        /// row, downloads the icon, writes it to disk and only then saves the severity row. Because
        /// the row is written only after the image, the stored Hash stays matched to the file on
        /// disk.
        /// </summary>
        private async Task SaveImageSeverities()
        {
            //descargar y guardar las imágenes del servidor
            try
            {
                if (SeveritiesInfo != null && SeveritiesInfo.Count > 0)
                {
                    var path = "Content\\Imagenes";
                    //Load Images
                    foreach (var severityInfo in SeveritiesInfo)
                    {
                        var severity = severityInfo.Value;
                        if (!await ImageExistsAndIsTheSame(severity))
                        {
                            var img = await ImagesApi.GetImg(path, severity.FileName, SEVERITY_IMAGE_SIZE.ToString(), SEVERITY_IMAGE_SIZE.ToString());
                            if (img != null && img.Count() > 0)
                            {
                                DependencyService.Get<IPicture>().SavePictureToDisk(severity.FileName, img);
                                await SaveSeverityToDataBaseAsync(severity);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// True only when a non-empty image exists on disk and a stored row has the same Hash; any
        /// exception gives false, which triggers a fresh download.
        /// </summary>
        private async Task<bool> ImageExistsAndIsTheSame(Severity severity)
        {
            var res = false;
            try
            {
                var sevDB = await GetSeverityFromDatabaseAsync(severity.Id);
                var img = await DependencyService.Get<IPicture>().GetPictureFromDiskAsync(severity.FileName);
                res = img != null && img.Count() > 0 && sevDB != null && severity.Hash == sevDB.Hash;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
            return res;
        }

        /// <summary>
        /// Upserts by Id: updates when a row with this Id is found, otherwise inserts. A null
        /// severity is ignored.
        /// </summary>
        private async Task SaveSeverityToDataBaseAsync(Severity severity)
        {
            try
            {
                if (severity != null)
                {
                    var x = await GetSeverityFromDatabaseAsync(severity.Id);
                    if (x != null)
                    {
                        await _severitiesRepository.UpdateAsync(severity);
                    }
                    else
                    {
                        await _severitiesRepository.InsertAsync(severity);
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Builds the map keyed by each row's Id; a duplicate Id makes Add throw, which
        /// InitializeSeverities catches by resetting to an empty map.
        /// </summary>
        private async Task<Dictionary<int, Severity>> GetSeveritiesFromDatabaseAsync()
        {
            var res = new Dictionary<int, Severity>();
            var severities = await _severitiesRepository.GetAllAsync();

            if (severities != null && severities.Count > 0)
            {
                foreach (var severity in severities)
                {
                    res.Add(severity.Id, severity);
                }

            }
            return res;
        }

        /// <summary>
        /// Looks a row up by primary key; callers treat a null result as no stored severity.
        /// </summary>
        private async Task<Severity> GetSeverityFromDatabaseAsync(int id)
        {
            return await _severitiesRepository.FindAsync(id);
        }

        #endregion
    }
}
