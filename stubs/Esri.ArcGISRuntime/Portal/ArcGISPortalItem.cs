// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Esri.ArcGISRuntime.Portal
{
    /// <summary>
    ///     An item of a portal, such as a web map.
    /// </summary>
    public class ArcGISPortalItem
    {
        public string Id { get; private set; }

        public string Title { get; private set; }

        public string Url { get; private set; }

        internal ArcGISPortal Portal { get; private set; }

        /// <summary>
        ///     Reads the item of the given id.
        /// </summary>
        public static async Task<ArcGISPortalItem> CreateAsync(ArcGISPortal portal, string itemId)
        {
            return FromJson(portal, await RestClient.GetAsync($"{portal.RestUrl}/content/items/{itemId}").ConfigureAwait(false));
        }

        internal static ArcGISPortalItem FromJson(ArcGISPortal portal, JObject json)
        {
            return new ArcGISPortalItem { Portal = portal, Id = (string)json["id"], Title = (string)json["title"], Url = (string)json["url"] };
        }
    }
}
