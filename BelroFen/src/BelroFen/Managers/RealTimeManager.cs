/*
 * Fetches the latest real-time value for each signal and pairs each value with its signal for
 * display. Online, the values come from the REST API and are upserted into a local SQLite table;
 * in offline mode they are read back from that table. ChargeRealTime first awaits
 * GetRealTimeValues and then refreshes the server clock through DatesHelper, so the clock refresh
 * runs even when the fetch failed. Count, GetSize and DeleteRecords work on the same cached table
 * through the repository created in the constructor.
 */
using BelroFen.Controls;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using SMFramework.Bootstrapping;
using SMFramework.Database;
using SMFramework.Repositories;
using Autofac;
using SQLite;
using Xamarin.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelroFen.Managers
{
    /// <summary>
    /// Result of ChargeRealTime; sessionID stays Guid.Empty unless the fetch returned a non-empty
    /// value list.
    /// </summary>
    public class RealTimeRes
    {
        public CustomObservableCollection<SignalWithRealTime> signalsWithRealTime { get; set; }
        public Guid sessionID { get; set; }
    }

    public class RealTimeManager
    {
        /// <summary>
        /// Repository over the local real-time cache, shared by the offline read, SaveToDB, Count
        /// and DeleteRecords.
        /// </summary>
        private IRealTimeRepository _iRealTimeRepository;
        private VersionManager _versionManager;

        public RealTimeManager()
        {
            // Needs Bootstrapper.Container to be built and to hold an ISQLiteDatabase before any
            // RealTimeManager is created.
            ISQLiteDatabase _iSQLiteDatabase = (ISQLiteDatabase)Bootstrapper.Container.Resolve(typeof(ISQLiteDatabase));
            _iRealTimeRepository = new RealTimeRepository(_iSQLiteDatabase);
            _versionManager = new VersionManager();
        }

        public async Task<RealTimeRes> ChargeRealTime(List<Signal> signalList, bool OfflineMode, bool isVersion23)
        {
            // Short form with no anomalies, an empty session Guid and zero samples.
            return await ChargeRealTime(signalList, false, new Guid(), 0, OfflineMode, isVersion23);
        }

        /// <summary>
        /// Values are matched to signals by position, so the i-th value is taken to belong to the
        /// i-th signal. For example, 3 signals with values [v, null, v] give entries that are
        /// visible, hidden and visible.
        /// </summary>
        public async Task<RealTimeRes> ChargeRealTime(List<Signal> signalList, bool getAnomalies, Guid sessionID, int samples, bool OfflineMode, bool isVersion23)
        {
            IAppSettings appSettings = new AppSettings();
            CustomObservableCollection<Signal> signals = new CustomObservableCollection<Signal>();
            signals.AddRange(signalList);

            CustomObservableCollection<SignalWithRealTime> signalsWithRealTime = new CustomObservableCollection<SignalWithRealTime>();

            RealTimeResult realTimeResult = await GetRealTimeValues(appSettings, signals, getAnomalies, sessionID, samples, OfflineMode, isVersion23);
            await DatesHelper.UpdateDateTimeNowServer(OfflineMode);

            RealTimeRes res = new RealTimeRes();
            res.signalsWithRealTime = signalsWithRealTime;

            // A failed or empty fetch lands in the else branch, which still yields one hidden
            // entry per signal, so callers always get a collection and never null.
            if (realTimeResult != null && realTimeResult.realTimeValues != null && realTimeResult.realTimeValues.Count > 0)
            {
                res.sessionID = realTimeResult.sessionID;

                // Loops over the returned values, not the signals, so the number of entries
                // follows the value list.
                for (int i = 0; i < realTimeResult.realTimeValues.Count; i++)
                {
                    SignalWithRealTime sr = new SignalWithRealTime();
                    sr.signal = signals[i];

                    try
                    {
                        // A null entry (for example a signal with no cached row offline) is kept
                        // but hidden, so the positions of later signals do not shift.
                        if (realTimeResult.realTimeValues[i] != null)
                        {
                            sr.realTimeValue = realTimeResult.realTimeValues[i];
                            sr.realTimeValue.Moment = sr.realTimeValue.Moment;
                            sr.IsVisibleRealTime = true;
                        }
                        else
                        {
                            sr.IsVisibleRealTime = false;
                        }
                    }
                    catch (Exception e)
                    {
                        sr.IsVisibleRealTime = false;
                    }

                    signalsWithRealTime.Add(sr);
                }
            }
            else // not data
            {
                for (int i = 0; i < signals.Count; i++)
                {
                    SignalWithRealTime sr = new SignalWithRealTime();
                    sr.signal = signals[i];
                    sr.realTimeValue = new RealTimeValue();
                    sr.IsVisibleRealTime = false;

                    signalsWithRealTime.Add(sr);
                }
            }

            return res;
        }

        private async Task<RealTimeResult> GetRealTimeValues(IAppSettings appSettings, CustomObservableCollection<Signal> signals, bool getAnomalies, Guid sessionID, int samples, bool OfflineMode, bool isVersion23)
        {
            // The offline branch returns early and never touches the network, so sessionID stays
            // at its default there.
            RealTimeResult realTimeResult = null;

            if (OfflineMode)
            {
                realTimeResult = new RealTimeResult();
                // Signals with no cached row get a null entry, so this list keeps the same
                // length and order as signals.
                realTimeResult.realTimeValues = await GetFromDatabaseAsync(signals);
                return realTimeResult;
            }

            try
            {
                if (isVersion23)
                {
                    // The 2.3 path only sets realTimeValues, not sessionID. Because the result
                    // object exists before the call, an exception here returns a non-null result
                    // whose list is null.
                    realTimeResult = new RealTimeResult();
                    realTimeResult.realTimeValues = await RealTimeApi.GetRealTimeValues23(signals, appSettings.Server, appSettings.Port, appSettings.ApiPath, ApiHelper.Token);
                }
                else
                {
                    realTimeResult = await RealTimeApi.GetRealTimeValues(signals, getAnomalies, sessionID, samples, appSettings.Server, appSettings.Port, appSettings.ApiPath, ApiHelper.Token);
                }

                // Only a non-null list is cached; a failed call leaves the stored values as they
                // were.
                if (realTimeResult != null && realTimeResult.realTimeValues != null)
                {
                    await SaveToDB(realTimeResult.realTimeValues);
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }

            return realTimeResult;
        }

        internal int Count
        {
            get { return _iRealTimeRepository.ExecuteScalar<int>("SELECT COUNT(*) FROM RealTimeValue", 1); }
        }

        /// <summary>
        /// Returns 170 times the cached row count, or 0 when the count query throws.
        /// </summary>
        internal int GetSize()
        {
            int sizeMb = 0;
            try
            {
                sizeMb = 170 * Count;
            }
            catch (Exception e)
            {
                sizeMb = 0;
            }

            return sizeMb;
        }

        /// <summary>
        /// Looks up each signal by its PID. A lookup that throws adds null so that alignment holds;
        /// a failure outside the loop returns whatever was collected so far, which can be shorter
        /// than signals.
        /// </summary>
        private async Task<CustomObservableCollection<RealTimeValue>> GetFromDatabaseAsync(CustomObservableCollection<Signal> signals)
        {
            CustomObservableCollection<RealTimeValue> list = new CustomObservableCollection<RealTimeValue>();
            try
            {
                foreach (var signal in signals)
                {
                    try
                    {
                        RealTimeValue realTimeValue = await _iRealTimeRepository.FindAsync(signal.PID);
                        list.Add(realTimeValue);
                    }
                    catch (Exception e)
                    {
                        DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
                        list.Add(null);
                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }

            return list;
        }

        /// <summary>
        /// Clears the cache; failures are logged and not rethrown.
        /// </summary>
        public void DeleteRecords()
        {
            try
            {
                _iRealTimeRepository.DeleteRecords();
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Upserts by TAG: it updates when a row with that key exists and inserts otherwise. Null
        /// entries are skipped. The first exception ends the loop, while rows saved before it stay
        /// stored.
        /// </summary>
        public async Task SaveToDB(CustomObservableCollection<RealTimeValue> realtimeValues)
        {
            try
            {
                for (int i = 0; i < realtimeValues.Count; i++)
                {
                    if (realtimeValues[i] != null)
                    {
                        if (await _iRealTimeRepository.FindAsync(realtimeValues[i].TAG) != null)
                        {
                            await _iRealTimeRepository.UpdateAsync(realtimeValues[i]);
                        }
                        else
                        {
                            await _iRealTimeRepository.InsertAsync(realtimeValues[i]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(e, CustomLogPriority.Error);
            }
        }
    }
}
