/*
 * Polls the RealTime endpoint for the current values of a set of signals. Both methods join each
 * signal's PID into repeated tags parameters, issue an authenticated GET on a disposable
 * HttpClient and deserialize the JSON reply. GetRealTimeValues can also request anomaly data,
 * passing a session id and a sample count, and wraps the values with the server's session id in a
 * RealTimeResult. GetRealTimeValues23 sends api-version 2.3 and returns only the value collection.
 * Errors are logged through the platform service and yield null.
 */
using System;
using BelroFen.Controls;
using BelroFen.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using BelroFen.Helpers;
using BelroFen.Platform;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace BelroFen.Services.Rest
{
    /// <summary>
    /// Pairs the polled values with the session id reported by the server, the same kind of id
    /// GetRealTimeValues accepts as its sessionID argument.
    /// </summary>
    public class RealTimeResult
    {
        public CustomObservableCollection<RealTimeValue> realTimeValues { get; set; }
        public Guid sessionID { get; set; }
    }
    public static class RealTimeApi
    {
        /// <summary>
        /// Returns null without sending any request when signals is null or empty, and also returns
        /// null on a non-success status or an exception.
        /// </summary>
        public static async Task<RealTimeResult> GetRealTimeValues(CustomObservableCollection<Signal> signals, bool getAnomalies, Guid sessionID, int samples, string server, string port, string apiPath, string token)
        {
            RealTimeResult realTimeResult = null;

            try
            {
                if (signals != null && signals.Count > 0)
                {
                    // For PIDs 5 and 7 this builds "tags=5&tags=7", and the empty filter parameter
                    // is always added after the tags.
                    string tags = "tags=" + signals[0].PID;

                    //Add filters to URL query
                    for (int i = 1; i < signals.Count; i++)
                    {
                        tags = tags + "&tags=" + signals[i].PID;
                    }

                    string urlNoApiPath = (!string.IsNullOrEmpty(apiPath) ? apiPath + "/" : "") + "api/RealTime/?" + tags + "&filter=";

                    if (getAnomalies)
                    {
                        string sessionIDAux = "";

                        // An empty Guid is sent as the text "null"; any other id is sent in its
                        // standard string form.
                        if (sessionID == Guid.Empty)
                        {
                            sessionIDAux = "null";
                        }
                        else
                        {
                            sessionIDAux = sessionID.ToString();
                        }
                        
                        // The anomaly parameters are appended only when getAnomalies is true; for
                        // example, "&getAnomalies=true&sessionID=null&samples=10".
                        urlNoApiPath = urlNoApiPath + "&getAnomalies=true" + "&sessionID=" + sessionIDAux + "&samples=" + samples;
                    }

                    // The using blocks dispose both the client and the response once the body has
                    // been read.
                    using (HttpClient client = new HttpClient()
                    {
                        BaseAddress = new Uri(server + ":" + port)
                    })
                    {
                        client.DefaultRequestHeaders.Add("api-version", ApiHelper.ApiVersion25);
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                        using (var response = await client.GetAsync(urlNoApiPath))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                string data = response.Content.ReadAsStringAsync().Result;
                                // The reply is parsed as DTOAnomaliesRTList whether or not
                                // anomalies were requested, and its Pids and SessionID are copied
                                // into a new RealTimeResult.
                                DTOAnomaliesRTList realTimeValuesList = JsonConvert.DeserializeObject<DTOAnomaliesRTList>(data);
                                realTimeResult = new RealTimeResult();
                                realTimeResult.realTimeValues = realTimeValuesList.Pids;
                                realTimeResult.sessionID = realTimeValuesList.SessionID;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }

            return realTimeResult;
        }

        public static async Task<CustomObservableCollection<RealTimeValue>> GetRealTimeValues23(CustomObservableCollection<Signal> signals, string server, string port, string apiPath, string token)
        {
            CustomObservableCollection<RealTimeValue> realTimeValues = null;

            try
            {
                // Unlike GetRealTimeValues, signals is not null-checked: a null collection throws
                // here, is caught and logged, and the method returns null. An empty collection
                // returns null with no request.
                if (signals.Count > 0)
                {
                    string tags = "tags=" + signals[0].PID;

                    //Add filters to URL query
                    for (int i = 1; i < signals.Count; i++)
                    {
                        tags = tags + "&tags=" + signals[i].PID;
                    }

                    string urlNoApiPath = (!string.IsNullOrEmpty(apiPath) ? apiPath + "/" : "") + "api/RealTime/?" + tags + "&filter=";

                    using (HttpClient client = new HttpClient()
                    {
                        BaseAddress = new Uri (server + ":" + port)
                    })
                    {
                        // This variant fixes api-version to the literal "2.3" and expects the
                        // reply to be a bare array of values, not a wrapper object.
                        client.DefaultRequestHeaders.Add("api-version", "2.3");
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                        using (var response = await client.GetAsync(urlNoApiPath))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                string data = response.Content.ReadAsStringAsync().Result;
                                realTimeValues = JsonConvert.DeserializeObject<CustomObservableCollection<RealTimeValue>>(data);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }

            return realTimeValues;
        }
    }
}
