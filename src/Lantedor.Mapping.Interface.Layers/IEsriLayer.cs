using System;
using System.Collections.Generic;

namespace Lantedor.Mapping.Interface.Layers
{
    /// <summary>
    ///     A layer that the map engine shows.
    /// </summary>
    public interface IEsriLayer
    {
        string Id { get; set; }

        string Title { get; set; }

        EsriLayerType Type { get; set; }

        string Url { get; set; }

        bool IsDisplayed { get; set; }

        double Opacity { get; set; }

        TimeSpan RefreshRateTs { get; set; }

        /// <summary>
        ///     The token that the engine adds to the layer's requests, if any.
        /// </summary>
        string Token { get; set; }

        bool IsInDesignMode { get; set; }

        /// <summary>
        ///     The visibility of the layer's sublayers; null shows them as the service defines.
        /// </summary>
        List<VisibleLayer> SubLayers { get; set; }
    }
}
