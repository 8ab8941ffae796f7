/*
 * Wraps one HttpClient that sends the cookies of the shared static container and the app's header
 * with each request. It deserializes GET responses from JSON into the requested type. A failed
 * request or bad JSON gives default(T) after a warning is sent to Rollbar.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SelsaFen.Helpers
{
    // Reads JSON from the shop site with the app's cookies and request header.
    public class ApiRequest : IDisposable
    {
        private readonly HttpClient client;

        public ApiRequest()
        {
            // The handler holds the container that is current at construction. Replacing
            // MyCookieContainer later does not affect clients already made.
            client = new HttpClient(new HttpClientHandler { CookieContainer = MyCookieContainer, UseCookies = true });
            client.DefaultRequestHeaders.Add(App.AppRequestHeaderKey, App.AppRequestHeaderValue);
        }

        public static CookieContainer MyCookieContainer { get; set; } = new CookieContainer();

        public async Task<T> Get<T>(string url)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(await client.GetStringAsync(url));
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex, null, Rollbar.ErrorLevel.Warning);
                return default(T);
            }
        }

        public T GetSynchronous<T>(string url)
        {
            // Blocks the calling thread until the request ends. Failures still come back as
            // default(T).
            return Get<T>(url).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
