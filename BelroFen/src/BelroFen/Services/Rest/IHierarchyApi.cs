/*
 * Declares the hierarchy and start-page endpoints as Refit interfaces, each call sending its token
 * argument as the Authorization header.
 */
using BelroFen.Models;
using Plugin.Settings;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;
using SellaNor.WebAPI.Basic.DTOs.Hierarchy;

namespace BelroFen.Services.Rest
{
    [Headers("Keep-Alive: false", "api-version: 2.5")]
    public interface IHierarchyApi
    {
        [Get("/api/Hierarchy/List/{id}")]
        Task<List<Hierarchy>> GetHierarchies(string id, [Header("Authorization")] string token);

        [Get("/api/Hierarchy/Details/{id}")]
        Task<Hierarchy> GetHierarchy(string id, [Header("Authorization")] string token);

        /// <summary>
        /// Filter goes into the query string as given. Refit escapes it, and an empty filter is
        /// sent as an empty value.
        /// </summary>
        [Get("/api/Hierarchy/ListSearch?id={id}&filter={filter}")]
        Task<List<Hierarchy>> GetHierarchiesSearch(string id, string filter, [Header("Authorization")] string token);

        [Get("/api/Hierarchy/InitPageElements?appType={appType}")]
        Task<List<ElementoDashboard>> GetInitPageElements(int appType, [Header("Authorization")] string token);

        [Get("/api/Hierarchy/InitPageOptions")]
        Task<DTOInitPageOptions> GetInitPageOptions([Header("Authorization")] string token);
    }

    /// <summary>
    /// Calls the same InitPageElements path as IHierarchyApi but sends api-version 2.7. The server
    /// is asked for the newer format, which is read into DTODashboardTransition.
    /// </summary>
    [Headers("Keep-Alive: false", "api-version: 2.7")]
    public interface IHierarchyApi27
    {
        [Get("/api/Hierarchy/InitPageElements?appType={appType}")]
        Task<List<DTODashboardTransition>> GetInitPageElements(int appType, [Header("Authorization")] string token);
    }
}
