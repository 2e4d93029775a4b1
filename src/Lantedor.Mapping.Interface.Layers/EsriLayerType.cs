namespace Lantedor.Mapping.Interface.Layers
{
    /// <summary>
    ///     The kinds of layer handed to the map engine.
    /// </summary>
    public enum EsriLayerType
    {
        Map,
        Tiled,
        Dynamic,
        Kml,
        FeatureService,
        Other
    }
}
