using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Lantedor.Mapping.Engine.ESRI.Enumerations;

namespace Lantedor.Mapping.Engine.ESRI
{
    /// <summary>
    ///     A map descriptor file: the starting view and the layers of a map, kept as XML.
    /// </summary>
    public class MapDescriptorXml
    {
        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(MapDescriptorXml));

        public EsriMapType Type { get; set; }

        public double InitialAltitude { get; set; }

        public double InitialLatitude { get; set; }

        public double InitialLongitude { get; set; }

        public List<LayerDescriptorXml> Layers { get; set; } = new List<LayerDescriptorXml>();

        /// <summary>
        ///     Gives the descriptor as XML.
        /// </summary>
        public string ToXml()
        {
            using (var writer = new StringWriter())
            {
                s_serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        ///     Reads a descriptor from XML; malformed XML throws.
        /// </summary>
        public static MapDescriptorXml FromXml(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (MapDescriptorXml)s_serializer.Deserialize(reader);
            }
        }
    }
}
