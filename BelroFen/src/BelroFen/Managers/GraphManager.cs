/*
 * Fetches graph series and mark periods from a REST API, and keeps a local SQLite copy of the
 * periods for offline use. The constructor builds two Refit clients from the settings' server,
 * port and API path, and resolves the database from the bootstrap container. Each public method
 * first asks ConnectionManager whether offline mode is on. Offline, periods come from the
 * repository and graph requests return null. Online, fresh periods replace the cached rows, and
 * graph requests go to one of several endpoints chosen by the version flag, interval and
 * interpolation, with version-23 replies reshaped into DTOGraphData.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using Autofac;

using Refit;

using BelroFen.Helpers;
using BelroFen.Services.Rest;
using BelroFen.Models;
using BelroFen.Services.Settings;

using SellaNor.WebAPI.Basic.DTOs.Graphs;
using SellaNor.Enums;

using SMFramework.Bootstrapping;
using BelroFen.Platform;
using SMFramework.Repositories;
using SMFramework.Database;

namespace BelroFen.Managers
{
    public class GraphManager
    {
        #region Private fields

        /// <summary>
        /// Read only in the constructor to build the API base URL, so later changes to server, port
        /// or path do not reach an existing instance.
        /// </summary>
        private IAppSettings _appSettings;

        /// <summary>
        /// Serves both the ranged and the last-values graph calls; it shares its base URL with the
        /// marks client.
        /// </summary>
        private IGraphsApi _graphsApi;

		private IMarkApi _markApi;

        /// <summary>
        /// Local cache of MarkItem periods, written by SavePeriodsToDB and read back when offline.
        /// </summary>
        private IMarksRepository _iMarksRepository;

        #endregion

        /// <summary>
        /// Bootstrapper.Container must already be built before a GraphManager is created, because
        /// the database is resolved here and the resolve would fail otherwise.
        /// </summary>
        public GraphManager() {
            
            _appSettings = new AppSettings();
            
            _graphsApi = RestService.For<IGraphsApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath));
            _markApi = RestService.For<IMarkApi>(ApiHelper.GetUrlApi(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath));

            var database = Bootstrapper.Container.Resolve<ISQLiteDatabase>();
            _iMarksRepository = new MarksRepository(database);
        }

		/// <summary>
		/// Offline, returns the cached rows, or null if reading them fails. Online, the API call is
		/// not wrapped in a try, so its exceptions reach the caller. A failure while saving the
		/// response is only logged, and the response is still returned.
		/// </summary>
		public async Task<List<MarkItem>> GetPeriods() { 
			if (await ConnectionManager.OffLineModeAsync()) {
				return await GetPeriodsFromDatabase();		
			} else {
				var response = await _markApi.GetPeriods (ApiHelper.GetTokenBearer ());
				// Runs before returning, so the cache already holds this response if the app goes
				// offline on the next call.
				await SavePeriodsToDB (response);
				return response;
			}
		}

        /// <summary>
        /// Turns any repository exception into a logged error and a null result, so callers cannot
        /// tell an empty cache from a failed read by exceptions.
        /// </summary>
        private async Task<List<MarkItem>> GetPeriodsFromDatabase()
        {
            try
            {
                var result = await _iMarksRepository.GetAllAsync();
                return result;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        private async Task SavePeriodsToDB(List<MarkItem> list)
        {
            try
            {
                // Clearing first keeps the cache to the latest response only. If the insert then
                // fails, the old rows are already gone, so the cache stays empty until the next
                // successful save.
                _iMarksRepository.DeleteRecords();
                await _iMarksRepository.InsertAsync(list);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

		/// <summary>
		/// No cached data exists for graphs, so null here means either offline mode or a failed
		/// request logged by GetFromWebAPI.
		/// </summary>
		public async Task<DTOGraphData> GetGraph(string pid, DateTime startDate, DateTime endDate, StatisticFields tipoEstadistica, long? interval, int? selectedInterpolation, int numMuestras, bool isVersion23) {
            if (await ConnectionManager.OffLineModeAsync())
            {
                return null;
            }
            else
            {
                return await GetFromWebAPI(pid, startDate, endDate, tipoEstadistica, interval, selectedInterpolation, numMuestras, isVersion23);
            }
		}

        /// <summary>
        /// Same offline rule as GetGraph. The interval is required here, unlike the ranged query.
        /// </summary>
        public async Task<DTOGraphData> GetGraphLastValues(string pid, int numRegistros, StatisticFields tipoEstadistica, long interval, bool getAnomalies, bool isVersion23) {

            if (await ConnectionManager.OffLineModeAsync())
            {
                return null;
            }
            else
            {
                return await GetFromWebAPILastValues(pid, numRegistros, tipoEstadistica, interval, getAnomalies, isVersion23);
            }
        }

        #region Private Methods

        /// <summary>
        /// Eight endpoints are reached by three choices: version flag, interval present,
        /// interpolation present. For example, isVersion23 false, interval 60 and
        /// selectedInterpolation null calls GetGraphWithInterval. The statistic enum is sent as its
        /// int value, and a fresh bearer token is fetched for each request.
        /// </summary>
        private async Task<DTOGraphData> GetFromWebAPI(string pid, DateTime startDate, DateTime endDate, StatisticFields tipoEstadistica, long? interval, int? selectedInterpolation, int numMuestras, bool isVersion23)
        {
            try
            {
                // Both bounds use the same text format, so the server gets matching start and end
                // strings.
                string formattedStartDate = GetDateFormatted(startDate);
                string formattedEndDate = GetDateFormatted(endDate);
                if (isVersion23)
                {
                    // Version-23 endpoints return a different shape, so every branch assigns here
                    // and one conversion follows.
                    DTOGraphData23 response;

                    if (interval != null)
                    {
                        if (selectedInterpolation != null)
                        {
                            response = await _graphsApi.GetGraphWithIntervalAndInterpolation23(pid, formattedStartDate, formattedEndDate, (Int32)tipoEstadistica, (long)interval, (int)selectedInterpolation, numMuestras, ApiHelper.GetTokenBearer());
                        }
                        else
                        {
                            response = await _graphsApi.GetGraphWithInterval23(pid, formattedStartDate, formattedEndDate, (Int32)tipoEstadistica, (long)interval, numMuestras, ApiHelper.GetTokenBearer());
                        }
                    }
                    else {

                        if (selectedInterpolation != null)
                        {
                            response = await _graphsApi.GetGraphWithInterpolation23(pid, formattedStartDate, formattedEndDate, (Int32)tipoEstadistica, (int)selectedInterpolation, numMuestras, ApiHelper.GetTokenBearer());
                        }
                        else
                        {
                            response = await _graphsApi.GetGraph23(pid, formattedStartDate, formattedEndDate, (Int32)tipoEstadistica, numMuestras, ApiHelper.GetTokenBearer());
                        }
                    }

                    return ConvertFromGraphData23(response);

                }
                else { 
                    if(interval != null)
                    {
                        if (selectedInterpolation != null)
                        {
                            return await _graphsApi.GetGraphWithIntervalAndInterpolation(pid, formattedStartDate, formattedEndDate, (Int32)tipoEstadistica, (long)interval, (int)selectedInterpolation, numMuestras, ApiHelper.GetTokenBearer());
                        }
                        else
                        {
                            return await _graphsApi.GetGraphWithInterval(pid, formattedStartDate, formattedEndDate, (Int32)tipoEstadistica, (long)interval, numMuestras, ApiHelper.GetTokenBearer());
                        }
                    }
                    else
                    {
                        if (selectedInterpolation != null)
                        {
                            return await _graphsApi.GetGraphWithInterpolation(pid, formattedStartDate, formattedEndDate, (Int32)tipoEstadistica, (int)selectedInterpolation, numMuestras, ApiHelper.GetTokenBearer());
                        }
                        else
                        {
                            return await _graphsApi.GetGraph(pid, formattedStartDate, formattedEndDate, (Int32)tipoEstadistica, numMuestras, ApiHelper.GetTokenBearer());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// In the version-23 branch getAnomalies is not consulted, and one endpoint serves both
        /// cases. Any exception is logged and becomes null.
        /// </summary>
        private async Task<DTOGraphData> GetFromWebAPILastValues(string pid, int numRegistros, StatisticFields tipoEstadistica, long interval, bool getAnomalies, bool isVersion23)
        {
            try
            {
                if (isVersion23)
                {
                    DTOGraphData23 response = await _graphsApi.GetGraphLastValues23(pid, numRegistros, (Int32)tipoEstadistica, interval, ApiHelper.GetTokenBearer());

                    return ConvertFromGraphData23(response);
                }else
                {
                    if (getAnomalies)
                    {
                        return await _graphsApi.GetGraphLastValuesWithAnomalies(pid, numRegistros, (Int32)tipoEstadistica, interval, ApiHelper.GetTokenBearer());
                    }
                    else
                    {
                        return await _graphsApi.GetGraphLastValues(pid, numRegistros, (Int32)tipoEstadistica, interval, ApiHelper.GetTokenBearer());
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }


        /// <summary>
        /// Each row of Datos is read by position: index 0 to x, 1 to y and 2 to y2. For example, a
        /// row [1000, 5.2] gives x 1000, y 5.2 and y2 0. A null Datos leaves result.Datos at its
        /// default, while an empty one yields an empty list.
        /// </summary>
        private DTOGraphData ConvertFromGraphData23(DTOGraphData23 graphData)
        {
            if (graphData == null)
            {
                return null;
            }

            DTOGraphData result = new DTOGraphData();
            result.Intervalo = graphData.Intervalo;
            result.Unidades = graphData.Unidades;

            if(graphData.Datos != null) { 
                if (graphData.Datos.Count > 0)
                {
                    result.Datos = new List<WebAPIGraphDataDTO>(graphData.Datos.Count);
                    for (int i = 0; i < graphData.Datos.Count; i++)
                    {
                        WebAPIGraphDataDTO newGraphDataDTO = new WebAPIGraphDataDTO();
                        // A row with fewer than two entries throws here. Nothing in this method
                        // catches that, so the caller's handler logs it and the whole graph
                        // becomes null.
                        newGraphDataDTO.x = graphData.Datos[i][0];
                        newGraphDataDTO.y = graphData.Datos[i][1];
                        // Only a failure to read the third entry is absorbed here. Two-column rows
                        // get y2 of 0 instead of failing.
                        try
                        {
                            newGraphDataDTO.y2 = graphData.Datos[i][2];
                        }
                        catch (Exception)
                        {
                            newGraphDataDTO.y2 = 0;
                        }
                        // Converted points always carry e as 0. This method reads no value for it
                        // from the row.
                        newGraphDataDTO.e = 0;

                        result.Datos.Add(newGraphDataDTO);
                    }
                }
                else
                {
                    result.Datos = new List<WebAPIGraphDataDTO>();
                }
            }

            return result;
            
        }

        /// <summary>
        /// Produces year-month-day, a literal T, then 24-hour time, with no fraction or offset, so
        /// DateTime.Kind is not sent. The colons are escaped so the culture's time separator cannot
        /// replace them. For example, 14:07:09 appears as T14:07:09.
        /// </summary>
        private string GetDateFormatted(DateTime date)
        {
            return date.ToString("yyyy-MM-dd") + "T" + date.ToString(@"HH\:mm\:ss");
        }
		#endregion
    }
}
