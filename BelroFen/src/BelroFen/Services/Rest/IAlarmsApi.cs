/*
 * Refit client for the alarm endpoints. The interface-level Headers attribute adds Keep-Alive
 * false and api-version 2.5 to every request. The caller passes the token on each call, and it is
 * sent as the Authorization header. Each URL placeholder is filled from the parameter of the same
 * name.
 */
using BelroFen.Models;
using Refit;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BelroFen.Services.Rest
{
    [Headers(new string[] { "Keep-Alive: false", "api-version: 2.5" })]
    internal interface IAlarmsApi
    {
        // The server returns numReg alarms after skipping skip alarms, so page 3 of 20 uses skip
        // 40.
        [Get("/api/Alarms/Paginated?id={id}&numReg={numReg}&skip={skip}")]
        Task<List<Alarm>> GetPagedAlarms(int id, int numReg, int skip, [Header("Authorization")] string token);

        [Get("/api/Alarms/FiltersOf?id={id}")]
        Task<AlarmFilter> GetFiltersOf(int id, [Header("Authorization")] string token);

        // Date is passed as a string, so the caller decides the exact date format the server
        // receives.
        [Get("/api/Alarms/Updates?date={date}&id={id}")]
        Task<List<Alarm>> GetUpdates(string date, int id, [Header("Authorization")] string token);

        [Get("/api/Alarms/Actives?&numReg={numReg}")]
        Task<List<Alarm>> GetActiveAlarms(int numReg, [Header("Authorization")] string token);

        [Get("/api/Alarms/ActivesUpdates?&date={date}")]
        Task<List<Alarm>> GetActiveUpdates(string date, [Header("Authorization")] string token);

        [Get("/api/Alarms/Severities?idClient={idClient}")]
        Task<Dictionary<int, Severity>> GetSeverities(int idClient, [Header("Authorization")] string token);

        [Get("/api/Alarms/DurationLimit")]
        Task<int> GetDurationLimit([Header("Authorization")] string token);

        // Returns the raw response and leaves checking the status code to the caller.
        [Put("/api/Alarms/Recognize?guid={guid}")]
        Task<HttpResponseMessage> PutRecognize(string guid, [Header("Authorization")] string token);
    }
}
