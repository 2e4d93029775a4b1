/*
 * A plain property bag behind IEsriLayer with no logic. Each member starts at its type's default,
 * so SubLayers starts as null and Opacity as 0.
 */
using System;
using System.Collections.Generic;

namespace Lantedor.Mapping.Interface.Layers
{
    /// <inheritdoc />
    public class EsriLayer : IEsriLayer
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public EsriLayerType Type { get; set; }

        public string Url { get; set; }

        public bool IsDisplayed { get; set; }

        public double Opacity { get; set; }

        public TimeSpan RefreshRateTs { get; set; }

        public string Token { get; set; }

        public bool IsInDesignMode { get; set; }

        public List<VisibleLayer> SubLayers { get; set; }
    }
}
