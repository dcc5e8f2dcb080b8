/*
 * Declares a Refit call that fetches the statistic fields available for a point type, sending the
 * token as the Authorization header.
 */
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;
using SellaNor.Enums;

namespace BelroFen.Services.Rest
{
    [Headers("Keep-Alive: false", "api-version: 2.5")]
    public interface IHistoricApi
    {
        [Get("/api/Historic/HistoricStatisticsParameters?pidType={pidType}")]
        Task<List<StatisticFields>> GetHistoricStatisticsParameters(int pidType, [Header("Authorization")] string token);
    }
}
