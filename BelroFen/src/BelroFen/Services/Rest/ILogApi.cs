/*
 * Declares a Refit POST that sends a log message to the server. The message travels in the query
 * string, not in the body.
 */
using Refit;
using System.Net.Http;
using System.Threading.Tasks;

namespace BelroFen.Services.Rest
{
    [Headers("Keep-Alive: false", "api-version: 2.5")]
    public interface ILogApi
    {
        [Post("/api/Log/SetLog/?message={message}")]
        Task<HttpResponseMessage> LogMessage(string message, [Header("Authorization")] string token);
    }
}
