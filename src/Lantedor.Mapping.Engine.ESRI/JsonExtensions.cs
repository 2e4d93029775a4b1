using Newtonsoft.Json.Linq;

namespace Lantedor.Mapping.Engine.ESRI
{
    /// <summary>
    ///     Readers of the JSON of an ArcGIS Server REST catalog.
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        ///     The catalog's folder names, or null when it lists none.
        /// </summary>
        public static JArray GetFolders(this JObject catalog)
        {
            return catalog["folders"] as JArray;
        }

        /// <summary>
        ///     The catalog's services, or null when it lists none.
        /// </summary>
        public static JArray GetServices(this JObject catalog)
        {
            return catalog["services"] as JArray;
        }

        /// <summary>
        ///     The name of a catalog service, with its folder.
        /// </summary>
        public static string Name(this JToken service)
        {
            return (string)service["name"];
        }

        /// <summary>
        ///     The type of a catalog service, such as MapServer.
        /// </summary>
        public static string Type(this JToken service)
        {
            return (string)service["type"];
        }
    }
}
