// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.ArcGISServices;
using Newtonsoft.Json.Linq;

namespace Esri.ArcGISRuntime.Layers
{
    /// <summary>
    ///     A layer drawn from an ArcGIS map service.
    /// </summary>
    public abstract class MapServiceLayer : Layer
    {
        protected MapServiceLayer(Uri serviceUri)
        {
            ServiceUri = serviceUri.OriginalString.TrimEnd('/');
        }

        public string ServiceUri { get; }

        /// <summary>
        ///     The token of the layer's requests; without one, the IdentityManager's for the server is used.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        ///     The service's JSON, once initialized.
        /// </summary>
        protected JObject ServiceInfo { get; private set; }

        /// <inheritdoc />
        public override async Task InitializeAsync()
        {
            ServiceInfo = await RestClient.GetAsync(ServiceUri, Token).ConfigureAwait(false);
        }

        /// <summary>
        ///     Reads the details of all the service's layers.
        /// </summary>
        public async Task<AllLayersServiceInfo> GetAllDetailsAsync()
        {
            var json = await RestClient.GetAsync(ServiceUri + "/layers", Token).ConfigureAwait(false);
            var layers = json["layers"] as JArray ?? new JArray();
            return new AllLayersServiceInfo { Layers = layers.OfType<JObject>().Select(FeatureServiceLayerInfo.FromJson).ToList() };
        }
    }
}
