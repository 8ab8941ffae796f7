/*
 * Sends an error payload to an HTTP reporting API and returns the item id the server assigns to
 * it. PostItemAsync passes the payload to SendPostAsync, which serializes it to JSON, posts it to
 * the configured endpoint and returns the raw reply. PostItemAsync then parses the id from that
 * reply. Neither method throws: any exception becomes an empty result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using SelsaFen.Interfaces;
using Newtonsoft.Json;
using Rollbar;
using Rollbar.DTOs;
using Rollbar.Infrastructure;
using Exception = System.Exception;

namespace SelsaFen.ErrorReporting
{
    public class RollbarClient : IRollbarClient
    {
        /// <summary>
        /// Supplies EndPoint and ItemApi, which are read on every call.
        /// </summary>
        private readonly RollbarConfig _config;

        public RollbarClient(RollbarConfig config)
        {
            _config = config;
        }

        public RollbarConfig Config
        {
            get { return _config; }
        }

        public async Task<Guid> PostItemAsync(Payload payload, bool useProxy = true)
        {
            try
            {
                // An empty reply from SendPostAsync deserializes to null, so reading Result throws
                // and the catch returns Guid.Empty.
                var responseString = await SendPostAsync(_config.ItemApi, payload, useProxy);

                var response = JsonConvert.DeserializeObject<RollbarResponse>(responseString);
                // Guid.Parse throws on a missing or malformed Uuid, which also ends in Guid.Empty.
                var instance = Guid.Parse(response.Result.Uuid);

                return instance;
            }
            catch (Exception)
            {
                // Guid.Empty is the only failure signal, so callers cannot tell network, server
                // and parse errors apart.
                return Guid.Empty;
            }
        }

        public async Task<string> SendPostAsync<T>(string url, T payload,bool useProxy)
        {
            try
            {
                // Create a CookieContainer and pass it to the HttpClientHandler
                var cookies = new CookieContainer();
                var systemProxy = WebRequest.GetSystemWebProxy();

                // When useProxy is false the system proxy is ignored and the request goes direct.
                // Default credentials are sent either way.
                HttpClientHandler handler = new HttpClientHandler()
                {
                    CookieContainer = cookies,
                    UseCookies = true,
                    UseDefaultCredentials = true,
                    Proxy = systemProxy,
                    UseProxy = useProxy
                };

                using (var client = new HttpClient(handler))
                {
                    // The two strings are joined as they are, so the slash between them has to be
                    // in one of them.
                    var request = new HttpRequestMessage(HttpMethod.Post, _config.EndPoint + url);
                    var content = new StringContent(JsonConvert.SerializeObject(payload));
                    request.Content = content;

                    var response = await client.SendAsync(request);
                    // The body is returned whatever the status code, so an error reply reaches
                    // PostItemAsync's JSON parsing.
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception) { return string.Empty; }
        }
    }
}
