/*
 * Declares internal Refit calls for signals: list and details by id, paged listing with optional
 * filter, and favorites. Each call sends the token as the Authorization header.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelroFen.Models;
using Refit;

namespace BelroFen.Services.Rest
{
    [Headers("Keep-Alive: false", "api-version: 2.5")]
    interface ISignalsApi
    {
        [Get("/api/Signals/List/{id}")]
        Task<List<Signal>> GetSignals(string id, [Header("Authorization")] string token);

        [Get("/api/Signals/Details/{id}")]
        Task<Signal> GetDetailsId(string id, [Header("Authorization")] string token);

        /// <summary>
        /// The filter, order and direction parameters are always sent empty here, so the server's
        /// default filter and ordering apply.
        /// </summary>
        [Get("/api/Signals/Paginated?id={id}&page={page}&numReg={numReg}&filter=&order=&direction=")]
        Task<PagedSignal> GetPagedSignals(int id, int page, int numReg, [Header("Authorization")] string token);

        /// <summary>
        /// Only filter is filled in. Order and direction are still sent empty, so searched pages
        /// keep the default ordering.
        /// </summary>
        [Get("/api/Signals/Paginated?id={id}&page={page}&numReg={numReg}&filter={filter}&order=&direction=")]
        Task<PagedSignal> GetPagedSignalsSearch(int id, int page, int numReg, string filter, [Header("Authorization")] string token);

        [Get("/api/Signals/Favorites")]
        Task<PagedSignal> GetFavorites([Header("Authorization")] string token);
    }
}
