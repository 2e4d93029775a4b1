// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Portal;
using Newtonsoft.Json.Linq;

namespace Esri.ArcGISRuntime.WebMap
{
    /// <summary>
    ///     A web map made into a map of layers.
    /// </summary>
    public class WebMapViewModel
    {
        public Map Map { get; private set; }

        /// <summary>
        ///     Makes the layers of a web map: its base map layers, then its operational layers. Layer types
        ///     other than tiled, map service, KML and feature layers are left out.
        /// </summary>
        public static Task<WebMapViewModel> LoadAsync(WebMap webMap, ArcGISPortal portal)
        {
            var baseLayers = webMap.Json["baseMap"]?["baseMapLayers"] as JArray ?? new JArray();
            var operationalLayers = webMap.Json["operationalLayers"] as JArray ?? new JArray();
            var layers = baseLayers.Concat(operationalLayers).OfType<JObject>().Select(CreateLayer).Where(i => i != null).ToList();
            return Task.FromResult(new WebMapViewModel { Map = new Map { Layers = layers } });
        }

        private static Layer CreateLayer(JObject json)
        {
            var url = (string)json["url"];
            Layer layer;
            switch ((string)json["layerType"])
            {
                case "ArcGISTiledMapServiceLayer":
                    layer = new ArcGISTiledMapServiceLayer(new Uri(url));
                    break;
                case "ArcGISMapServiceLayer":
                    layer = new ArcGISDynamicMapServiceLayer(new Uri(url));
                    break;
                case "KML":
                    layer = new KmlLayer { SourceUri = url };
                    break;
                case "ArcGISFeatureLayer":
                    layer = new FeatureLayer { FeatureTable = new ServiceFeatureTable { ServiceUri = url } };
                    break;
                default:
                    return null;
            }

            layer.ID = (string)json["id"];
            layer.DisplayName = (string)json["title"];
            return layer;
        }
    }

    /// <summary>
    ///     The layers of a map, bottom first.
    /// </summary>
    public class Map
    {
        public IList<Layer> Layers { get; set; }
    }
}
