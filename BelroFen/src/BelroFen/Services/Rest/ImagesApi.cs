/*
 * Downloads an image from the Images endpoint as raw bytes. GetImg is a wrapper that reads server,
 * port and apiPath from AppSettings and the token from ApiHelper.Token, then calls GetImgAsync.
 * GetImgAsync builds the query, issues an authenticated GET and returns the body. A non-success
 * status or any exception gives null, and exceptions are logged via the platform service.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using BelroFen.Helpers;
using Xamarin.Forms;
using BelroFen.Platform;
using BelroFen.Services.Settings;
using System.Threading.Tasks;

namespace BelroFen.Services.Rest
{
    public static class ImagesApi
    {
        /// <summary>
        /// Gets the image from URL download bytes
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static async Task<byte[]> GetImg(string path, string fileName, string width = null, string height = null)
        {
            byte[] res = null;
            // AppSettings reads the persisted value each time a property is accessed, so every
            // call uses the connection settings current at that moment.
            var appSettings = new AppSettings();
            res = await ImagesApi.GetImgAsync(path, fileName, appSettings.Server, appSettings.Port, appSettings.ApiPath, ApiHelper.Token, width, height);
            return res;
        }

        /// <summary>
        /// gets the image from URL and returns it as a byte array
        /// </summary>
        /// <param name="path"></param>
        /// <param name="server"></param>
        /// <param name="port"></param>
        /// <param name="apiPath"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static async Task<byte[]> GetImgAsync(string path, string fileName, string server, string port, string apiPath, string token, string width = null, string height = null)
        {
            byte[] data = null;

            try
            {
                // A missing width or height is sent as the literal text "null": width "200" with
                // no height gives "&width=200&height=null". applyTransparency is always true, and
                // path and fileName are concatenated as given.
                string urlNoApiPath = (!string.IsNullOrEmpty(apiPath) ? apiPath + "/" : "") + "api/Images/Image?path=" + path + "&fileName=" + fileName + "&width=" + (string.IsNullOrEmpty(width) ? "null" : width) + "&height=" + (string.IsNullOrEmpty(height) ? "null" : height) +"&applyTransparency=true";

                HttpClient client = new HttpClient()
                {
                    BaseAddress = new Uri(server + ":" + port)
                };

                client.DefaultRequestHeaders.Add("api-version", ApiHelper.ApiVersion25);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var response = await client.GetAsync(urlNoApiPath);

                if (response.IsSuccessStatusCode)
                {
                    // The body is returned as bytes with no check of its content type.
                    data = await response.Content.ReadAsByteArrayAsync();
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }

            return data;
        }

    }
}
