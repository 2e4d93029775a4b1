// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
namespace Esri.ArcGISRuntime.Data
{
    /// <summary>
    ///     The features of one layer of a feature service.
    /// </summary>
    public class ServiceFeatureTable
    {
        public string ServiceUri { get; set; }
    }
}
