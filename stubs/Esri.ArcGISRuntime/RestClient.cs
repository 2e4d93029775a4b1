// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Security;
using Newtonsoft.Json.Linq;

namespace Esri.ArcGISRuntime
{
    /// <summary>
    ///     The JSON requests of the runtime. A request with no token of its own carries the one the
    ///     IdentityManager keeps for that server; an error answer is thrown with the server's message.
    /// </summary>
    internal static class RestClient
    {
        private static readonly HttpClient s_client = new HttpClient();

        /// <summary>
        ///     Reads a REST resource as JSON. A null token takes the kept one; an empty one sends none.
        /// </summary>
        public static async Task<JObject> GetAsync(string url, string token = null)
        {
            token = token ?? IdentityManager.Current.FindToken(url);
            var requestUrl = url + (url.Contains("?") ? "&" : "?") + "f=json";
            if (!string.IsNullOrEmpty(token))
            {
                requestUrl += "&token=" + Uri.EscapeDataString(token);
            }

            return Read(await s_client.GetStringAsync(requestUrl).ConfigureAwait(false));
        }

        /// <summary>
        ///     Posts a form and reads the answer as JSON.
        /// </summary>
        public static async Task<JObject> PostAsync(string url, Dictionary<string, string> form)
        {
            using (var content = new FormUrlEncodedContent(form))
            using (var response = await s_client.PostAsync(url, content).ConfigureAwait(false))
            {
                return Read(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }

        private static JObject Read(string text)
        {
            var json = JObject.Parse(text);
            if (json["error"] is JObject error)
            {
                var details = error["details"] is JArray list ? string.Join(" ", list) : string.Empty;
                throw new InvalidOperationException($"{error["message"]} {details}".Trim());
            }

            return json;
        }
    }
}
