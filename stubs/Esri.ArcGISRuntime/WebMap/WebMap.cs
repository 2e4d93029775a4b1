// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Portal;
using Newtonsoft.Json.Linq;

namespace Esri.ArcGISRuntime.WebMap
{
    /// <summary>
    ///     The JSON of a web map.
    /// </summary>
    public class WebMap
    {
        internal JObject Json { get; private set; }

        /// <summary>
        ///     Reads the web map that a portal item holds.
        /// </summary>
        public static async Task<WebMap> FromPortalItemAsync(ArcGISPortalItem item)
        {
            return new WebMap { Json = await RestClient.GetAsync($"{item.Portal.RestUrl}/content/items/{item.Id}/data").ConfigureAwait(false) };
        }
    }
}
