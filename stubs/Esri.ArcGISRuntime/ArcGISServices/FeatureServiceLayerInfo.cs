// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Esri.ArcGISRuntime.ArcGISServices
{
    /// <summary>
    ///     The details of one layer of a service.
    /// </summary>
    public class FeatureServiceLayerInfo
    {
        public int ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        ///     Such as "Feature Layer" or "Group Layer".
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        ///     The group layer holding this one; null for a root layer.
        /// </summary>
        public LayerReference ParentLayer { get; set; }

        public DrawingInfo DrawingInfo { get; set; }

        internal static FeatureServiceLayerInfo FromJson(JObject json)
        {
            var renderer = json["drawingInfo"]?["renderer"];
            return new FeatureServiceLayerInfo
            {
                ID = (int)json["id"],
                Name = (string)json["name"],
                Type = (string)json["type"],
                ParentLayer = json["parentLayer"] is JObject parent ? new LayerReference { ID = (int)parent["id"] } : null,
                DrawingInfo = json["drawingInfo"] is JObject ? new DrawingInfo { Renderer = renderer is JObject ? new Renderer(renderer) : null } : null
            };
        }
    }

    /// <summary>
    ///     The id of another layer of the service.
    /// </summary>
    public class LayerReference
    {
        public int ID { get; set; }
    }

    /// <summary>
    ///     How a layer is drawn.
    /// </summary>
    public class DrawingInfo
    {
        public Renderer Renderer { get; set; }
    }

    /// <summary>
    ///     The symbols a layer is drawn with.
    /// </summary>
    public class Renderer
    {
        private readonly JToken m_json;

        internal Renderer(JToken json)
        {
            m_json = json;
        }

        public string ToJson()
        {
            return m_json.ToString(Formatting.None);
        }
    }
}
