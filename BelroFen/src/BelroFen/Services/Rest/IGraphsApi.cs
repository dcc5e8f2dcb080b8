/*
 * Declares the graph endpoints as a Refit interface; Refit builds the HTTP client that fills each
 * query template from the method parameters and turns the JSON reply into the return type. Every
 * call takes the Authorization header value from its token argument, so callers need a token
 * before calling. The four GetGraph variants differ only in whether interval and interpolationType
 * are added to the query string. The methods ending in 23 request the same URLs as their
 * counterparts but read the reply into DTOGraphData23 instead of DTOGraphData.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SellaNor.WebAPI.Basic.DTOs.Graphs;
using BelroFen.Models;
using Plugin.Settings;
using Refit;

namespace BelroFen.Services.Rest
{
    /// <summary>
    /// These headers go on every request made through this interface, so each graph call states
    /// api-version 2.5 and asks the server not to keep the connection open.
    /// </summary>
    [Headers("Keep-Alive: false", "api-version: 2.5")]
    public interface IGraphsApi
    {
        /// <summary>
        /// Start and end are strings, so their date format is set by the caller. Refit escapes them
        /// into the query. With no interval in the URL, the server uses its own default.
        /// </summary>
        [Get("/api/Graphs/GetGraph/?pid={pid}&start={start}&end={end}&statisticType={statisticType}&samples={samples}")]
        Task<DTOGraphData> GetGraph(string pid, string start, string end, int statisticType, int samples, [Header("Authorization")] string token);

        /// <summary>
        /// Interval is a long, unlike the int parameters, so values beyond the int range can be
        /// sent.
        /// </summary>
        [Get("/api/Graphs/GetGraph/?pid={pid}&start={start}&end={end}&statisticType={statisticType}&interval={interval}&samples={samples}")]
        Task<DTOGraphData> GetGraphWithInterval(string pid, string start, string end, int statisticType, long interval, int samples, [Header("Authorization")] string token);

        [Get("/api/Graphs/GetGraph/?pid={pid}&start={start}&end={end}&statisticType={statisticType}&interpolationType={interpolationType}&samples={samples}")]
        Task<DTOGraphData> GetGraphWithInterpolation(string pid, string start, string end, int statisticType, int interpolationType, int samples, [Header("Authorization")] string token);

        [Get("/api/Graphs/GetGraph/?pid={pid}&start={start}&end={end}&statisticType={statisticType}&interval={interval}&interpolationType={interpolationType}&samples={samples}")]
        Task<DTOGraphData> GetGraphWithIntervalAndInterpolation(string pid, string start, string end, int statisticType, long interval, int interpolationType, int samples, [Header("Authorization")] string token);

        [Get("/api/Graphs/GetGraphLastValues/?pid={pid}&samples={samples}&statisticType={statisticType}&interval={interval}")]
        Task<DTOGraphData> GetGraphLastValues(string pid, int samples, int statisticType, long interval, [Header("Authorization")] string token);

        /// <summary>
        /// The getAnomalies=true flag is fixed in the template, so anomaly data comes only through
        /// this method and not through GetGraphLastValues.
        /// </summary>
        [Get("/api/Graphs/GetGraphLastValues/?pid={pid}&samples={samples}&statisticType={statisticType}&interval={interval}&getAnomalies=true")]
        Task<DTOGraphData> GetGraphLastValuesWithAnomalies(string pid, int samples, int statisticType, long interval, [Header("Authorization")] string token);

        /// <summary>
        /// Unlike the graph queries, the graph here is identified by an int id rather than a string
        /// pid.
        /// </summary>
        [Get("/api/Graphs/Details/?id={id}")]
        Task<DTOGraphMetaData> GetGraphDetails(int id, [Header("Authorization")] string token);

        [Get("/api/Graphs/InterpolationMethods/?pointType={pointType}")]
        Task<List<DTOInterpolate>> GetInterpolationMethods(int pointType, [Header("Authorization")] string token);

        /// <summary>
        /// Same URL and query as GetGraph. Only the type the reply is read into differs, so the
        /// caller picks the response shape by picking the method.
        /// </summary>
        [Get("/api/Graphs/GetGraph/?pid={pid}&start={start}&end={end}&statisticType={statisticType}&samples={samples}")]
        Task<DTOGraphData23> GetGraph23(string pid, string start, string end, int statisticType, int samples, [Header("Authorization")] string token);

        [Get("/api/Graphs/GetGraph/?pid={pid}&start={start}&end={end}&statisticType={statisticType}&interval={interval}&samples={samples}")]
        Task<DTOGraphData23> GetGraphWithInterval23(string pid, string start, string end, int statisticType, long interval, int samples, [Header("Authorization")] string token);

        [Get("/api/Graphs/GetGraph/?pid={pid}&start={start}&end={end}&statisticType={statisticType}&interpolationType={interpolationType}&samples={samples}")]
        Task<DTOGraphData23> GetGraphWithInterpolation23(string pid, string start, string end, int statisticType, int interpolationType, int samples, [Header("Authorization")] string token);

        [Get("/api/Graphs/GetGraph/?pid={pid}&start={start}&end={end}&statisticType={statisticType}&interval={interval}&interpolationType={interpolationType}&samples={samples}")]
        Task<DTOGraphData23> GetGraphWithIntervalAndInterpolation23(string pid, string start, string end, int statisticType, long interval, int interpolationType, int samples, [Header("Authorization")] string token);

        [Get("/api/Graphs/GetGraphLastValues/?pid={pid}&samples={samples}&statisticType={statisticType}&interval={interval}")]
        Task<DTOGraphData23> GetGraphLastValues23(string pid, int samples, int statisticType, long interval, [Header("Authorization")] string token);
    }
}
