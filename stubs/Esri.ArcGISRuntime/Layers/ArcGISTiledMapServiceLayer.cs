// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.Layers
{
    /// <summary>
    ///     A map service drawn from its tile cache.
    /// </summary>
    public class ArcGISTiledMapServiceLayer : MapServiceLayer
    {
        public ArcGISTiledMapServiceLayer(Uri serviceUri) : base(serviceUri)
        {
        }

        /// <summary>
        ///     Reads the service; a service without a tile cache can't be drawn as tiles and throws.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(false);
            if (!(ServiceInfo["tileInfo"] is Newtonsoft.Json.Linq.JObject))
            {
                throw new InvalidOperationException($"{ServiceUri} has no tile cache.");
            }
        }
    }
}
