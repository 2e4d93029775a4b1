namespace Lantedor.Mapping.Interface.Layers
{
    /// <summary>
    ///     A layer with its place in the map engine's drawing order.
    /// </summary>
    public class OrderedEsriLayer
    {
        public OrderedEsriLayer(int index, IEsriLayer layer, string mapId)
        {
            Index = index;
            Layer = layer;
            MapId = mapId;
        }

        /// <summary>
        ///     The drawing order; lower comes first.
        /// </summary>
        public int Index { get; }

        public IEsriLayer Layer { get; }

        /// <summary>
        ///     The identifier of the map tree item the layer comes from.
        /// </summary>
        public string MapId { get; }
    }
}
