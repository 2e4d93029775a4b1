// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using Esri.ArcGISRuntime.Data;

namespace Esri.ArcGISRuntime.Layers
{
    /// <summary>
    ///     A layer drawn from the features of a table.
    /// </summary>
    public class FeatureLayer : Layer
    {
        public ServiceFeatureTable FeatureTable { get; set; }
    }
}
