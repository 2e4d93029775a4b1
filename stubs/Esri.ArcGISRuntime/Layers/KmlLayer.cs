// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
namespace Esri.ArcGISRuntime.Layers
{
    /// <summary>
    ///     A layer drawn from a KML file.
    /// </summary>
    public class KmlLayer : Layer
    {
        public string SourceUri { get; set; }
    }
}
