/*
 * Declares the notification endpoints as a Refit interface: paged and updated-since listing,
 * acknowledging and marking as delivered or read, and registering or removing the device push
 * token. Each call sends its token argument as the Authorization header.
 */
using BelroFen.Models;
using Refit;
using Plugin.Settings;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BelroFen.Services.Rest
{
    [Headers("Keep-Alive: false", "api-version: 2.5")]
    public interface INotificationApi
    {
        /// <summary>
        /// Paging uses top as the page size and skip as the count to pass over. For example, top 20
        /// and skip 40 asks for the third page of twenty.
        /// </summary>
        [Get("/api/Notification/List?start={start}&end={end}&top={top}&skip={skip}")]
        Task<PagedNotification> GetNotifications(string start, string end, int top, int skip, [Header("Authorization")] string token);

        [Get("/api/Notification/ListUpdated?date={date}")]
        Task<List<Notification>> GetUpdatedNotifications(string date, [Header("Authorization")] string token);

        [Put("/api/Notification/Acknowledge/?GUID={id}")]
        Task<HttpResponseMessage> Acknowledge(string id, [Header("Authorization")] string token);

        /// <summary>
        /// All ids travel as one string, so the caller must join them in the form the server
        /// expects. The plain Task return means no reply body is read.
        /// </summary>
        [Put("/api/Notification/DeliveryDate?GUIDs={ids}")]
        Task Received(string ids, [Header("Authorization")] string token);

        [Put("/api/Notification/VerifyRead?ListGUIDs={ids}")]
        Task<HttpResponseMessage> PutVerifyRead(string ids, [Header("Authorization")] string token);

        [Put("/api/Notification/SetPushToken?tokenPush={tokenPush}")]
        Task<HttpResponseMessage> SetPushToken(string tokenPush, [Header("Authorization")] string token);

        /// <summary>
        /// This takes the same push token string that SetPushToken registered, so the caller must
        /// keep it.
        /// </summary>
        [Put("/api/Notification/DeletePushToken?tokenPush={tokenPush}")]
        Task<HttpResponseMessage> DeletePushToken(string tokenPush, [Header("Authorization")] string token);
    }
}
