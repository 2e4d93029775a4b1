// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System;

namespace Esri.ArcGISRuntime.Layers
{
    /// <summary>
    ///     A map service drawn by the server on each request.
    /// </summary>
    public class ArcGISDynamicMapServiceLayer : MapServiceLayer
    {
        public ArcGISDynamicMapServiceLayer(Uri serviceUri) : base(serviceUri)
        {
        }
    }
}
