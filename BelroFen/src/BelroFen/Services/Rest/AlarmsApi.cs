/*
 * Fetches filtered alarm pages from the REST server as a list. Each method formats a relative
 * query URL, with apiPath as an optional prefix, and appends repeated tags parameters. It then
 * opens a fresh HttpClient rooted at server:port with api-version and bearer headers, POSTs with
 * no body and deserializes the JSON reply. The two methods differ only in endpoint and in sending
 * paging values (numReg, skip) or a lastCheckDate. A non-success status or any exception yields
 * null, and exceptions are logged through the platform service.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using BelroFen.Helpers;
using Xamarin.Forms;
using BelroFen.Platform;
using Newtonsoft.Json;
using BelroFen.Models;
using System.Threading.Tasks;
using SellaNor.WebAPI.Basic.Enums;
using Severity = SellaNor.WebAPI.Basic.Enums.Severity;

namespace BelroFen.Services.Rest
{
    public static class AlarmsApi
    {
        /// <summary>
        /// Returns null, not an empty list, when the server answers with a non-success status or
        /// when any step throws, so callers must null-check the result.
        /// </summary>
        public static async Task<List<Alarm>> GetPagedFilterAlarms(int numReg, int skip,   DateTime startDate,  DateTime? endDate, Severity? severity, bool? actives, bool? acknowledged, int durationFrom, int durationTo, List<string> tags, string server, string port, string apiPath, string token)
        {
            List<Alarm> res = null;

            try
            {
                string tagAux = "";
                // Null nullable arguments format as empty values: a null endDate gives "endDate=",
                // a null severity gives "severity=" and a null actives gives "actives="; a set
                // bool formats as "True" or "False", and severity is sent as its integer value.
                string urlNoApiPath = string.Format((!string.IsNullOrEmpty(apiPath) ? apiPath + "/" : "") + "api/Alarms/PaginatedFilter?numReg={0}&skip={1}&startDate={2}&endDate={3}&severity={4}&actives={5}&acknowledged={6}&durationFrom={7}&durationTo={8}", numReg, skip, DatesHelper.FormatDateToWebAPI(startDate), (endDate != null) ? DatesHelper.FormatDateToWebAPI((DateTime)endDate) : "", (severity != null) ? (int)severity : (int?)null, actives, acknowledged, durationFrom, durationTo);

                // Each tag becomes its own tags parameter: for ["A","B","C"] the loop builds
                // "A&tags=B&tags=C" and the append yields "&tags=A&tags=B&tags=C". A null or empty
                // list adds nothing.
                if (tags != null && tags.Count > 0)
                {
                    tagAux = tags[0];
                    for (int i = 1; i < tags.Count; i++)
                    {
                        tagAux = tagAux + "&tags=" + tags[i];
                    }

                    urlNoApiPath = urlNoApiPath + "&tags=" + tagAux;
                }

                // server must carry its scheme, because the base is just server + ":" + port; an
                // invalid result makes the Uri constructor throw, which lands in the catch and
                // returns null.
                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient()
                {
                    BaseAddress = new Uri(server + ":" + port)
                };

                client.DefaultRequestHeaders.Add("api-version", ApiHelper.ApiVersion25);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // All filters travel in the query string, so the POST body is null.
                var response = await client.PostAsync(urlNoApiPath, null);

                if (response.IsSuccessStatusCode)
                {
                    string data = response.Content.ReadAsStringAsync().Result;
                    res = JsonConvert.DeserializeObject<List<Alarm>>(data);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }

            return res;
        }



        /// <summary>
        /// Same flow as GetPagedFilterAlarms, but it sends lastCheckDate in place of numReg and
        /// skip, against the PaginatedFilterUpdates endpoint.
        /// </summary>
        public static async Task<List<Alarm>> GetPagedFilterAlarmsUpdates(DateTime lastCheckDate, DateTime startDate, DateTime? endDate, Severity? severity, bool? actives, bool? acknowledged, int durationFrom, int durationTo, List<string> tags, string server, string port, string apiPath, string token)
        {
            List<Alarm> res = null;

            try
            {
                string tagAux = "";
                string urlNoApiPath = string.Format((!string.IsNullOrEmpty(apiPath) ? apiPath + "/" : "") + "api/Alarms/PaginatedFilterUpdates?lastCheckDate={0}&startDate={1}&endDate={2}&severity={3}&actives={4}&acknowledged={5}&durationFrom={6}&durationTo={7}", DatesHelper.FormatDateToWebAPI(lastCheckDate), DatesHelper.FormatDateToWebAPI(startDate), (endDate != null) ? DatesHelper.FormatDateToWebAPI((DateTime)endDate) : "", (severity != null) ? (int)severity : (int?)null, actives, acknowledged, durationFrom, durationTo);

                if (tags != null && tags.Count > 0)
                {
                    tagAux = tags[0];
                    for (int i = 1; i < tags.Count; i++)
                    {
                        tagAux = tagAux + "&tags=" + tags[i];
                    }

                    urlNoApiPath = urlNoApiPath + "&tags=" + tagAux;
                }

                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient()
                {
                    BaseAddress = new Uri(server + ":" + port)
                };

                client.DefaultRequestHeaders.Add("api-version", ApiHelper.ApiVersion25);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var response = await client.PostAsync(urlNoApiPath, null);

                if (response.IsSuccessStatusCode)
                {
                    string data = response.Content.ReadAsStringAsync().Result;
                    res = JsonConvert.DeserializeObject<List<Alarm>>(data);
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
