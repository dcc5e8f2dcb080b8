/*
 * Two Refit clients for the same dashboard route that differ only in the api-version header they
 * send and the element type they deserialize.
 */
using BelroFen.Models;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelroFen.Services.Rest
{
    [Headers(new string[] { "Keep-Alive: false", "api-version: 2.5" })]
    public interface IDashboardApi
    {
        [Get("/api/Dashboard/GetDashboard?id={id}&appType={appType}")]
        Task<List<ElementoDashboard>> GetDashboard(int id, int appType, [Header("Authorization")] string token);
    }

    /// <summary>
    /// Sends api-version 2.7 and reads DTODashboardTransition items instead of the
    /// ElementoDashboard items that the 2.5 client reads.
    /// </summary>
    [Headers(new string[] { "Keep-Alive: false", "api-version: 2.7" })]
    public interface IDashboardApi27
    {
        [Get("/api/Dashboard/GetDashboard?id={id}&appType={appType}")]
        Task<List<DTODashboardTransition>> GetDashboard(int id, int appType, [Header("Authorization")] string token);
    }
}
