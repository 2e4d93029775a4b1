// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System.Collections.Generic;

namespace Esri.ArcGISRuntime.ArcGISServices
{
    /// <summary>
    ///     The details of all the layers of a service.
    /// </summary>
    public class AllLayersServiceInfo
    {
        public IList<FeatureServiceLayerInfo> Layers { get; set; }
    }
}
