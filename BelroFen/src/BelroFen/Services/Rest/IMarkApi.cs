/*
 * Declares Refit calls that read periods and marks from the server, each sending the token as the
 * Authorization header.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelroFen.Models;
using Refit;

namespace BelroFen.Services.Rest
{
    [Headers("Keep-Alive: false", "api-version: 2.5")]
    public interface IMarkApi
    {
        [Get("/api/Mark/GetPeriods")]
        Task<List<MarkItem>> GetPeriods([Header("Authorization")] string token);

        [Get("/api/Mark/GetMarks")]
        Task<MarksDTO> GetMarks([Header("Authorization")] string token);
    }
}
