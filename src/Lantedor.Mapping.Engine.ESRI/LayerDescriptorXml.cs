using Lantedor.Mapping.Engine.ESRI.Enumerations;

namespace Lantedor.Mapping.Engine.ESRI
{
    /// <summary>
    ///     One layer of a map descriptor file.
    /// </summary>
    public class LayerDescriptorXml
    {
        public string ServiceUri { get; set; }

        public LayerType Type { get; set; }

        /// <summary>
        ///     True unless the descriptor turns the layer off.
        /// </summary>
        public bool Enabled { get; set; } = true;

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
