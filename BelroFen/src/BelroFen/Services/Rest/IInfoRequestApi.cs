/*
 * Declares Refit calls for server information: push setup data, web data and client version
 * compatibility. Each call sends its token as the Authorization header.
 */
using Refit;
using System.Threading.Tasks;
using SellaNor.WebAPI.Basic.DTOs.InfoRequest;

namespace BelroFen.Services.Rest
{
    [Headers("Keep-Alive: false", "api-version: 2.5")]
    public interface IInfoRequestApi
    {
        [Get("/api/InfoRequest/FcmInfo")]
        Task<DTOFCMClient> GetFCMInfo([Header("Authorization")] string token);

        [Get("/api/InfoRequest/WebInfo")]
        Task<DTOWebInfo> GetWebInfo([Header("Authorization")] string token);

        /// <summary>
        /// The client's major and minor version and app type go into the query, so the server can
        /// say whether this build is supported.
        /// </summary>
        [Get("/api/InfoRequest/VersionInfo?clientMajor={clientMajor}&clientMinor={clientMinor}&appType={appType}")]
        Task<DTOCompatibilityInfo> GetVersionInfo(int clientMajor, int clientMinor, int appType, [Header("Authorization")] string token);
    }
}
