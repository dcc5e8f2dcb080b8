/*
 * Reads asset hierarchy data from the AssetsManagement endpoints with authenticated GET requests.
 * Both methods build a relative URL with an optional apiPath prefix, send api-version ApiVersion27
 * and a bearer token, and deserialize the JSON body. GetAssetList returns the node list for a
 * hierarchy or asset. GetAssetSignalsPaginated returns one page of signals selected by top and
 * skip. A non-success status or an exception gives null, and exceptions are logged via the
 * platform service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelroFen.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using BelroFen.Helpers;
using Newtonsoft.Json;
using BelroFen.Controls;
using Xamarin.Forms;
using BelroFen.Platform;
using BelroFen.Services.Settings;

namespace BelroFen.Services.Rest
{
    public static class AssetManagementApi
    {
        public static async Task<List<AssetNode>> GetAssetList(int? idHierarchy, int? idAsset, string server, string port, string apiPath, string token)
        {
            List<AssetNode> res = null;

            try
            {
                // A null idHierarchy or idAsset is formatted as an empty value; for example,
                // idHierarchy null and idAsset 4 give "idHierarchy=&idAsset=4".
                string urlNoApiPath = string.Format((!string.IsNullOrEmpty(apiPath) ? apiPath + "/" : "") + "api/AssetsManagement/List?idHierarchy={0}&idAsset={1}", idHierarchy, idAsset);

                // Unlike the other requests in this class, the base address comes from
                // ApiHelper.GetUrlApi(server, port, apiPath) instead of server + ":" + port.
                HttpClient client = new HttpClient()
                {
                    BaseAddress = new Uri(ApiHelper.GetUrlApi(server, port, apiPath))
                };

                client.DefaultRequestHeaders.Add("api-version", ApiHelper.ApiVersion27);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var response = await client.GetAsync(urlNoApiPath);

                if (response.IsSuccessStatusCode)
                {
                    string data = response.Content.ReadAsStringAsync().Result;
                    res = JsonConvert.DeserializeObject<List<AssetNode>>(data);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }

            return res;
        }

        public static async Task<PagedSignalAsset> GetAssetSignalsPaginated(int? idHierarchy, int? idAsset, int top, int skip, string server, string port, string apiPath, string token)
        {
            PagedSignalAsset res = null;

            try
            {
                // top and skip go into the query exactly as given, with no range check on this
                // side.
                string urlNoApiPath = string.Format((!string.IsNullOrEmpty(apiPath) ? apiPath + "/" : "") + "api/AssetsManagement/SignalsPaginated?idHierarchy={0}&idAsset={1}&top={2}&skip={3}", idHierarchy, idAsset, top, skip);

                HttpClient client = new HttpClient()
                {
                    BaseAddress = new Uri(server + ":" + port)
                };

                client.DefaultRequestHeaders.Add("api-version", ApiHelper.ApiVersion27);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var response = await client.GetAsync(urlNoApiPath);

                if (response.IsSuccessStatusCode)
                {
                    string data = response.Content.ReadAsStringAsync().Result;
                    // The reply is deserialized as a single PagedSignalAsset object, not as a
                    // list.
                    res = JsonConvert.DeserializeObject<PagedSignalAsset>(data);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }

            return res;
        }
    }
}
