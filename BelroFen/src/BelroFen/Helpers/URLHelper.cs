/*
 * Checks whether a URL answers a GET request with status 200.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BelroFen.Platform;
using Xamarin.Forms;

namespace BelroFen.Helpers
{
    class URLHelper
    {
        public static async Task<bool> CheckURLExists(String url)
        {
            try
            {
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Get, url);

                var httpResponse = await client.SendAsync(request);

                // Only exactly 200 counts, so other success codes such as 204 give false; any
                // exception, such as an invalid URL or a network error, also gives false.
                return (int)httpResponse.StatusCode == 200;
            }
            catch
            {
                return false;
            }
        }
    }
}
