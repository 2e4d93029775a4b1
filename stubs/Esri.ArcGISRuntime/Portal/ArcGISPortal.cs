// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Esri.ArcGISRuntime.Portal
{
    /// <summary>
    ///     A Portal for ArcGIS, as the kept credential of its server sees it.
    /// </summary>
    public class ArcGISPortal
    {
        private ArcGISPortal(string restUrl)
        {
            RestUrl = restUrl;
        }

        public ArcGISPortalInfo ArcGISPortalInfo { get; private set; }

        /// <summary>
        ///     The signed-in user; null when anonymous.
        /// </summary>
        public ArcGISPortalUser CurrentUser { get; private set; }

        internal string RestUrl { get; }

        /// <summary>
        ///     Opens the portal at the given address by reading its self description.
        /// </summary>
        public static async Task<ArcGISPortal> CreateAsync(Uri portalUri)
        {
            var portal = new ArcGISPortal(portalUri.OriginalString.TrimEnd('/') + "/sharing/rest");
            var self = await RestClient.GetAsync(portal.RestUrl + "/portals/self").ConfigureAwait(false);
            portal.ArcGISPortalInfo = new ArcGISPortalInfo { Id = (string)self["id"] };
            portal.CurrentUser = self["user"] is JObject user ? new ArcGISPortalUser { UserName = (string)user["username"] } : null;
            return portal;
        }

        /// <summary>
        ///     Searches the portal's items.
        /// </summary>
        public async Task<SearchResultInfo> SearchItemsAsync(SearchParameters parameters)
        {
            var url = $"{RestUrl}/search?q={Uri.EscapeDataString(parameters.QueryString)}&sortField={Uri.EscapeDataString(parameters.SortField ?? string.Empty)}" +
                      $"&sortOrder={(parameters.SortOrder == QuerySortOrder.Ascending ? "asc" : "desc")}&num={parameters.Limit}";
            var json = await RestClient.GetAsync(url).ConfigureAwait(false);
            var results = json["results"] as JArray ?? new JArray();
            return new SearchResultInfo { Results = results.OfType<JObject>().Select(i => ArcGISPortalItem.FromJson(this, i)).ToList() };
        }
    }

    /// <summary>
    ///     What the portal tells of itself.
    /// </summary>
    public class ArcGISPortalInfo
    {
        /// <summary>
        ///     The id of the portal's organization.
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    ///     A user of the portal.
    /// </summary>
    public class ArcGISPortalUser
    {
        public string UserName { get; set; }
    }
}
