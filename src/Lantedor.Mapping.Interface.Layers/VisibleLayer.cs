using System.Collections.Generic;

namespace Lantedor.Mapping.Interface.Layers
{
    /// <summary>
    ///     The saved visibility of one layer of a map.
    /// </summary>
    public class VisibleLayer
    {
        /// <summary>
        ///     The identifier of the layer in its service.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        ///     True when the layer is shown.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        ///     The visibility of the layer's sublayers, if any.
        /// </summary>
        public List<VisibleLayer> SubLayers { get; set; }
    }
}
