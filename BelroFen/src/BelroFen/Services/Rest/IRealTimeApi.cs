/*
 * Declares an internal Refit call that reads the real-time status list, sending the token as the
 * Authorization header.
 */
using BelroFen.Models;
using Plugin.Settings;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace BelroFen.Services.Rest

{
    [Headers("Keep-Alive: false", "api-version: 2.5")]
    interface IRealTimeApi
    {
        [Get("/api/RealTime/StatusInfo")]
        Task<List<DTOStatus>> GetStatusInfo([Header("Authorization")] string token);
    }
}
