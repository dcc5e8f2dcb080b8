/*
 * Refit client for user data, the client list, the time zone, CSS, font and server time, with
 * api-version 2.5 and Keep-Alive false sent on every request. Every call sends the token as the
 * Authorization header.
 */
using BelroFen.Models;
using SellaNor.WebAPI.Basic.DTOs.UserData;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace BelroFen.Services.Rest
{
    [Headers(new string[] { "Keep-Alive: false", "api-version: 2.5" })]
    public interface IClientApi
    {
        [Get("/api/UserData")]
        Task<DTOUserData> GetUserData([Header("Authorization")] string token);

        // Here the id goes into the path instead of the query string.
        [Get("/api/Clients/List/{id}")]
        Task<List<Client>> GetClients(int id, [Header("Authorization")] string token);

        [Get("/api/Clients/TimeZone")]
        Task<string> GetTokenTimeZone([Header("Authorization")] string token);

        [Get("/api/Clients/TokenClients")]
        Task<List<int>> GetTokenClients([Header("Authorization")] string token);
        
        [Get("/api/Clients/GetCss")]
        Task<string> GetCss([Header("Authorization")] string token);

        [Get("/api/Clients/GetFont")]
        Task<string> GetFont([Header("Authorization")] string token);

        // Returns the server's current UTC time, deserialized as a DateTime.
        [Get("/api/Clients/GetUtcNow")]
        Task<DateTime> GetUtcNow([Header("Authorization")] string token);
    }
}
