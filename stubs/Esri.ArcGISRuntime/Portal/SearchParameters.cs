// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System.Collections.Generic;

namespace Esri.ArcGISRuntime.Portal
{
    /// <summary>
    ///     A search of a portal's items.
    /// </summary>
    public class SearchParameters
    {
        public string QueryString { get; set; }

        public string SortField { get; set; }

        public QuerySortOrder SortOrder { get; set; }

        /// <summary>
        ///     The most results to give.
        /// </summary>
        public int Limit { get; set; }
    }

    public enum QuerySortOrder
    {
        Ascending,
        Descending
    }

    /// <summary>
    ///     The items a search found.
    /// </summary>
    public class SearchResultInfo
    {
        public IList<ArcGISPortalItem> Results { get; set; }
    }
}
